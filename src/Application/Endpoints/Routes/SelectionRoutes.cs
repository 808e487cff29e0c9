using System.Globalization;
using System.Net;
using System.Text;
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;
using Renrelia.Hostpanel.Plugins.Sites.Domain;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;

/// <summary>
/// The panel's editor: resolves the claimed elements against the live version and labels each one by
/// its kind and current text.
/// </summary>
internal sealed class SelectionRoutes
{
    /// <summary>How long a text shows in the form.</summary>
    public const int MaxLabelLength = 60;

    private const string LabelSeparator = " — ";

    /// <summary>The element kind that marks an image.</summary>
    private const string ImageKind = "Image";

    private readonly SiteRoutes _siteRoutes;
    private readonly SelectionResolver _resolver;

    public SelectionRoutes(SiteRoutes siteRoutes, SelectionResolver resolver)
    {
        _siteRoutes = siteRoutes;
        _resolver = resolver;
    }

    /// <summary>Resolves the claimed elements for the browser.</summary>
    public async Task<PluginReply> LookupAsync(RouteContext route, CancellationToken ct)
    {
        // A missing body, a body that does not parse and a null claim all get the same bad-request
        // reply.
        if (route.Body() is not { } body || !SelectionClaim.TryParse(body, out var claim) || claim is null)
        {
            return route.Problem(HttpStatusCode.BadRequest, "selection.bad", SelectionClaim.MaxIds);
        }

        var (site, failure) = await _siteRoutes.SiteAsync(route, ct);
        if (failure is not null || site is null)
        {
            return failure ?? route.Problem(HttpStatusCode.NotFound, "site.notFound");
        }

        var result = await _resolver.ResolveAsync(site, claim, ct);
        switch (result.Check)
        {
            case SelectionCheck.Stale:
                return route.Problem(HttpStatusCode.Conflict, "selection.stale");
            case SelectionCheck.Unavailable:
                return route.Problem(HttpStatusCode.ServiceUnavailable, "selection.unavailable");
            // Any check other than stale or unavailable lists the known elements, in the
            // resolver's order.
            default:
                return RouteContext.Ok(new SelectionView(result.Known.Select(element => Item(element, route.Language)).ToList()));
        }
    }

    /// <summary>
    /// One resolved element for the form: its kind, followed by its text in the person's language, or
    /// the first text it carries.
    /// </summary>
    internal static SelectionItemView Item(ElementInfo element, string language)
    {
        var image = string.Equals(element.Kind, ImageKind, StringComparison.OrdinalIgnoreCase);
        var kind = Texts.Get(image ? "selection.image" : "selection.text", language);

        // Null texts count as none, so the fallbacks below apply.
        var texts = element.Texts ?? new Dictionary<string, string>();
        // The order is the person's language, then the first text the dictionary yields, then the
        // raw value. Images never use the raw value, so an image without texts shows its kind
        // alone.
        var text = texts.TryGetValue(language, out var inLanguage)
            ? inLanguage
            : texts.Values.FirstOrDefault() ?? (image ? null : element.Value);

        var value = Label(text, string.Empty);
        // With text "Hello" the label is the kind, then " — ", then "Hello". With no visible text
        // it is the kind alone.
        return new SelectionItemView(element.Id, value.Length == 0 ? kind : kind + LabelSeparator + value);
    }

    /// <summary>
    /// Flattens whitespace and drops control characters, so an element whose text happens to contain a
    /// newline still shows on one line; cut to a length that fits the list.
    /// </summary>
    internal static string Label(string? label, string fallback)
    {
        var builder = new StringBuilder(Math.Min(label?.Length ?? 0, MaxLabelLength));
        var pendingSpace = false;
        foreach (var c in label ?? string.Empty)
        {
            if (char.IsWhiteSpace(c))
            {
                // Whitespace is only remembered after visible text and only written before the
                // next visible character. Leading and trailing runs vanish, and inner runs become
                // one space.
                pendingSpace = builder.Length > 0;
                continue;
            }

            // Tabs and newlines are caught as whitespace above, so only the remaining control and
            // format characters are dropped.
            if (char.IsControl(c) || char.GetUnicodeCategory(c) == UnicodeCategory.Format)
            {
                continue;
            }

            // The pending space counts toward the limit, so the result never exceeds 60. At 59
            // characters with a space pending, the loop stops rather than end on a space.
            if (builder.Length + (pendingSpace ? 1 : 0) >= MaxLabelLength)
            {
                break;
            }

            if (pendingSpace)
            {
                builder.Append(' ');
                pendingSpace = false;
            }

            builder.Append(c);
        }

        return builder.Length == 0 ? fallback : builder.ToString();
    }
}
