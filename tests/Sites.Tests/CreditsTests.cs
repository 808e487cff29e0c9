/*
 * Tests the plugin's status report, its invoice paid, refunded and lapsed hooks, and refund
 * advice. It also tests the credits and overview routes and the credit-line and owner-ref helpers.
 * The flow tests pay invoices through a Stack into a stub AI service and read back its grant and
 * credits views. The failure tests build a SitesPlugin over an empty configuration, a closed port
 * or a scripted HTTP handler. The helpers are called directly with settings read from a fixed
 * configuration.
 */
using System.Net;
using System.Net.Sockets;
using Hostpanel.Sdk.Plugins.Enums;
using Hostpanel.Sdk.Plugins.Fulfilment;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Sites.Application;
using Renrelia.Hostpanel.Plugins.Sites.Application.Fulfilment;
using Renrelia.Hostpanel.Plugins.Sites.Application.Interfaces;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Configuration;
using Stubs.Services;

namespace Renrelia.Hostpanel.Plugins.Sites.Tests;

/// <summary>Status, the invoice hooks, the credits routes and the admin overview.</summary>
public sealed class CreditsTests
{
    [Fact]
    public async Task Status_is_connected_refused_with_a_wrong_key_and_unreachable_with_a_service_down()
    {
        await using var stack = await Stack.StartAsync();
        // Reuses the running stub's port, so only the changed key makes the difference.
        var port = new Uri(stack.Settings["integration:renrelia-sites:sitesApiBaseUrl"]!).Port;

        var connected = await stack.Panel.Plugin.GetStatusAsync(CancellationToken.None);
        // A wrong AI key is reported as unconfigured and names the AI service.
        var refused = await Plugin(Stack.Configuration(port, new Dictionary<string, string?> { ["aiServiceKey"] = "wrong" })).GetStatusAsync(CancellationToken.None);
        // Nothing listens on the closed port, so the site service counts as unreachable.
        var down = await Plugin(Stack.Configuration(ClosedPort())).GetStatusAsync(CancellationToken.None);

        Assert.Equal(PluginHealth.Connected, connected.Health);
        Assert.Equal((PluginHealth.Unconfigured, "AI service: the key was refused."), (refused.Health, refused.Detail));
        Assert.Equal((PluginHealth.Error, "Site service: not reachable."), (down.Health, down.Detail));
    }

    [Theory]
    [InlineData(403, PluginHealth.Unconfigured, "Site service: the key was refused.")]
    [InlineData(500, PluginHealth.Error, "Site service: answered with an error.")]
    [InlineData(0, PluginHealth.Error, "Site service: not reachable.")]
    public async Task Status_maps_a_refused_key_a_timeout_and_other_failures(int status, PluginHealth health, string detail)
    {
        var handler = new UpstreamTests.Handler(async (_, ct) =>
        {
            // Status 0 stands for an answer that never comes within the one-second timeout.
            await Task.Delay(status == 0 ? Timeout.Infinite : 0, ct);
            return new HttpResponseMessage((HttpStatusCode)status);
        });
        // The one-second timeout is what turns the never-answered call into "not reachable".
        var plugin = new SitesPlugin(Stack.Configuration(5080, new Dictionary<string, string?> { ["upstreamTimeoutSeconds"] = "1" }),
            new UpstreamTests.Clients(handler), NullLogger<SitesPlugin>.Instance, TimeProvider.System);

        var report = await plugin.GetStatusAsync(CancellationToken.None);

        Assert.Equal((health, detail), (report.Health, report.Detail));
    }

    [Fact]
    public async Task A_paid_invoice_grants_its_credits_resumes_the_owner_and_grants_start_credits_once()
    {
        await using var stack = await Stack.StartAsync();
        // The owner starts paused so the test can see a payment resume it.
        stack.Ai.Pause(stack.Owner, true);

        // Invoice 7 sells 250 credits twice, which gives a 500-credit grant under panel-inv-7.
        await stack.PayAsync(7, 250, quantity: 2);
        await stack.PayAsync(8, 100);

        var grant = (GrantView)stack.Ai.GetGrant(stack.Owner, "panel-inv-7");
        // Two invoices were paid, yet the start grant exists once and holds 100.
        var start = (GrantView)stack.Ai.GetGrant(stack.Owner, $"{stack.Owner}-start-p50");
        var credits = (CreditsView)stack.Ai.Credits(stack.Owner);
        Assert.Equal((500m, 100m), (grant.Granted, start.Granted));
        // 700 available is 500 + 100 + the 100 start credits, and payment has lifted the pause.
        Assert.Equal((700m, false), (credits.Available, credits.Paused));
    }

    [Fact]
    public async Task A_paid_credit_line_without_whole_positive_credits_fails_and_grants_nothing()
    {
        await using var stack = await Stack.StartAsync();
        // 2.5 credits is not a whole number, so the paid hook throws.
        var line = Stack.CreditLine(1) with { Metadata = """{"credits":2.5}""" };

        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            stack.Panel.Plugin.OnInvoicePaidAsync(new InvoicePaidContext(7, Stack.Client, [line]), CancellationToken.None));

        // The refused line leaves the owner's balance at zero.
        Assert.Equal(0m, ((CreditsView)stack.Ai.Credits(stack.Owner)).Balance);
    }

    [Fact]
    public async Task Refund_advice_is_the_whole_request_until_a_chat_turn_spends_credits()
    {
        await using var stack = await Stack.StartAsync();
        await stack.PayAsync(7, 500);
        // Invoice 7 has one 500-credit line worth 20, and the whole 20 is requested back.
        var context = new RefundAdviceContext(7, Stack.Client, [Stack.CreditLine(500, amount: 20m)], 20m);

        var before = await stack.Panel.Plugin.AdviseRefundAsync(context, CancellationToken.None);
        await stack.CreateSiteAsync();
        await stack.ChatAsync("Welcome to my shop");
        var after = await stack.Panel.Plugin.AdviseRefundAsync(context, CancellationToken.None);

        Assert.Equal(new RefundAdvice(20m, null), before);
        // One of 500 credits spent leaves 499/500 of 20, which is 19.96, with a note on the use.
        Assert.Equal(new RefundAdvice(19.96m, "AI credits already used: 1 of 500."), after);
    }

    [Fact]
    public async Task A_refunded_invoice_revokes_its_share_and_one_never_granted_changes_nothing()
    {
        await using var stack = await Stack.StartAsync();
        // Invoice 7 grants 250 × 2 = 500 credits.
        await stack.PayAsync(7, 250, quantity: 2);
        var lines = new[] { Stack.CreditLine(250, 2, amount: 20m) };

        // A refund of 5 out of 20 takes back a quarter of 500, which is 125, and leaves 375
        // unspent.
        await stack.Panel.Plugin.OnInvoiceRefundedAsync(new InvoiceRefundedContext(7, Stack.Client, lines, 5m), CancellationToken.None);
        // Invoice 99 was never paid here, so its refund changes nothing and no grant appears for
        // it.
        await stack.Panel.Plugin.OnInvoiceRefundedAsync(new InvoiceRefundedContext(99, Stack.Client, lines, 5m), CancellationToken.None);
        // A refund of no more than the invoice's other lines takes back no credits.
        FulfilmentLine[] mixed = [Stack.CreditLine(100, amount: 20m), new(10, null, 1, 10m, null)];
        await stack.Panel.Plugin.OnInvoicePaidAsync(new InvoicePaidContext(8, Stack.Client, mixed), CancellationToken.None);
        // The refund of 10 is covered by the 10 of the non-credit line, so no credits are revoked.
        await stack.Panel.Plugin.OnInvoiceRefundedAsync(new InvoiceRefundedContext(8, Stack.Client, mixed, 10m), CancellationToken.None);

        Assert.Equal((125m, 375m), (((GrantView)stack.Ai.GetGrant(stack.Owner, "panel-inv-7")).Refunded, ((GrantView)stack.Ai.GetGrant(stack.Owner, "panel-inv-7")).Unspent));
        Assert.Equal(0m, ((GrantView)stack.Ai.GetGrant(stack.Owner, "panel-inv-8")).Refunded);
        // Asking the stub for a grant that never existed throws a Refusal.
        Assert.Throws<Refusal>(() => stack.Ai.GetGrant(stack.Owner, "panel-inv-99"));
    }

    [Fact]
    public async Task A_lapsed_subscription_pauses_the_owner_and_a_later_payment_resumes_it()
    {
        await using var stack = await Stack.StartAsync();
        await stack.PayAsync(7, 100);

        // A lapse of the subscription that bought the credits pauses the owner.
        await stack.Panel.Plugin.OnSubscriptionLapsedAsync(new SubscriptionLapsedContext(7, Stack.Client, [Stack.CreditLine(100)]), CancellationToken.None);
        var lapsed = ((CreditsView)stack.Ai.Credits(stack.Owner)).Paused;
        // A later paid invoice resumes the owner.
        await stack.PayAsync(8, 100);

        Assert.True(lapsed);
        Assert.False(((CreditsView)stack.Ai.Credits(stack.Owner)).Paused);
    }

    [Fact]
    public async Task The_dashboard_shows_whole_credits_and_the_services_with_a_ready_site()
    {
        await using var stack = await Stack.StartAsync();
        await stack.PayAsync(7, 3);
        await stack.CreateSiteAsync();

        // The dashboard is a client route with no service in its path.
        var dashboard = Stack.Json(await stack.GetAsync("/credits", serviceId: null));

        // 103 is the 3 credits paid here plus 100 start credits, given as a whole number; the one
        // created site counts as ready.
        Assert.Equal((103, 1), (dashboard.GetProperty("available").GetInt32(), dashboard.GetProperty("sites").GetInt32()));
    }

    [Fact]
    public async Task An_unconfigured_plugin_an_unknown_route_and_a_service_down_each_answer_their_problem()
    {
        await using var stack = await Stack.StartAsync();
        // The same client call is sent to three differently configured plugins.
        var call = stack.Panel.Call(PluginArea.Client, PluginRouteMethod.Get, "/credits");

        // An empty configuration answers 503 before any route is matched.
        Stack.Problem(await Plugin(new ConfigurationBuilder().Build()).HandleAsync(call, CancellationToken.None), 503, "plugin_not_configured");
        // An unknown route answers 404 with the site_not_found code.
        Stack.Problem(await stack.GetAsync("/nothing", serviceId: null), 404, "site_not_found");
        // A site service that cannot be reached answers 502.
        Stack.Problem(await Plugin(Stack.Configuration(ClosedPort())).HandleAsync(call, CancellationToken.None), 502, "site_unavailable");
    }

    [Fact]
    public async Task Site_credits_are_shown_for_a_service_of_the_plugin_and_for_one_outside_it()
    {
        await using var stack = await Stack.StartAsync();
        await stack.PayAsync(7, 50);
        // The lapse leaves the credits in place but pauses the owner.
        await stack.Panel.Plugin.OnSubscriptionLapsedAsync(new SubscriptionLapsedContext(7, Stack.Client, [Stack.CreditLine(50)]), CancellationToken.None);

        var own = Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/credits", serviceId: 1));
        // Service 3 is outside the plugin, yet it still shows the same owner's credits.
        var outside = Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/credits", serviceId: 3));

        // 150 is the 50 credits paid plus the 100 start credits, still marked as paused.
        Assert.Equal("""{"available":150,"paused":true}""", own.GetRawText());
        Assert.Equal(own.GetRawText(), outside.GetRawText());
    }

    [Fact]
    public async Task The_overview_shows_the_connection_the_version_and_each_credits_product()
    {
        await using var stack = await Stack.StartAsync();

        // The overview is an admin route with no service.
        var overview = Stack.Json(await stack.CallAsync(PluginArea.Admin, PluginRouteMethod.Get, "/overview", serviceId: null));

        Assert.True(overview.GetProperty("connected").GetBoolean());
        Assert.Equal("1.4.0", overview.GetProperty("version").GetString());
        // Each credits product is listed with its purpose and its start credits.
        Assert.Equal("""[{"product":"AI credits 500","purpose":"AI credits pack","startCredits":"100 credits"}]""",
            overview.GetProperty("products").GetRawText());
    }

    [Fact]
    public void Credit_lines_match_by_sku_or_product_multiply_by_quantity_and_take_the_first_sku()
    {
        var settings = Settings();
        FulfilmentLine[] lines =
        [
            new(10, null, 1, 30m, null),
            new(50, null, 2, 10m, """{"credits":100}"""),
            new(77, " ISITES.Credits ", 3, 6m, """{"credits":5}"""),
        ];

        var credits = CreditLines.From(1, lines, settings);
        var byProduct = CreditLines.From(1, [lines[1]], settings);

        // The result is 215 credits, 16 for the credit lines, 30 for the other line, and the first
        // SKU trimmed and lower-cased.
        Assert.Equal(new CreditLines(215, 16m, 30m, "isites.credits"), credits);
        // A line matched only by product still carries the package code.
        Assert.Equal("isites.credits", byProduct.PackageCode);
        // Only a non-credit line gives an empty result.
        Assert.True(CreditLines.From(1, [lines[0]], settings).IsEmpty);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("not json")]
    [InlineData("[]")]
    [InlineData("""{"credits":"5"}""")]
    [InlineData("""{"credits":0}""")]
    public void A_credit_line_without_positive_whole_credits_is_refused(string? metadata)
    {
        // A missing, unparsable, non-object, string or zero credits value each make From throw.
        Assert.Throws<InvalidOperationException>(() =>
            CreditLines.From(3, [new FulfilmentLine(50, null, 1, 1m, metadata)], Settings()));
    }

    [Theory]
    [InlineData(0, 0, 50, null)]
    [InlineData(250, 0, 42.5, "AI credits already used: 250 of 1000.")]
    [InlineData(250, 250, 35, "AI credits already used: 250 of 1000.")]
    [InlineData(0, 1000, 20, "AI credits already used: 0 of 1000.")]
    public async Task Refund_advice_takes_back_the_unspent_share_of_the_credit_lines_and_every_other_line(
        int spent, int refunded, decimal allowed, string? message)
    {
        // The grant's unspent part is 1000 minus what was spent and refunded.
        var ai = new GrantOnly(new GrantInfo("panel-inv-4", 1000, spent, 1000 - spent - refunded, refunded, false));
        var credits = new CreditFulfilment(Settings(), ai, NullLogger.Instance);
        FulfilmentLine[] lines = [Stack.CreditLine(1000, amount: 30m), new(10, null, 1, 20m, null)];

        var advice = await credits.AdviseAsync(new RefundAdviceContext(4, Stack.Client, lines, 50m), CancellationToken.None);

        // 250 spent gives 30 × 750/1000 + 20 = 42.5. A further 250 refunded gives 15 + 20 = 35.
        // All 1000 refunded leaves only the other line's 20.
        Assert.Equal(new RefundAdvice(allowed, message), advice);
    }

    [Fact]
    public void Owner_refs_are_normalised_validated_and_derived_from_the_client()
    {
        // Trimming and lower-casing touch the ASCII letters; the É stays as it is.
        Assert.Equal("abc:É", OwnerRef.Normalize("  ABC:É "));
        Assert.Equal(string.Empty, OwnerRef.Normalize(null));
        // After trimming, letters, digits, colon, underscore and hyphen are allowed.
        Assert.True(OwnerRef.IsValid(" Panel:a_b-1 "));
        // A non-ASCII letter makes the ref invalid, and so do 65 characters below.
        Assert.False(OwnerRef.IsValid("abc:é"));
        Assert.False(OwnerRef.IsValid(new string('a', 65)));
        var owner = OwnerRef.FromClientRef("acme", "A1");
        // The derived ref is the prefix, a colon and 40 lowercase hex characters.
        Assert.Matches("^acme:[0-9a-f]{40}$", owner);
        // Client refs differing only in case give different owners.
        Assert.NotEqual(owner, OwnerRef.FromClientRef("acme", "a1"));
        // An upper-case prefix or a blank client ref throws.
        Assert.Throws<ArgumentException>(() => OwnerRef.FromClientRef("Acme", "A1"));
        Assert.Throws<ArgumentException>(() => OwnerRef.FromClientRef("acme", " "));
    }

    /// <summary>
    /// Reads the plugin settings from a configuration aimed at port 5080.
    /// </summary>
    private static Application.Settings.PluginSettings Settings() => PluginSettingsReader.Read(Stack.Configuration(5080)).Settings!;

    /// <summary>
    /// Builds the plugin through a panel session that holds no services.
    /// </summary>
    private static SitesPlugin Plugin(IConfiguration configuration) =>
        new Stubs.Panel.PanelSession(configuration, Empty, NullLoggerFactory.Instance).Plugin;

    private static readonly Stubs.Panel.PanelData Empty = new(Stack.Client, "en", [], []);

    /// <summary>
    /// Binding port 0 lets the system pick a free port. It is released before return, so nothing
    /// listens there.
    /// </summary>
    private static int ClosedPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>An AI service that holds one grant and nothing else.</summary>
    private sealed class GrantOnly(GrantInfo grant) : IAiSitesApi
    {
        /// <summary>
        /// Any owner and reference get the one grant.
        /// </summary>
        public Task<GrantInfo> GetGrantAsync(string ownerRef, string externalRef, CancellationToken ct) => Task.FromResult(grant);

        /// <summary>
        /// Every other member throws, so a refund-advice path that reached any of them would fail
        /// the test.
        /// </summary>
        public Task CheckAccessAsync(CancellationToken ct) => throw new NotSupportedException();
        public Task<CreditsInfo> GetCreditsAsync(string ownerRef, CancellationToken ct) => throw new NotSupportedException();
        public Task<GrantInfo> GrantAsync(string ownerRef, decimal credits, string externalRef, string packageCode, CancellationToken ct) => throw new NotSupportedException();
        public Task<GrantInfo> RevokeAsync(string ownerRef, string externalRef, decimal refundedCredits, CancellationToken ct) => throw new NotSupportedException();
        public Task PauseAsync(string ownerRef, string externalRef, CancellationToken ct) => throw new NotSupportedException();
        public Task ResumeAsync(string ownerRef, string externalRef, CancellationToken ct) => throw new NotSupportedException();
        public Task<ChatTurn> StartChatAsync(ChatInstruction request, CancellationToken ct) => throw new NotSupportedException();
        public Task<ConversationInfo> GetConversationAsync(string ownerRef, Guid siteId, Guid conversationId, CancellationToken ct) => throw new NotSupportedException();
    }
}
