/*
 * Builds the plugin's services once over one settings object and the two API clients, so each
 * handler works from the same settings and clients. A single SiteRoutes is shared by the admin,
 * builder, chat, selection, preview and creation handlers, and one SelectionResolver serves both
 * chat and selection. Assignment order matters: SiteRoutes must exist before the constructors that
 * take it, and selections before ChatRoutes and SelectionRoutes.
 */
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Chat;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;
using Renrelia.Hostpanel.Plugins.Sites.Application.Fulfilment;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Settings;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Microsoft.Extensions.Logging;
using System.Net.Http;

namespace Renrelia.Hostpanel.Plugins.Sites.Application;

/// <summary>The plugin's services over one set of settings, so a call never re-reads the configuration.</summary>
internal sealed class SitesRuntime
{
    public SitesRuntime(PluginSettings settings, ISitesApi sites, IAiSitesApi ai, ILogger logger, TimeProvider time)
    {
        Settings = settings;
        Sites = sites;
        Ai = ai;
        // Credits get only the AI client, not the sites API.
        Credits = new CreditFulfilment(settings, ai, logger);
        SiteRoutes = new SiteRoutes(settings, sites, ai, logger);
        AdminRoutes = new AdminRoutes(settings, sites, ai, SiteRoutes, logger);
        BuilderRoutes = new BuilderRoutes(settings, sites, ai, SiteRoutes, logger);

        // One resolver instance is shared, so chat turns and selection lookups resolve selections
        // the same way.
        var selections = new SelectionResolver(sites, logger);

        ChatRoutes = new ChatRoutes(settings, ai, sites, SiteRoutes, selections, new TurnResults(sites, logger),
            logger);

        SelectionRoutes = new SelectionRoutes(SiteRoutes, selections);
        // The preview frame's allowed origin is derived from the configured client portal URL.
        PreviewRoutes = new PreviewRoutes(sites, SiteRoutes, FrameOrigin.Of(settings.ClientPortalUrl), logger);
        // Among the handlers built here, only site creation receives the TimeProvider.
        SiteCreation = new SiteCreation(sites, SiteRoutes, logger, time);
    }

    public PluginSettings Settings { get; }

    public ISitesApi Sites { get; }

    public IAiSitesApi Ai { get; }

    public CreditFulfilment Credits { get; }

    public SiteRoutes SiteRoutes { get; }

    public AdminRoutes AdminRoutes { get; }

    public BuilderRoutes BuilderRoutes { get; }

    public ChatRoutes ChatRoutes { get; }

    public PreviewRoutes PreviewRoutes { get; }

    public SelectionRoutes SelectionRoutes { get; }

    public SiteCreation SiteCreation { get; }
}
