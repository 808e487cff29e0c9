using System.Globalization;
using System.Net;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// What every route needs before it says anything, read off a request and verified once.
/// </summary>
/// <remarks>
/// A client request addresses a site through one of its services. An administrator's
/// request names the client behind the site and repeats the service id in its query.
/// </remarks>
internal sealed class RouteContext
{
    /// <summary>
    /// The largest request body read, 64 KiB.
    /// </summary>
    /// <remarks>
    /// A larger body is not read as a document at all.
    /// </remarks>
    public const int MaxBodyBytes = 64 * 1024;

    /// <summary>The one route value every service-addressed route of the plugin carries.</summary>
    private const string ServiceIdMember = "serviceId";

    /// <summary>
    /// The member a save names, and an edit is rejected without: the version it starts from.
    /// </summary>
    /// <remarks>
    /// A write only continues the version it was edited on. The member is required rather
    /// than defaulted to the live version.
    /// </remarks>
    private const string ExpectedVersionMember = "expectedVersion";

    private RouteContext(
        PluginCall call,
        int serviceId,
        string owner,
        SiteLinks links,
        ServiceSnapshot services)
    {
        Call = call;
        ServiceId = serviceId;
        Owner = owner;
        Links = links;
        Services = services;
    }

    /// <summary>The call being answered.</summary>
    public PluginCall Call { get; }

    /// <summary>The service the request addresses.</summary>
    public int ServiceId { get; }

    /// <summary>The owner the verified account signs in under, and so all the request sees.</summary>
    public string Owner { get; }

    /// <summary>The service links the owner holds.</summary>
    public SiteLinks Links { get; }

    /// <summary>What the service page already offers, so nothing is listed a second time.</summary>
    public ServiceSnapshot Services { get; }

    /// <summary>The language the verified account works in.</summary>
    public string Language => Call.Language;

    /// <summary>
    /// Reads the request off a delivery of the client side and verifies it.
    /// </summary>
    public static async Task<RouteRead> ReadAsync(
        PluginCall call, PluginSettings settings, ILogger logger, CancellationToken ct)
    {
        // A missing service id and a missing client reference both answer as an unknown site.
        if (ServiceIdOf(call) is not { } serviceId || string.IsNullOrWhiteSpace(call.Caller.ClientRef))
        {
            return RouteRead.Ended(Problem(call.Language, HttpStatusCode.NotFound, "site.notFound"));
        }

        // A service without a production role has no site.
        ServiceSnapshot services = await new ServiceRoles(settings).ReadAsync(call.Host, serviceId, ct);
        // The roles are read from the host, so a service without a production role is refused
        // before any store access.
        if (services.Prod is null)
        {
            return RouteRead.Ended(Problem(call.Language, HttpStatusCode.NotFound, "site.notFound"));
        }

        SiteLinks links = new(call.Store, logger);

        // A read of a service with no site yet is answered as outside the plugin unless
        // the service is bound to it.
        bool noSite = call.Method == PluginRouteMethod.Get && await links.SiteAsync(serviceId, ct) is null;
        // Only reads are checked: for other methods noSite is always false, and the binding is
        // asked only when no site exists yet.
        if (noSite && !await SiteServiceBinding.IsBoundAsync(call.Host, serviceId, ct))
        {
            return RouteRead.Outside(Problem(call.Language, HttpStatusCode.NotFound, "site.notFound"));
        }

        string owner = OwnerRef.FromClientRef(settings.OwnerPrefix, call.Caller.ClientRef);
        return RouteRead.Verified(new RouteContext(call, serviceId, owner, links, services));
    }

    /// <summary>
    /// Reads the request off a delivery of the administration side and verifies it.
    /// </summary>
    public static RouteRead ReadAdmin(PluginCall call, PluginSettings settings, ILogger logger)
    {
        // The route value is known to exist here because ServiceIdOf succeeded; the query must
        // repeat it exactly once and as the same text, so "07" does not match "7".
        if (ServiceIdOf(call) is not { } serviceId
            || string.IsNullOrWhiteSpace(call.Caller.ClientRef)
            || !call.Query.TryGetValue(ServiceIdMember, out IReadOnlyList<string>? values)
            || values.Count != 1
            || values[0] != call.RouteValues[ServiceIdMember])
        {
            return RouteRead.Ended(Problem(call.Language, HttpStatusCode.NotFound, "site.notFound"));
        }

        // The owner is derived from the client the call names, the same way a client
        // request derives it.
        string owner = OwnerRef.FromClientRef(settings.OwnerPrefix, call.Caller.ClientRef);
        SiteLinks links = new(call.Store, logger);
        // Administration requests skip the role and binding checks and list no service offers.
        return RouteRead.Verified(new RouteContext(call, serviceId, owner, links, ServiceSnapshot.Unlisted));
    }

    /// <summary>
    /// The service a request addresses, when the address holds one.
    /// </summary>
    private static int? ServiceIdOf(PluginCall call) =>
        call.RouteValues.TryGetValue(ServiceIdMember, out string? raw)
        && int.TryParse(raw, NumberStyles.None, CultureInfo.InvariantCulture, out int serviceId)
        && serviceId > 0
            ? serviceId
            : null;

    /// <summary>
    /// The answer to a request the plugin refuses.
    /// </summary>
    /// <param name="text">The catalogue text, which doubles as the code of its answer.</param>
    public static PluginReply Problem(string language, HttpStatusCode status, string text, params object[] args)
    {
        // The code tells the panel what the answer is about without reading its prose,
        // and cannot be derived from the sentence once the placeholders are filled in.
        return PluginReply.Problem((int)status, ProblemCode(text), Texts.Get(text, language, args));
    }

    /// <summary>The code a guard of the catalogue answers with, derived the same way every time.</summary>
    /// <remarks>
    /// The namespace separator becomes an underscore and every capital starts a new word,
    /// lower-cased, so "site.cannotStart" answers "site_cannot_start" and
    /// "api.sizeAboveMaximum" answers "api_size_above_maximum".
    /// </remarks>
    public static string ProblemCode(string text)
    {
        // Eight extra characters leave room for the underscores that capitals add.
        StringBuilder code = new(text.Length + 8);
        foreach (char character in text)
        {
            if (character == '.')
            {
                code.Append('_');
                continue;
            }

            // Only ASCII capitals start a word; a leading capital gives a leading underscore, and
            // digits are copied as they are.
            if (char.IsAsciiLetterUpper(character))
            {
                code.Append('_').Append(char.ToLowerInvariant(character));
                continue;
            }

            code.Append(character);
        }

        return code.ToString();
    }

    /// <summary>
    /// The answer to a request the plugin refuses, in the caller's language.
    /// </summary>
    public PluginReply Problem(HttpStatusCode status, string problem, params object[] args) =>
        Problem(Language, status, problem, args);

    /// <summary>
    /// The answer, as a document.
    /// </summary>
    public static PluginReply Ok(object value) => PluginReply.Json(value, 200);

    /// <summary>
    /// The version a write names it is editing, when it names one.
    /// </summary>
    /// <remarks>
    /// Anything short of a positive whole number counts as "said nothing", and the write
    /// is rejected rather than guessed at.
    /// </remarks>
    public int? ExpectedVersion()
    {
        // Unlike VersionNumber, a version sent as a string is refused.
        if (Body() is not { } root
            || !root.TryGetProperty(ExpectedVersionMember, out JsonElement member)
            || member.ValueKind != JsonValueKind.Number
            || !member.TryGetInt32(out int version)
            || version < 1)
        {
            return null;
        }

        return version;
    }

    /// <summary>
    /// The number the editor names a candidate or the live copy by.
    /// </summary>
    public int? VersionNumber()
    {
        if (Body() is not { } root || !root.TryGetProperty("number", out JsonElement member))
        {
            return null;
        }

        // Text and numbers are both accepted; anything unreadable falls to 0, which ends as null
        // below.
        int number = member.ValueKind switch
        {
            JsonValueKind.String => int.TryParse(member.GetString(), NumberStyles.None, CultureInfo.InvariantCulture, out int parsed) ? parsed : 0,
            JsonValueKind.Number => member.TryGetInt32(out int raw) ? raw : 0,
            _ => 0,
        };

        return number >= 1 ? number : null;
    }

    /// <summary>
    /// The request's JSON object, when the delivery carries one.
    /// </summary>
    public JsonElement? Body()
    {
        ReadOnlyMemory<byte> body = Call.Body;
        // Only the media type is compared, so parameters such as a charset are allowed.
        if (body.Length > MaxBodyBytes
            || !MediaTypeHeaderValue.TryParse(Call.ContentType, out MediaTypeHeaderValue? media)
            || !string.Equals(media.MediaType, "application/json", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        try
        {
            using JsonDocument document = JsonDocument.Parse(body);
            // The clone keeps the element usable after the document is disposed; every call parses
            // the body again.
            return document.RootElement.ValueKind == JsonValueKind.Object
                ? document.RootElement.Clone()
                : null;
        }
        catch (JsonException)
        {
            // Garbage on the wire is a mistake, just like valid JSON in the wrong shape.
            return null;
        }
    }
}
