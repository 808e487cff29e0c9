/*
 * Drives the sites plugin end to end through a Stack that starts a panel and a stubbed sites
 * service, posting to and getting plugin routes and checking the JSON replies or problem codes.
 * Most tests start a fresh stack, create a site for service 1, then act through the chat, publish,
 * undo, restore and remove routes, reading upstream state back through stack.Sites. The
 * refusal-mapping test skips the create flow: it builds a SitesRuntime over a refusing fake and a
 * saved SiteRecord. PhpVersions, the site state converter and RouteContext are called directly as
 * plain functions.
 */
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Host;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Sites.Application;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Hosting;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Configuration;
using Stubs.Panel;

namespace Renrelia.Hostpanel.Plugins.Sites.Tests;

/// <summary>Creating a site and looking after its versions.</summary>
public sealed class SiteTests
{
    /// <summary>
    /// The version list route sits under the site route, and the remove and restore actions append
    /// to it.
    /// </summary>
    private const string Versions = Stack.SiteRoute + "/versions";

    [Fact]
    public async Task A_site_is_created_from_nothing_to_ready_through_every_step_and_only_once()
    {
        // await using disposes the stack when the test ends, so every test runs on its own panel
        // and store.
        await using var stack = await Stack.StartAsync();

        // Two identical posts: the first builds the site, and the second must be refused rather
        // than make a second site.
        var site = Stack.Json(await stack.PostAsync(Stack.SiteRoute, """{"name":"My Shop","slug":"my-shop"}"""));
        var again = await stack.PostAsync(Stack.SiteRoute, """{"name":"My Shop","slug":"my-shop"}""");

        Assert.Equal(("My Shop", "shop.test"), (site.GetProperty("name").GetString(), site.GetProperty("domain").GetString()));
        // The cast reaches the stub's own view of the site, to check that the production target
        // got a key and the expected preview domain.
        var upstream = (Stubs.Services.SiteView)stack.Sites.Get(stack.SiteId());
        Assert.Equal((true, "preview.shop.test"), (upstream.Prod!.HasKey, upstream.Prod.PreviewDomain));
        // One key on the host and exactly one live and one preview database show that each create
        // step ran once; Order makes the comparison independent of creation order.
        Assert.Single(stack.Panel.Host.Keys);
        Assert.Equal(["site1_live", "site1_preview"], stack.Panel.Host.Databases.Select(database => database.Id).Order());
        // Both environments were prepared: a checked version deploys onto the preview and then publishes.
        var number = stack.Sites.Commit(stack.SiteId(), "First", "en");
        stack.Sites.Check(stack.SiteId(), number);
        stack.Sites.DeployPreview(stack.SiteId(), number);
        stack.Sites.Publish(stack.SiteId(), number);
        // The duplicate's reply is asserted last, once the first site has been shown to be whole.
        Stack.Problem(again, 409, "create_exists");
    }

    /// <summary>
    /// serviceId picks the panel service the call is made for; rows on service 1 test body
    /// validation, and the other rows pair a service with the refusal it must produce, such as
    /// service 2 with site_suspended.
    /// </summary>
    [Theory]
    [InlineData(1, null, 400, "create_bad_body")]
    [InlineData(1, """{"name":"  ","slug":"my-shop"}""", 400, "create_bad_name")]
    [InlineData(1, """{"name":"Shop","slug":"my-"}""", 400, "create_bad_slug")]
    [InlineData(2, """{"name":"Shop","slug":"my-shop"}""", 409, "site_suspended")]
    [InlineData(5, """{"name":"Shop","slug":"my-shop"}""", 409, "create_no_domain")]
    [InlineData(3, """{"name":"Shop","slug":"my-shop"}""", 409, "create_no_hosting")]
    [InlineData(4, """{"name":"Shop","slug":"my-shop"}""", 409, "create_no_php")]
    public async Task A_create_is_refused_with_its_own_problem(int serviceId, string? body, int status, string code)
    {
        await using var stack = await Stack.StartAsync();

        // A null body is passed through unchanged and must give create_bad_body.
        Stack.Problem(await stack.PostAsync(Stack.SiteRoute, body, serviceId), status, code);
    }

    [Fact]
    public async Task A_create_out_of_time_shows_setting_up_and_resumes_on_the_next_call()
    {
        // Each clock read moves four seconds on, so a create that measures its elapsed time runs
        // out partway and leaves the site setting up.
        await using var stack = await Stack.StartAsync(time: new Stepping(TimeSpan.FromSeconds(4)));

        var first = Stack.Json(await stack.PostAsync(Stack.SiteRoute, """{"name":"My Shop","slug":"my-shop"}"""));
        var read = Stack.Json(await stack.GetAsync(Stack.SiteRoute));
        // The second post carries an empty object yet is taken as the continuation of the pending
        // create, and its reply reports hasSite.
        var second = Stack.Json(await stack.PostAsync(Stack.SiteRoute, "{}"));

        Assert.Equal(("settingUp", true), (first.GetProperty("status").GetString(), first.GetProperty("setupPending").GetBoolean()));
        Assert.Equal("settingUp", read.GetProperty("status").GetString());
        Assert.True(second.GetProperty("hasSite").GetBoolean());
    }

    /// <summary>
    /// state is cast to SiteState, keepSite false wipes the stored SiteId to Guid.Empty, and newKey
    /// says whether resuming must issue a fresh production key.
    /// </summary>
    [Theory]
    [InlineData(1, false, true)]
    [InlineData(1, true, true)]
    [InlineData(4, true, false)]
    [InlineData(6, true, false)]
    public async Task A_create_resumes_from_its_saved_state(int state, bool keepSite, bool newKey)
    {
        await using var stack = await Stack.StartAsync();
        // A first full create leaves a Ready record that the test then rewinds.
        await stack.CreateSiteAsync();
        var links = new SiteLinks(stack.Panel.Store, NullLogger.Instance);
        var record = (await links.SiteAsync(1, CancellationToken.None))!;
        // with copies the record, setting State to the row's value and optionally clearing the
        // site id, as if a create had stopped at that point.
        await links.SaveSiteAsync(1, record with { State = (SiteState)state, SiteId = keepSite ? record.SiteId : Guid.Empty }, CancellationToken.None);

        // Calling create again must carry the rewound record forward to Ready.
        await stack.CreateSiteAsync();

        var resumed = (await links.SiteAsync(1, CancellationToken.None))!;
        // The site id comes back as the original even when it was cleared, so the resume found the
        // existing site instead of making another.
        Assert.Equal((SiteState.Ready, record.SiteId), (resumed.State, resumed.SiteId));
        Assert.Equal(newKey, resumed.ProdKeyId != record.ProdKeyId);
        // Whether or not a new key was issued, only the record's current key remains on the host,
        // so any replaced key was revoked.
        Assert.Equal([resumed.ProdKeyId!.Value], stack.Panel.Host.Keys);
    }

    [Fact]
    public async Task A_failed_target_revokes_the_new_key_and_a_failed_prepare_removes_the_new_database()
    {
        // This host hands out databases with an empty password, and the test expects that create
        // to end in site_unavailable with no database left.
        await using var stack = await Stack.StartAsync(host: data => new Host(data, password: string.Empty));
        // A second session for another client reuses the same panel data with only ClientRef
        // changed, so it addresses the same service 1.
        var other = new PanelSession(stack.Settings, stack.Panel.Data with { ClientRef = "client-2002" }, NullLoggerFactory.Instance);
        await stack.PayAsync(1, 1);

        var failed = await stack.PostAsync(Stack.SiteRoute, """{"name":"My Shop","slug":"my-shop"}""");
        // The other client posts straight to its own plugin instance for service 1 and must be
        // refused as a shared target without any key appearing on its host.
        var shared = await other.Plugin.HandleAsync(other.Call(PluginArea.Client, PluginRouteMethod.Post, Stack.SiteRoute,
            new Dictionary<string, string> { ["serviceId"] = "1" }, body: """{"name":"Other","slug":"other-shop"}"""), CancellationToken.None);

        Stack.Problem(failed, 502, "site_unavailable");
        // The failed create must leave no database behind.
        Assert.Empty(stack.Panel.Host.Databases);
        Stack.Problem(shared, 409, "create_target_shared");
        Assert.Empty(other.Host.Keys);
    }

    [Fact]
    public async Task A_host_that_refuses_access_or_keeps_no_password_is_answered_as_such()
    {
        // Two stacks side by side: one whose host throws a LimitReached access failure on SSH, and
        // one whose databases come back with a null password.
        await using var refusing = await Stack.StartAsync(host: data => new Host(data, failure: PluginHostAccessFailure.LimitReached));
        await using var forgetting = await Stack.StartAsync(host: data => new Host(data, password: null));

        Stack.Problem(await refusing.PostAsync(Stack.SiteRoute, """{"name":"My Shop","slug":"my-shop"}"""), 409, "create_host_limit_reached");
        Stack.Problem(await forgetting.PostAsync(Stack.SiteRoute, """{"name":"My Shop","slug":"my-shop"}"""), 409, "create_host_unavailable");
        // The null password must be refused without keeping the database that was handed out.
        Assert.Empty(forgetting.Panel.Host.Databases);
    }

    [Fact]
    public async Task The_site_reads_as_none_elsewhere_or_ready_with_its_live_url_and_nameservers()
    {
        // previewPort 8443 reappears as the port of the live URL asserted below.
        await using var stack = await Stack.StartAsync(new Dictionary<string, string?> { ["previewPort"] = "8443" });

        var none = Stack.Json(await stack.GetAsync(Stack.SiteRoute));
        // The same read through service 3 reports elsewhere, while service 1 with no site reports
        // none.
        var elsewhere = Stack.Json(await stack.GetAsync(Stack.SiteRoute, serviceId: 3));
        await ChatReadyAsync(stack);
        await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":1}""");
        // language ru makes statusText come back localised.
        var ready = Stack.Json(await stack.GetAsync(Stack.SiteRoute, language: "ru"));

        Assert.Equal("none", none.GetProperty("status").GetString());
        Assert.Equal("elsewhere", elsewhere.GetProperty("status").GetString());
        Assert.Equal("Активен", ready.GetProperty("statusText").GetString());
        // StartsWith is used because the release id continues with a varying part after rel-1-.
        Assert.StartsWith("http://shop.test:8443/?release=rel-1-", ready.GetProperty("prodUrl").GetString());
        Assert.Equal("""[{"name":"ns1.portal.test"},{"name":"ns2.portal.test"}]""", ready.GetProperty("nameservers").GetRawText());
    }

    [Fact]
    public async Task Versions_are_listed_twenty_a_page_with_their_placement_and_checks()
    {
        await using var stack = await Stack.StartAsync();
        await stack.CreateSiteAsync();
        var id = stack.SiteId();
        // Twenty-one commits are one more than a page, so page two holds exactly version 1.
        for (var number = 1; number <= 21; number++)
        {
            stack.Sites.Commit(id, $"Change {number}", "en");
        }

        // Only versions 20 and 21 are checked. Version 21 goes to preview and then live, after
        // which 20 takes the preview, so 21 reads Live, 20 On preview, and 19 Draft with no
        // checks.
        stack.Sites.Check(id, 20);
        stack.Sites.Check(id, 21);
        stack.Sites.DeployPreview(id, 21);
        stack.Sites.Publish(id, 21);
        stack.Sites.DeployPreview(id, 20);

        var first = Stack.Json(await stack.GetAsync(Versions));
        // The page number travels as a query string value, not in a body.
        var second = Stack.Json(await stack.CallAsync(PluginArea.Client, PluginRouteMethod.Get, Versions,
            query: new() { ["page"] = ["2"] }));

        // The list runs newest first, so index 0 is version 21 and index 2 is version 19.
        Assert.Equal(20, first.GetArrayLength());
        Assert.Equal((21, "Live", "Checks passed: 2 of 2"),
            (first[0].GetProperty("number").GetInt32(), first[0].GetProperty("status").GetString(), first[0].GetProperty("checks").GetString()));
        Assert.Equal("On preview", first[1].GetProperty("status").GetString());
        Assert.Equal(("Draft", JsonValueKind.Null), (first[2].GetProperty("status").GetString(), first[2].GetProperty("checks").ValueKind));
        Assert.Equal(1, Assert.Single(second.EnumerateArray()).GetProperty("number").GetInt32());
    }

    [Fact]
    public async Task Publish_puts_the_preview_live_and_refuses_a_stale_or_missing_version_nothing_on_preview_and_a_suspended_service()
    {
        await using var stack = await Stack.StartAsync();
        await stack.PayAsync(1, 100);
        await stack.CreateSiteAsync();
        // Before any chat the preview is empty, so publish must give publish_nothing_on_preview.
        var empty = await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":1}""");
        await stack.ChatAsync("Welcome");

        var stale = await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":2}""");
        // A body with no expectedVersion counts as stale rather than as a bad request.
        var missing = await stack.PostAsync(Stack.SiteRoute + "/publish", "{}");
        // The same body sent for service 2 is refused as site_suspended.
        var suspended = await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":1}""", serviceId: 2);
        var published = await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":1}""");

        Stack.Problem(empty, 409, "publish_nothing_on_preview");
        Stack.Problem(stale, 409, "publish_stale");
        Stack.Problem(missing, 409, "publish_stale");
        Stack.Problem(suspended, 409, "site_suspended");
        Assert.Equal(200, published.Status);
        var site = (Stubs.Services.SiteView)stack.Sites.Get(stack.SiteId());
        // After publishing, the stub's live production release equals its live stage release.
        Assert.Equal(site.LiveStageRelease, site.LiveProdRelease);
    }

    [Fact]
    public async Task An_unused_version_is_removed_while_one_in_use_an_unknown_one_or_none_is_refused()
    {
        await using var stack = await Stack.StartAsync();
        await ChatReadyAsync(stack);
        // The markup is ordinary chat text that yields version 2; the next chat yields version 3.
        await stack.ChatAsync("Hello <script>alert(1)</script>");
        await stack.ChatAsync("Spring sale");

        // Version 1 is refused as in use, 9 as not found, and an empty body for lacking a number.
        Stack.Problem(await stack.PostAsync(Versions + "/remove", """{"number":1}"""), 409, "versions_remove_in_use");
        Stack.Problem(await stack.PostAsync(Versions + "/remove", """{"number":9}"""), 404, "versions_remove_not_found");
        Stack.Problem(await stack.PostAsync(Versions + "/remove", "{}"), 400, "versions_remove_number");
        // A number sent as the string "2" is accepted, and afterwards the list reads 3 then 1.
        Assert.Equal(200, (await stack.PostAsync(Versions + "/remove", """{"number":"2"}""")).Status);
        Assert.Equal([3, 1], Stack.Json(await stack.GetAsync(Versions)).EnumerateArray().Select(version => version.GetProperty("number").GetInt32()));
    }

    [Fact]
    public async Task A_restored_version_goes_onto_the_preview()
    {
        await using var stack = await Stack.StartAsync();
        await ChatReadyAsync(stack);
        await stack.ChatAsync("Spring sale");

        // With a later version on the preview, restoring 1 deploys it there, and the state then
        // reads previewVersion 1.
        var restored = await stack.PostAsync(Versions + "/restore", """{"number":1}""");

        Assert.Equal(200, restored.Status);
        Assert.Equal(1, Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/state")).GetProperty("previewVersion").GetInt32());
    }

    [Fact]
    public async Task The_builder_state_follows_the_site_before_and_after_a_publish()
    {
        await using var stack = await Stack.StartAsync();
        // After this payment the state headline counts 105 AI credits, and one chat brings that
        // down to 104.
        await stack.PayAsync(1, 5);

        var none = Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/state"));
        await stack.CreateSiteAsync();
        await stack.ChatAsync("Welcome");
        var before = Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/state"));
        // Publishing version 1 turns canPublish off and publishState to done.
        await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":1}""");
        var after = Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/state"));

        Assert.Equal(("No site yet · 105 AI credits", "none"), (none.GetProperty("headline").GetString(), none.GetProperty("publishState").GetString()));
        Assert.Equal((true, "none", "Not published yet", "Publish version 1"),
            (before.GetProperty("canPublish").GetBoolean(), before.GetProperty("publishState").GetString(),
                before.GetProperty("liveText").GetString(), before.GetProperty("publishLabel").GetString()));
        Assert.Equal((false, "done", "Live: version 1", "104 AI credits"),
            (after.GetProperty("canPublish").GetBoolean(), after.GetProperty("publishState").GetString(),
                after.GetProperty("liveText").GetString(), after.GetProperty("creditsText").GetString()));
    }

    [Fact]
    public async Task Undo_takes_the_preview_back_one_version_and_refuses_a_stale_or_first_one()
    {
        await using var stack = await Stack.StartAsync();
        await ChatReadyAsync(stack);
        await stack.ChatAsync("Spring sale");

        // The preview holds version 2, so expecting 1 is stale and expecting 2 steps back to 1;
        // with nothing earlier left, the next undo gives undo_nothing.
        var stale = await stack.PostAsync(Stack.SiteRoute + "/undo", """{"expectedVersion":1}""");
        var undone = await stack.PostAsync(Stack.SiteRoute + "/undo", """{"expectedVersion":2}""");
        var state = Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/state"));
        var nothing = await stack.PostAsync(Stack.SiteRoute + "/undo", """{"expectedVersion":1}""");

        Stack.Problem(stale, 409, "undo_stale");
        Assert.Equal(200, undone.Status);
        Assert.Equal(1, state.GetProperty("previewVersion").GetInt32());
        Stack.Problem(nothing, 409, "undo_nothing");
    }

    [Fact]
    public async Task The_admin_reads_a_service_with_its_five_newest_versions_only_when_the_query_repeats_it()
    {
        await using var stack = await Stack.StartAsync();
        await stack.CreateSiteAsync();
        // Six versions, so the admin view, which shows five, must drop version 1.
        for (var number = 1; number <= 6; number++)
        {
            stack.Sites.Commit(stack.SiteId(), $"Change {number}", "en");
        }

        // The admin route needs serviceId both in the route and repeated in the query; the call
        // without the query must read as site_not_found.
        var service = Stack.Json(await stack.CallAsync(PluginArea.Admin, PluginRouteMethod.Get, "/services/{serviceId}", query: new() { ["serviceId"] = ["1"] }));
        var unrepeated = await stack.CallAsync(PluginArea.Admin, PluginRouteMethod.Get, "/services/{serviceId}");

        Assert.Equal(("Active", "shop.test"), (service.GetProperty("status").GetString(), service.GetProperty("domain").GetString()));
        Assert.Equal([6, 5, 4, 3, 2], service.GetProperty("versions").EnumerateArray().Select(version => version.GetProperty("number").GetInt32()));
        Stack.Problem(unrepeated, 404, "site_not_found");
    }

    [Fact]
    public async Task The_admin_rolls_the_live_site_back_to_the_version_live_before()
    {
        await using var stack = await Stack.StartAsync();
        await ChatReadyAsync(stack);
        // Versions 1 and then 2 are published, so a previous live version exists to roll back to.
        await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":1}""");
        await stack.ChatAsync("Spring sale");
        await stack.PostAsync(Stack.SiteRoute + "/publish", """{"expectedVersion":2}""");

        // Rollback sends no body; the service comes from the route and the repeated query value.
        var rolled = await stack.CallAsync(PluginArea.Admin, PluginRouteMethod.Post, "/services/{serviceId}/rollback", query: new() { ["serviceId"] = ["1"] });

        Assert.Equal(200, rolled.Status);
        Assert.Equal("Live: version 1", Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/state")).GetProperty("liveText").GetString());
    }

    /// <summary>
    /// Each row gives the action, the upstream code and status the fake throws, and the status and
    /// problem the route must answer with. For example, an upstream 404 VERSION_NOT_FOUND on
    /// publish still becomes 409 publish_stale.
    /// </summary>
    [Theory]
    [InlineData("publish", "DEPLOYMENT_IN_PROGRESS_CONFLICT", 409, 409, "publish_in_progress")]
    [InlineData("publish", "PUBLISH_RULE_REQUIRED_CONFLICT", 409, 409, "publish_needs_approval")]
    [InlineData("publish", "VERSION_NOT_FOUND", 404, 409, "publish_stale")]
    [InlineData("publish", "CHECKS_PENDING_CONFLICT", 409, 409, "publish_not_ready")]
    [InlineData("restore", "SITE_GONE", 404, 404, "versions_remove_not_found")]
    [InlineData("restore", "DEPLOYMENT_IN_PROGRESS_CONFLICT", 409, 409, "publish_in_progress")]
    [InlineData("restore", "PREVIEW_NOT_CONFIGURED_CONFLICT", 409, 409, "preview_not_ready")]
    [InlineData("restore", "VERSION_NOT_READY_CONFLICT", 409, 409, "restore_not_ready")]
    [InlineData("remove", "LOCKED_CONFLICT", 409, 409, "versions_remove_in_use")]
    [InlineData("undo", "DEPLOYMENT_IN_PROGRESS_CONFLICT", 409, 409, "publish_in_progress")]
    [InlineData("undo", "ROLLBACK_VERSION_MOVED_CONFLICT", 409, 409, "undo_stale")]
    [InlineData("rollback", "ROLLBACK_VERSION_MOVED_CONFLICT", 409, 409, "admin_rollback_stale")]
    [InlineData("rollback", "ROLLBACK_NO_PREVIOUS_CONFLICT", 409, 409, "admin_rollback_nothing")]
    public async Task Each_upstream_refusal_maps_onto_its_problem(string action, string code, int upstreamStatus, int status, string problem)
    {
        await using var stack = await Stack.StartAsync();
        // Settings read straight from the stack's configuration build a runtime that calls the
        // refusing fake instead of the stub.
        var settings = PluginSettingsReader.Read(stack.Settings).Settings!;
        var runtime = new SitesRuntime(settings, new Refusing(stack.Owner, new UpstreamException("renrelia-sites", code, upstreamStatus, false, null)),
            null!, NullLogger.Instance, TimeProvider.System);
        // A Ready record saved for service 1 lets the routes find a site without running create.
        await new SiteLinks(stack.Panel.Store, NullLogger.Instance).SaveSiteAsync(1, new SiteRecord(Guid.NewGuid(), null, SiteState.Ready, DateTimeOffset.UtcNow), CancellationToken.None);
        var call = stack.Panel.Call(PluginArea.Client, PluginRouteMethod.Post, Stack.SiteRoute,
            new Dictionary<string, string> { ["serviceId"] = "1" }, new Dictionary<string, IReadOnlyList<string>> { ["serviceId"] = ["1"] },
            """{"expectedVersion":3,"number":3}""");
        // ReadAsync turns the raw call into the context the route handlers take.
        var context = (await RouteContext.ReadAsync(call, settings, NullLogger.Instance, CancellationToken.None)).Context!;

        // Any action not listed falls through to the admin rollback.
        var reply = action switch
        {
            "publish" => await runtime.SiteRoutes.PublishAsync(context, CancellationToken.None),
            "restore" => await runtime.SiteRoutes.RestoreVersionAsync(context, CancellationToken.None),
            "remove" => await runtime.SiteRoutes.RemoveVersionAsync(context, CancellationToken.None),
            "undo" => await runtime.BuilderRoutes.UndoAsync(context, CancellationToken.None),
            _ => await runtime.AdminRoutes.RollbackAsync(context, CancellationToken.None),
        };

        Stack.Problem(reply, status, problem);
    }

    /// <summary>
    /// Rows show minor versions compare as numbers, so php8.10 beats php8.9 and ea-php84, and of
    /// the two 8.3 spellings ea-php83 is returned. A list with nothing recognised at or above the
    /// floor, or an empty list, gives null.
    /// </summary>
    [Theory]
    [InlineData(new[] { "ea-php83", "lsphp-8.3" }, "ea-php83")]
    [InlineData(new[] { "php8.9", "php8.10", "ea-php84" }, "php8.10")]
    [InlineData(new[] { "ea-php82", "php831", "php8" }, null)]
    [InlineData(new string[0], null)]
    public void The_highest_php_at_the_floor_is_chosen_in_the_hosts_own_spelling(string[] offered, string? highest)
    {
        Assert.Equal(highest, PhpVersions.Highest(offered));
    }

    [Fact]
    public void Stored_site_states_read_in_both_vocabularies_and_write_the_shipped_names()
    {
        // Reads accept StageBound as Creating and the numbers 0 and 1 alongside the current names.
        // Quoted numbers, lower-case names, other numbers, booleans and an empty string throw, and
        // writing gives the name, as Ready shows.
        var options = new JsonSerializerOptions { Converters = { new SiteStateJsonConverter() } };

        Assert.Equal(
            [SiteState.Creating, SiteState.Creating, SiteState.Ready, SiteState.Targeted],
            new[] { "\"StageBound\"", "0", "1", "\"Targeted\"" }.Select(json => JsonSerializer.Deserialize<SiteState>(json, options)));
        foreach (var bad in new[] { "\"1\"", "\"ready\"", "3", "true", "\"\"" })
        {
            Assert.Throws<JsonException>(() => JsonSerializer.Deserialize<SiteState>(bad, options));
        }

        Assert.Equal("\"Ready\"", JsonSerializer.Serialize(SiteState.Ready, options));
    }

    [Fact]
    public async Task The_route_context_reads_the_service_the_admin_query_and_the_body_numbers()
    {
        await using var stack = await Stack.StartAsync();
        var settings = PluginSettingsReader.Read(stack.Settings).Settings!;
        // Builds an admin call with serviceId in the route and, unless query is null, in the query
        // as well, then overrides its content type.
        RouteRead Admin(string serviceId, IReadOnlyList<string>? query, string? body = null, string? contentType = "application/json") =>
            RouteContext.ReadAdmin(stack.Panel.Call(PluginArea.Admin, PluginRouteMethod.Get, "/services/{serviceId}",
                new Dictionary<string, string> { ["serviceId"] = serviceId },
                query is null ? null : new Dictionary<string, IReadOnlyList<string>> { ["serviceId"] = query }, body) with { ContentType = contentType },
                settings, NullLogger.Instance);

        // Zero, a query spelled differently from the route (7 against 07), a repeated query value
        // and a missing query all give no context, while 07 in both places parses to 7.
        Assert.Null(Admin("0", ["0"]).Context);
        Assert.Null(Admin("7", ["07"]).Context);
        Assert.Null(Admin("7", ["7", "7"]).Context);
        Assert.Null(Admin("7", null).Context);
        Assert.Equal(7, Admin("07", ["07"]).Context!.ServiceId);
        // number accepts the string "3" but expectedVersion does not, and number 0 counts as
        // absent. A non-JSON content type, a non-object body or one past MaxBodyBytes yields
        // neither number, while a charset parameter is tolerated.
        Assert.Equal((3, 3), Numbers(Admin("7", ["7"], """{"expectedVersion":3,"number":"3"}""")));
        Assert.Equal((null, null), Numbers(Admin("7", ["7"], """{"expectedVersion":"3","number":0}""")));
        Assert.Equal((null, null), Numbers(Admin("7", ["7"], """{"expectedVersion":3,"number":3}""", "text/plain")));
        Assert.Equal((null, null), Numbers(Admin("7", ["7"], "[3]")));
        Assert.Equal((null, null), Numbers(Admin("7", ["7"], "{\"number\":3,\"pad\":\"" + new string('x', RouteContext.MaxBodyBytes) + "\"}")));
        Assert.Equal((3, null), Numbers(Admin("7", ["7"], """{"expectedVersion":3}""", "application/json; charset=utf-8")));
    }

    /// <summary>
    /// Unpacks the two body numbers of a read that must carry a context.
    /// </summary>
    private static (int?, int?) Numbers(RouteRead read) => (read.Context!.ExpectedVersion(), read.Context.VersionNumber());

    /// <summary>A site with credits and a first version on its preview, made through the plugin.</summary>
    private static async Task ChatReadyAsync(Stack stack)
    {
        // Pays first so the chat has credits; the Contains assert stops the test early if the chat
        // produced no result item.
        await stack.PayAsync(1, 100);
        await stack.CreateSiteAsync();
        Assert.Contains(await stack.ChatAsync("Welcome to my shop"), item => item.Type == "result");
    }

    /// <summary>A clock that moves on by a step each time it is read.</summary>
    private sealed class Stepping(TimeSpan step) : TimeProvider
    {
        /// <summary>
        /// Starts at real time; each read adds one step before returning, so successive reads
        /// differ by exactly the step.
        /// </summary>
        private DateTimeOffset _now = DateTimeOffset.UtcNow;

        public override DateTimeOffset GetUtcNow() => _now += step;
    }

    /// <summary>The panel's host, refusing SSH access or handing out databases with the password given.</summary>
    private sealed class Host(PanelData data, string? password = "", PluginHostAccessFailure? failure = null) : PanelHostApi(data)
    {
        /// <summary>
        /// Only SSH access honours the failure; database requests still go through the base panel
        /// host.
        /// </summary>
        public override Task<PluginSshAccess> IssueSshAccessAsync(int serviceId, string label, CancellationToken ct) =>
            failure is { } refused ? throw new PluginHostAccessException(refused) : base.IssueSshAccessAsync(serviceId, label, ct);

        /// <summary>
        /// The password the base host made is replaced with the given one, including null or empty.
        /// </summary>
        public override async Task<PluginDatabase> EnsureDatabaseAsync(int serviceId, string label, CancellationToken ct) =>
            await base.EnsureDatabaseAsync(serviceId, label, ct) with { Password = password };
    }

    /// <summary>A sites service with one Ready site on preview release r2 and live release r1, refusing every change.</summary>
    private sealed class Refusing(string owner, UpstreamException refusal) : FakeSites(owner)
    {
        /// <summary>
        /// The reads stay as FakeSites gives them, so the routes can load the site before each
        /// change is refused.
        /// </summary>
        public override Task<DeploymentInfo> PublishAsync(Guid siteId, int number, CancellationToken ct) => throw refusal;
        public override Task<DeploymentInfo> DeployPreviewAsync(Guid siteId, int number, CancellationToken ct) => throw refusal;
        public override Task RemoveVersionAsync(Guid siteId, int number, CancellationToken ct) => throw refusal;
        public override Task<DeploymentInfo> RollbackPreviewAsync(Guid siteId, int expectedVersion, CancellationToken ct) => throw refusal;
        public override Task<DeploymentInfo> RollbackProdAsync(Guid siteId, int expectedVersion, CancellationToken ct) => throw refusal;
    }
}
