/*
 * Connects the panel host to the sites builder: it settles invoice credits, serves client and
 * admin routes, and reports health. Configuration is read lazily on first use. A SitesRuntime
 * holding both upstream API clients and every route handler is built from it only when the
 * settings parse, and is otherwise null. When unconfigured, fulfilment callbacks throw, routes
 * answer 503 and the status check reports Unconfigured. HandleAsync first matches routes that need
 * no visitor site, then reads a RouteContext for the service-scoped routes, and turns any
 * UpstreamException into a 502 reply.
 */
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Fulfilment;
using Hostpanel.Sdk.Plugins.Lifecycle;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;
using Renrelia.Hostpanel.Plugins.Sites.Application.Fulfilment;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System.Net;
using System.Net.Http;

namespace Renrelia.Hostpanel.Plugins.Sites.Application;

/// <summary>
/// Serves the sites builder's routes, settles its credits and reports its status.
/// </summary>
public sealed class SitesPlugin : IFulfilmentPlugin, IPluginEndpoints, IPluginStatus
{
    /// <summary>
    /// Read at most once, on first access; the runtime factory and the unconfigured texts both use
    /// it, the texts passing its InvalidField into the message.
    /// </summary>
    private readonly Lazy<SettingsRead> _settings;

    /// <summary>
    /// Holds null when the settings carry no PluginSettings; Lazy keeps that null too, so later
    /// calls never retry reading the configuration.
    /// </summary>
    private readonly Lazy<SitesRuntime?> _runtime;

    private readonly ILogger<SitesPlugin> _logger;

    public SitesPlugin(IConfiguration configuration, IHttpClientFactory httpClients,
        ILogger<SitesPlugin> logger, TimeProvider time)
    {
        _logger = logger;
        _settings = new(() => PluginSettingsReader.Read(configuration));
        // Both API clients draw from the same IHttpClientFactory, and the AI client also gets the
        // TimeProvider.
        _runtime = new(() =>
            _settings.Value.Settings is { } settings
                ? new SitesRuntime(settings, new SitesApi(httpClients, settings.SitesApi),
                    new AiSitesApi(httpClients, settings.AiApi, time), logger, time)
                : null);
    }

    /// <inheritdoc />
    public Task OnInvoicePaidAsync(InvoicePaidContext context, CancellationToken ct)
        => Runtime().Credits.PaidAsync(context, ct);

    /// <inheritdoc />
    public Task<RefundAdvice> AdviseRefundAsync(RefundAdviceContext context, CancellationToken ct)
        => Runtime().Credits.AdviseAsync(context, ct);

    /// <inheritdoc />
    public Task OnInvoiceRefundedAsync(InvoiceRefundedContext context, CancellationToken ct)
        => Runtime().Credits.RefundedAsync(context, ct);

    /// <inheritdoc />
    public Task OnSubscriptionLapsedAsync(SubscriptionLapsedContext context, CancellationToken ct)
        => Runtime().Credits.LapsedAsync(context, ct);

    /// <inheritdoc />
    public async Task<PluginReply> HandleAsync(PluginCall call, CancellationToken ct)
    {
        // Checked before any route matching, so an unconfigured plugin answers 503 even for a
        // route it would otherwise reject with 404.
        if (_runtime.Value is not { } runtime)
        {
            return RouteContext.Problem(call.Language, HttpStatusCode.ServiceUnavailable, "plugin.notConfigured");
        }

        // Only UpstreamException is caught below; any other exception reaches the host unchanged.
        try
        {
            // These routes don't belong to a site of the visitor: some are the owner's admin alone, some work whether or
            // not the visitor has a site yet.
            switch (call)
            {
                // The client credits dashboard skips RouteContext.ReadAsync, so it answers before
                // any site is looked up.
                case ({ Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/credits" }):
                    return await runtime.AdminRoutes.DashboardAsync(call, ct);
                case ({ Area: PluginArea.Admin, Method: PluginRouteMethod.Get, Route: "/overview" }):
                    // Each overview request runs a fresh status check, which makes one or two
                    // upstream calls before the page is built.
                    return await runtime.AdminRoutes.OverviewAsync(call, await CheckAsync(call.Language, ct), ct);
                case ({ Area: PluginArea.Admin, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}" }):
                    // Admin service routes read their context through the synchronous ReadAdmin,
                    // not the client ReadAsync.
                    return await AdminServiceAsync(
                        call, runtime, (context, token) => runtime.AdminRoutes.ServiceAsync(context, token), ct);
                case ({ Area: PluginArea.Admin, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/rollback" }):
                    return await AdminServiceAsync(
                        call, runtime, (context, token) => runtime.AdminRoutes.RollbackAsync(context, token), ct);
            }

            // Every remaining call, including an unknown route, passes through this read first. A
            // call without a usable context therefore gets the read's reply, not the 404 at the
            // end of the switch.
            var read = await RouteContext.ReadAsync(call, runtime.Settings, _logger, ct);

            var context = read.Context;

            if (context is null)
            {
                // The read's Reply is taken to be set whenever Context is null. Only a client GET
                // that falls outside the sites is rendered as the outside page, which receives
                // that reply. Any other method or area returns the reply as it is.
                return read.OutsideSites && call is
                           { Area: PluginArea.Client, Method: PluginRouteMethod.Get }
                    ? await runtime.SiteRoutes.OutsideAsync(call, read.Reply!, ct)
                    : read.Reply!;
            }

            // Area, method and route together pick the handler, so the same "/site/chat" route
            // sends a message on POST and returns the history on GET.
            return call switch
            {
                { Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}/site" } =>
                    await runtime.SiteRoutes.GetAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site" } =>
                    await runtime.SiteCreation.CreateAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/preview-link" } =>
                    await runtime.PreviewRoutes.LinkAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}/site/preview-frame" } =>
                    await runtime.PreviewRoutes.FrameAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/selection" } =>
                    await runtime.SelectionRoutes.LookupAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}/site/versions" } =>
                    await runtime.SiteRoutes.VersionsAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/publish" } =>
                    await runtime.SiteRoutes.PublishAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/versions/remove" } =>
                    await runtime.SiteRoutes.RemoveVersionAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/versions/restore" } =>
                    await runtime.SiteRoutes.RestoreVersionAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}/site/credits" } =>
                    await runtime.SiteRoutes.CreditsAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}/site/state" } =>
                    await runtime.BuilderRoutes.StateAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/undo" } =>
                    await runtime.BuilderRoutes.UndoAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/chat" } =>
                    await runtime.ChatRoutes.SendAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}/site/chat" } =>
                    await runtime.ChatRoutes.HistoryAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Post, Route: "/services/{serviceId}/site/chat/reset" } =>
                    await runtime.ChatRoutes.ResetAsync(context, ct),
                { Area: PluginArea.Client, Method: PluginRouteMethod.Get, Route: "/services/{serviceId}/site/chat/status" } =>
                    await runtime.ChatRoutes.StatusAsync(context, ct),

                _ => RouteContext.Problem(call.Language, HttpStatusCode.NotFound, "site.notFound")
            };
        }
        catch (UpstreamException failure)
        {
            // The full upstream code, status and origin go only to the log; the visitor gets the
            // generic "site.unavailable" text.
            _logger.LogWarning(
                "{Area} {Method} {Route} failed upstream: {Code} {Status} from {Origin}",
                call.Area, call.Method, call.Route, failure.Code, failure.Status, failure.Origin);

            return RouteContext.Problem(call.Language, HttpStatusCode.BadGateway, "site.unavailable");
        }
    }

    /// <summary>Reports whether the plugin can serve.</summary>
    public Task<PluginStatusReport> GetStatusAsync(CancellationToken ct)
        => CheckAsync(Texts.DefaultLanguage, ct);

    /// <summary>Reports whether the plugin can serve, with the result's status text in a visitor's language.</summary>
    internal async Task<PluginStatusReport> CheckAsync(string language, CancellationToken ct)
    {
        // Unconfigured is reported from the cached settings result without any network call.
        if (_runtime.Value is not { } runtime)
        {
            return new PluginStatusReport(PluginHealth.Unconfigured,
                Texts.Get("status.settings", language, _settings.Value.InvalidField));
        }

        // The AI is checked only once the sites API answers.
        return await ProbeAsync(SitesApi.ClientName, "status.serviceSites",
                   runtime.Sites.WhoAmIAsync, language, ct)
               ?? await ProbeAsync(AiSitesApi.ClientName, "status.serviceAi",
                   runtime.Ai.CheckAccessAsync, language, ct)
               ?? new PluginStatusReport(PluginHealth.Connected, Texts.Get("status.connected", language));
    }

    /// <summary>
    /// Used only by the fulfilment callbacks, which have no reply to fill in, so an unconfigured
    /// plugin surfaces there as an InvalidOperationException with the text in the default language
    /// (null).
    /// </summary>
    private SitesRuntime Runtime()
        => _runtime.Value
           ?? throw new InvalidOperationException(
               Texts.Get("status.settings", null, _settings.Value.InvalidField));

    /// <summary>Runs an administrator's service route once its context reads, else returns the read's reply.</summary>
    private async Task<PluginReply> AdminServiceAsync(
        PluginCall call, SitesRuntime runtime, Func<RouteContext, CancellationToken, Task<PluginReply>> handle,
        CancellationToken ct)
    {
        // A null Context means the read failed, and its Reply is then returned in place of running
        // the handler.
        var read = RouteContext.ReadAdmin(call, runtime.Settings, _logger);

        return read.Context is { } context ? await handle(context, ct) : read.Reply!;
    }

    /// <summary>Runs one upstream call and maps a failure of that service into the health report.</summary>
    private async Task<PluginStatusReport?> ProbeAsync(
        string service, string serviceText, Func<CancellationToken, Task> call, string language, CancellationToken ct)
    {
        try
        {
            // Returning null on success is what lets CheckAsync's ?? chain move on to the next
            // probe.
            await call(ct);

            return null;
        }
        catch (UpstreamException failure)
        {
            // Only upstream failures become a report; any other exception propagates out of
            // CheckAsync and GetStatusAsync.
            _logger.LogWarning("Status check of {Service} failed: {Code} {Status} from {Origin}",
                service, failure.Code, failure.Status, failure.Origin);

            var name = Texts.Get(serviceText, language);

            // A 401 or 403 is reported as Unconfigured (refused) rather than as an Error. A
            // timeout or a status of 0 is reported as unreachable. Any other status, for example
            // 500, falls to "status.failed". The localized service name fills each text.
            return failure.Status is 401 or 403
                ? new PluginStatusReport(PluginHealth.Unconfigured,
                    Texts.Get("status.refused", language, name))
                : failure.IsTimeout || failure.Status == 0
                    ? new PluginStatusReport(PluginHealth.Error,
                        Texts.Get("status.unreachable", language, name))
                    : new PluginStatusReport(PluginHealth.Error,
                        Texts.Get("status.failed", language, name));
        }
    }
}
