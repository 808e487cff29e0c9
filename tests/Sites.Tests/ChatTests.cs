/*
 * Tests the Sites plugin's preview links, element selection and AI chat. Most tests start a Stack,
 * which calls the plugin's client routes against stub panel, site and AI services. Each test
 * disposes its Stack through await using. Tests that chat first pay credits and create a site,
 * because a turn with no credits is refused. Other tests call the mappers, parsers, resolvers and
 * chat store directly. For those, the Elements fake fixes the upstream site's elements, versions,
 * preview link and failures.
 */
using System.Text.Json;
using Hostpanel.Sdk.Plugins.Enums;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Chat;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Routes;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Selection;
using Renrelia.Hostpanel.Plugins.Sites.Application.Upstream;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Configuration;
using Stubs.Services;

namespace Renrelia.Hostpanel.Plugins.Sites.Tests;

/// <summary>The preview, element selection and the AI chat.</summary>
public sealed class ChatTests
{
    /// <summary>
    /// History is a GET on this route and a turn is a POST on it; "/status" and "/reset" hang off
    /// it.
    /// </summary>
    private const string Chat = Stack.SiteRoute + "/chat";

    [Fact]
    public async Task A_preview_link_opens_the_preview_domain_and_is_refused_before_a_target_or_for_a_suspended_service()
    {
        await using var stack = await Stack.StartAsync();
        // The bare site has a Ready record but no target, so the first link request can only be
        // refused.
        await SiteWithoutTargetAsync(stack);
        var early = await stack.PostAsync(Stack.SiteRoute + "/preview-link");
        // Dropping the stored "site:1" record lets CreateSiteAsync set up a normal site for
        // service 1, so the later link can be issued.
        await stack.Panel.Store.RemoveAsync("site:1", CancellationToken.None);
        await stack.CreateSiteAsync();

        var link = Stack.Json(await stack.PostAsync(Stack.SiteRoute + "/preview-link"));

        Stack.Problem(early, 409, "preview_not_ready");
        Assert.StartsWith("https://preview.shop.test/#token=", link.GetProperty("url").GetString());
        // The link's expiry must lie between now and five minutes ahead.
        Assert.InRange(link.GetProperty("expiresAt").GetDateTimeOffset(), DateTimeOffset.UtcNow, DateTimeOffset.UtcNow.AddMinutes(5));
        // The same request for service 2 is refused as suspended, so that service does not get a
        // link.
        Stack.Problem(await stack.PostAsync(Stack.SiteRoute + "/preview-link", serviceId: 2), 409, "site_suspended");
    }

    [Fact]
    public async Task The_preview_frame_sets_the_portal_origin_upstream_first_and_answers_the_links_refusals()
    {
        await using var stack = await Stack.StartAsync();
        await stack.CreateSiteAsync();

        // Asking for the frame is what makes the plugin record the portal origin on the upstream
        // site, which the check below reads back.
        var frame = Stack.Json(await stack.GetAsync(Stack.SiteRoute + "/preview-frame"));
        var suspended = await stack.GetAsync(Stack.SiteRoute + "/preview-frame", serviceId: 2);

        Assert.Equal("https://portal.test", ((SiteView)stack.Sites.Get(stack.SiteId())).PreviewFrameOrigin);
        Assert.StartsWith("https://preview.shop.test/#token=", frame.GetProperty("url").GetString());
        Stack.Problem(suspended, 409, "site_suspended");
    }

    [Fact]
    public async Task A_selection_is_labelled_in_the_callers_language_and_refused_when_stale_or_bad()
    {
        await using var stack = await Stack.StartAsync();
        // The release returned is the live stage release that a fresh selection must name.
        var release = await FirstVersionAsync(stack);

        // The "ru" language makes the kind words in the labels come out in Russian.
        var selection = Stack.Json(await stack.CallAsync(PluginArea.Client, PluginRouteMethod.Post, Stack.SiteRoute + "/selection",
            body: $$"""{"releaseId":"{{release}}","ids":["page.title","page.image"]}""", language: "ru"));
        // "rel-0" is not the site's current release, so the claim is stale.
        var stale = await stack.PostAsync(Stack.SiteRoute + "/selection", """{"releaseId":"rel-0","ids":["page.title"]}""");
        // An empty ids list fails the claim's shape check, which gives 400 rather than 409.
        var bad = await stack.PostAsync(Stack.SiteRoute + "/selection", $$"""{"releaseId":"{{release}}","ids":[]}""");

        // Each label is the element kind in the caller's language, a dash, and one line of the
        // element's text.
        Assert.Equal(["page.title: Текст — Welcome to my shop", "page.image: Изображение — Welcome to my shop"], selection.GetProperty("items").EnumerateArray()
            .Select(item => $"{item.GetProperty("id").GetString()}: {item.GetProperty("label").GetString()}"));
        Stack.Problem(stale, 409, "selection_stale");
        Stack.Problem(bad, 400, "selection_bad");
    }

    [Fact]
    public async Task A_chat_turn_streams_its_steps_and_card_and_keeps_the_words_and_the_answer()
    {
        await using var stack = await Stack.StartAsync();
        await stack.PayAsync(1, 10);
        await stack.CreateSiteAsync();

        // The events come back in the order the turn streamed them.
        var events = await stack.ChatAsync("Welcome to my shop");

        // A turn streams one opening delta, six tool steps, a closing delta, a status event and,
        // last, the result card.
        Assert.Equal(["delta", "step", "step", "step", "step", "step", "step", "delta", "status", "result"], events.Select(item => item.Type));
        var card = Stack.Json(events[^1].Value);
        Assert.Equal(("success", "Version 1 is ready to review"), (card.GetProperty("tone").GetString(), card.GetProperty("title").GetString()));
        // The card offers exactly two actions, publish and undo, as route templates with the
        // {serviceId} placeholder still in them.
        Assert.Equal(["/services/{serviceId}/site/publish", "/services/{serviceId}/site/undo"],
            card.GetProperty("actions").EnumerateArray().Select(action => action.GetProperty("route").GetProperty("path").GetString()));
        // After the turn the kept history holds the user's words first and then the answer, which
        // includes the card title.
        var history = Stack.Json(await stack.GetAsync(Chat));
        Assert.Equal(("user", "Welcome to my shop"), (history[0].GetProperty("role").GetString(), history[0].GetProperty("text").GetString()));
        Assert.Contains("Version 1 is ready to review", history[1].GetProperty("text").GetString());
    }

    [Fact]
    public async Task A_chat_turn_with_a_selection_changes_only_the_selected_elements()
    {
        await using var stack = await Stack.StartAsync();
        var release = await FirstVersionAsync(stack);

        // The selection names only page.title from the first version's release, so only that
        // element may change.
        var events = await stack.ChatAsync("Spring sale", selection: $$"""{"releaseId":"{{release}}","ids":["page.title"]}""");

        Assert.Equal("success", Stack.Json(events[^1].Value).GetProperty("tone").GetString());
        // FirstVersionAsync made version 1 and this turn makes version 2, whose elements are read
        // here.
        var elements = ((List<ElementView>)stack.Sites.Elements(stack.SiteId(), 2)).ToDictionary(element => element.Id, element => element.Value);
        // page.text keeps the first version's text, which shows the turn touched only the selected
        // element.
        Assert.Equal(("Spring sale", "Welcome to my shop"), (elements["page.title"], elements["page.text"]));
    }

    [Fact]
    public async Task A_chat_turn_is_refused_for_an_empty_message_no_credits_or_a_suspended_service()
    {
        await using var stack = await Stack.StartAsync();
        await stack.CreateSiteAsync();

        // A whitespace-only message is refused with a plain 400 problem and never opens a stream.
        var empty = await stack.PostAsync(Chat, """{"message":"   "}""");
        // No credits were paid in this test, so the stream holds a single message event that links
        // to the credits order page.
        var broke = Assert.Single(await stack.ChatAsync("Welcome"));
        // For the suspended service 2 the stream again holds one message, this time naming the
        // suspension.
        var suspended = Assert.Single(await stack.ChatAsync("Welcome", serviceId: 2));

        Stack.Problem(empty, 400, "chat_bad_message");
        Assert.Equal(("message", "Not enough AI credits for this request. http://portal.test/order/ai-credits"),
            (broke.Type, Stack.Json(broke.Value).GetProperty("text").GetString()));
        Assert.Contains("suspended", Stack.Json(suspended.Value).GetProperty("text").GetString());
        // Refused turns leave nothing in the kept history.
        Assert.Empty(Stack.Json(await stack.GetAsync(Chat)).EnumerateArray());
    }

    [Fact]
    public async Task A_turn_whose_stream_ended_early_runs_while_upstream_runs_and_is_settled_on_the_next_read()
    {
        // The 100 ms step delay keeps the upstream turn running after the client has stopped
        // reading.
        await using var stack = await Stack.StartAsync(stepDelayMs: 100);
        await stack.PayAsync(1, 10);
        await stack.CreateSiteAsync();

        // Disposing the enumerator after the first event ends the stream early while upstream
        // still works.
        await using (var events = (await stack.PostAsync(Chat, """{"message":"Welcome"}""")).Events!.GetAsyncEnumerator())
        {
            Assert.True(await events.MoveNextAsync());
        }

        var running = Stack.Json(await stack.GetAsync(Chat + "/status")).GetProperty("running").GetBoolean();
        // While the turn runs, the history's last entry is the waiting placeholder, not an answer.
        var waiting = Stack.Json(await stack.GetAsync(Chat));
        // Polls the status at most 100 times, 50 ms apart (about five seconds), until the turn
        // stops running.
        for (var tries = 0; tries < 100 && Stack.Json(await stack.GetAsync(Chat + "/status")).GetProperty("running").GetBoolean(); tries++)
        {
            await Task.Delay(50);
        }

        // Once settled, the history holds exactly two entries: the user's message and the real
        // answer, with the placeholder gone.
        var settled = Stack.Json(await stack.GetAsync(Chat));
        Assert.True(running);
        Assert.Equal("Still working on your last message. The answer shows here when it is ready.", waiting[waiting.GetArrayLength() - 1].GetProperty("text").GetString());
        Assert.Equal(2, settled.GetArrayLength());
        Assert.Contains("Version 1 is ready to review", settled[1].GetProperty("text").GetString());
        Assert.False(Stack.Json(await stack.GetAsync(Chat + "/status")).GetProperty("running").GetBoolean());
    }

    [Fact]
    public async Task A_reset_forgets_the_chat_and_the_next_turn_opens_a_new_conversation()
    {
        await using var stack = await Stack.StartAsync();
        await FirstVersionAsync(stack);
        // A second SiteLinks over the same store reads what the plugin saved for service 1.
        var links = new SiteLinks(stack.Panel.Store, NullLogger.Instance);
        // The first turn must have stored a conversation id.
        var first = await links.ConversationAsync(1, CancellationToken.None);

        await stack.PostAsync(Chat + "/reset");
        var cleared = Stack.Json(await stack.GetAsync(Chat));
        // The turn after the reset has to open a conversation, because the stored one was
        // forgotten.
        await stack.ChatAsync("Spring sale");

        Assert.Empty(cleared.EnumerateArray());
        Assert.NotNull(first);
        // The id stored after the reset differs from the first one, so the old conversation is not
        // reused.
        Assert.NotEqual(first, await links.ConversationAsync(1, CancellationToken.None));
    }

    [Fact]
    public void The_event_mapper_turns_each_frame_into_its_event_and_each_code_into_its_text()
    {
        // Wraps the JSON data in an SSE frame with the given event name and maps it for English.
        ChatStep Map(string name, string data) => ChatEventMapper.Map(new SseFrame(name, JsonDocument.Parse(data).RootElement), "en");
        // Joins the values of every field of the mapped event with "|", or gives null when the
        // frame yields no event.
        string? Text(ChatStep step) => step.Event is { } item ? Stack.Json(item.Value).EnumerateObject().Select(field => field.Value.ToString()).Aggregate((a, b) => a + "|" + b) : null;
        var id = Guid.NewGuid();

        Assert.Equal(id, Map("conversation.started", $$"""{"conversationId":"{{id}}"}""").ConversationId);
        // A conversationId that is not a GUID string yields no id, not a failure.
        Assert.Null(Map("conversation.started", """{"conversationId":7}""").ConversationId);
        Assert.Equal(("hi", "hi"), (Map("message.delta", """{"text":"hi"}""").Text, Text(Map("message.delta", """{"text":"hi"}"""))));
        // An unknown tool falls back to the generic working step in the running state.
        Assert.Equal("working|Working on your site…|running", Text(Map("tool.call", """{"tool":"unknown"}""")));
        Assert.Equal("reading|Read your site|done", Text(Map("tool.result", """{"tool":"read_file","ok":true}""")));
        // ok given as the string "true" is not the boolean true, so the read step counts as
        // failed.
        Assert.Equal("reading|A step did not work; the AI tries another way.|failed", Text(Map("tool.result", """{"tool":"read_file","ok":"true"}""")));
        // A result with the AI_TOOL_LOOP code tells the caller to forget the conversation.
        Assert.True(Map("tool.result", """{"code":"AI_TOOL_LOOP","ok":true}""").ForgetConversation);
        // 12.7 remaining credits are shown as 12, and the -3 below is shown as 0.
        Assert.Equal("AI credits left: 12", Text(Map("usage", """{"remainingCredits":12.7}""")));
        Assert.Equal("AI credits left: 0", Text(Map("usage", """{"remainingCredits":-3}""")));
        // A usage frame without remainingCredits produces no event at all.
        Assert.Null(Map("usage", """{"chargedCredits":1}""").Event);
        // The owner-paused error code ends the turn and carries the unpaid-renewal text as its
        // failure.
        Assert.Equal((true, "The AI is paused because the AI credits renewal is unpaid."),
            (Map("error", """{"code":"SITES_OWNER_PAUSED"}""").IsDone, Map("error", """{"code":"SITES_OWNER_PAUSED"}""").Failure));
        Assert.True(Map("done", "{}").IsDone);
        // Event names are case-sensitive: "Done" is unknown and maps to an empty step.
        Assert.Equal(new ChatStep(null, null, false, null), Map("Done", "{}"));
        // An HTTP_401 code gets the text saying the AI is temporarily unavailable.
        Assert.Equal("The AI is temporarily unavailable. We have been notified and are fixing it.", ChatEventMapper.ErrorText("HTTP_401", "en"));
        // A missing code gets the generic could-not-finish text.
        Assert.Equal("The AI could not finish this request. Please try again.", ChatEventMapper.ErrorText(null, "en"));
        // ChargedOf reads chargedCredits as a decimal, so 2.5 stays 2.5.
        Assert.Equal(2.5m, ChatEventMapper.ChargedOf(new SseFrame("usage", JsonDocument.Parse("""{"chargedCredits":2.5}""").RootElement)));
    }

    /// <summary>
    /// Only the first row is valid. The others are refused for an extra property, a repeated
    /// releaseId, a space in the release, a missing release, a repeated id, an upper-case id, a
    /// non-string id, or 21 ids.
    /// </summary>
    [Theory]
    [InlineData("""{"releaseId":"rel-1","ids":["page.title","hero.cta2"]}""", true)]
    [InlineData("""{"releaseId":"rel-1","ids":["page.title"],"more":1}""", false)]
    [InlineData("""{"releaseId":"rel-1","releaseId":"rel-2","ids":["page.title"]}""", false)]
    [InlineData("""{"releaseId":"rel 1","ids":["page.title"]}""", false)]
    [InlineData("""{"ids":["page.title"]}""", false)]
    [InlineData("""{"releaseId":"rel-1","ids":["page.title","page.title"]}""", false)]
    [InlineData("""{"releaseId":"rel-1","ids":["Page.title"]}""", false)]
    [InlineData("""{"releaseId":"rel-1","ids":[7]}""", false)]
    [InlineData("""{"releaseId":"rel-1","ids":["a","b","c","d","e","f","g","h","i","j","k","l","m","n","o","p","q","r","s","t","u"]}""", false)]
    public void A_selection_claim_holds_a_release_token_and_up_to_twenty_unique_element_ids(string json, bool valid)
    {
        Assert.Equal(valid, SelectionClaim.TryParse(JsonDocument.Parse(json).RootElement, out var claim));
        // A refused claim also leaves the out value null.
        Assert.Equal(valid, claim is not null);
    }

    [Fact]
    public async Task The_selection_resolver_checks_the_token_the_version_and_the_ids()
    {
        // The resolver reads elements through the fake, which this test switches to failing and
        // then to no preview release.
        var sites = new Elements("owner");
        var resolver = new SelectionResolver(sites, NullLogger.Instance);
        Task<SelectionResult> Resolve(string release, params string[] ids)
        {
            // Builds the claim through TryParse, so it is shaped exactly as the routes would pass
            // it.
            SelectionClaim.TryParse(JsonSerializer.SerializeToElement(new { releaseId = release, ids }), out var claim);
            return resolver.ResolveAsync(sites.Site, claim!, CancellationToken.None);
        }

        // r1 is not the site's preview release, so the claim is stale.
        Assert.Equal(SelectionCheck.Stale, (await Resolve("r1", "page.title")).Check);
        // page.text does not exist on the site, but page.title does.
        var unknown = await Resolve("r2", "page.text", "page.title");
        // An unknown id gives Unknown, with version 3 and only the ids that did resolve.
        Assert.Equal((SelectionCheck.Unknown, 3, "page.title"), (unknown.Check, unknown.Version, Assert.Single(unknown.Known).Id));
        Assert.Equal(SelectionCheck.Valid, (await Resolve("r2", "page.title")).Check);
        sites.Fail = true;
        // When listing elements throws the upstream 500, the check is Unavailable rather than a
        // failure of the test.
        Assert.Equal(SelectionCheck.Unavailable, (await Resolve("r2", "page.title")).Check);
        sites.Site = sites.Site with { LivePreviewRelease = null };
        // Fail is still set here, yet the answer is Stale, so a site with no preview release is
        // judged before any elements are listed.
        Assert.Equal(SelectionCheck.Stale, (await Resolve("r2", "page.title")).Check);
    }

    [Fact]
    public void Selected_elements_are_labelled_by_kind_and_one_line_of_their_text()
    {
        // The text carries leading spaces, a newline, a tab, a zero-width space and a trailing
        // space, all of which the label drops.
        var texts = new Dictionary<string, string> { ["en"] = "  Spring\n\tsale\u200B " };

        // A lower-case "image" kind still gets the Image word, and the text collapses to "Spring
        // sale".
        Assert.Equal("Image — Spring sale", SelectionRoutes.Item(new ElementInfo("a", "image", "/x.jpg", texts), "en").Label);
        // A Heading is labelled with the text word, here in Russian.
        Assert.Equal("Текст — Spring sale", SelectionRoutes.Item(new ElementInfo("a", "Heading", null, texts), "ru").Label);
        // With no texts, the element's value stands in for the label text.
        Assert.Equal("Text — raw value", SelectionRoutes.Item(new ElementInfo("a", "Text", "raw value", new Dictionary<string, string>()), "en").Label);
        // An image with no texts is labelled by its kind alone; its path is not shown.
        Assert.Equal("Image", SelectionRoutes.Item(new ElementInfo("a", "Image", "/x.jpg", new Dictionary<string, string>()), "en").Label);
        // A 62-character text comes back as its first 59 characters, without the space or the
        // cut-off word.
        Assert.Equal(new string('x', 59), SelectionRoutes.Label(new string('x', 59) + " yz", "-"));
        // Whitespace-only text gives the fallback passed in.
        Assert.Equal("-", SelectionRoutes.Label(" \n ", "-"));
    }

    [Fact]
    public void The_selection_prompt_cuts_long_texts_between_characters()
    {
        // The emoji is two UTF-16 units starting at index 119, so a cut at 120 units would split
        // it.
        var text = new string('x', 119) + "😀" + "tail";

        var prompt = SelectionPrompt.Compose("Make it red", 4, [new ElementInfo("page.title", "Heading", text, new Dictionary<string, string>())]);

        // The prompt keeps the 119 x's and drops the whole emoji rather than half of it.
        Assert.Contains($"\"value\":\"{new string('x', 119)}\"", prompt);
        // The customer's request always closes the prompt.
        Assert.EndsWith("The customer's request:\nMake it red", prompt);
    }

    /// <summary>
    /// Rows: no newer version than 3 gives no card. A failed version 4 gives danger and corrects
    /// the checking step. Built on r9, not the preview r2, gives warning on deploying. Built on r2
    /// gives success. A site at 5 whose newest listed version is 4 gives warning.
    /// </summary>
    [Theory]
    [InlineData(3, "Checked", "r9", null, null)]
    [InlineData(4, "Failed", null, "danger", "checking")]
    [InlineData(4, "Built", "r9", "warning", "deploying")]
    [InlineData(4, "Built", "r2", "success", null)]
    [InlineData(5, "Built", "r2", "warning", null)]
    public async Task A_turn_without_a_final_answer_is_described_from_the_newest_version(
        int lastVersion, string status, string? release, string? tone, string? step)
    {
        // The snapshot taken before the turn is what ReadAsync compares the fake's current site
        // against.
        var sites = new Elements("owner");
        var before = sites.Site;
        sites.Site = before with { LastVersionNumber = lastVersion };
        // The newest listed version comes first, which is the one the outcome is described from.
        sites.Versions = [new VersionInfo(4, "New look", status, release!, DateTimeOffset.UtcNow), new VersionInfo(3, "Old", "Built", "r1", DateTimeOffset.UtcNow)];

        // The turn charged 2 credits, which shows up in the success card's text.
        var outcome = await new TurnResults(sites, NullLogger.Instance).ReadAsync(before, "en", 2m, CancellationToken.None);

        Assert.Equal((tone, step), (outcome.Card?.Tone, outcome.CorrectedStep?.Id));
        // Only the success row checks the text: the version title, the live version 3, and the 2
        // credits charged.
        Assert.Equal(tone == "success" ? "New look Your live site still shows version 3. 2 credits charged." : outcome.Card?.Text, outcome.Card?.Text);
    }

    [Fact]
    public void Version_checks_summarise_the_report_and_name_each_failed_reason_once()
    {
        // The report holds a failed php-lint, a passed tests, a phpstan with no ok, a failed
        // unknown check and a bare number.
        var report = JsonDocument.Parse("""{"checks":[{"name":"php-lint","ok":false},{"name":"tests","ok":true},{"name":"phpstan"},{"name":"new-check","ok":false},3]}""").RootElement;
        var version = new VersionInfo(1, "m", "Failed", "r", DateTimeOffset.UtcNow, report);
        var bare = version with { CheckReport = null };

        // "1 of 4" counts the four named checks, with phpstan in the total but not passed; the
        // number is not counted.
        Assert.Equal("Checks passed: 1 of 4", VersionChecks.Summary(version, "en"));
        Assert.Null(VersionChecks.Summary(bare, "en"));
        // Both failed checks lead to the single reason key, which is listed once.
        Assert.Equal(["result.reason.code"], VersionChecks.FailedReasons(version));
        // With no report, the only reason is the "other" key.
        Assert.Equal(["result.reason.other"], VersionChecks.FailedReasons(bare));
    }

    [Fact]
    public async Task The_kept_chat_collapses_retries_keeps_forty_messages_and_answers_only_a_question()
    {
        var links = new SiteLinks(new Stubs.Panel.MemoryStore(), NullLogger.Instance);

        // An answer with no user message before it is not kept.
        Assert.False(await links.AppendAnswerAsync(1, "unasked", CancellationToken.None));
        await links.AppendChatAsync(1, ChatRoles.User, "same", CancellationToken.None);
        // The repeated user message is kept once, as a retry of the same question.
        await links.AppendChatAsync(1, ChatRoles.User, "same", CancellationToken.None);
        Assert.True(await links.AppendAnswerAsync(1, "answer", CancellationToken.None));
        // The question is already answered, so a second answer is refused.
        Assert.False(await links.AppendAnswerAsync(1, "again", CancellationToken.None));
        Assert.Equal(2, (await links.ChatAsync(1, CancellationToken.None)).Count);
        for (var message = 0; message < 45; message++)
        {
            // Adds 45 messages of over 5000 characters, which overflow both the message count and
            // the text length.
            await links.AppendChatAsync(1, message % 2 == 0 ? ChatRoles.User : ChatRoles.Assistant, $"m{message}" + new string('x', 5000), CancellationToken.None);
        }

        var chat = await links.ChatAsync(1, CancellationToken.None);
        // 2 + 45 = 47 messages, and keeping the newest 40 drops "same", "answer" and m0 to m4. So
        // m5 comes first, cut to MaxChatText.
        Assert.Equal((40, "m5", SiteLinks.MaxChatText), (chat.Count, chat[0].Text[..2], chat[0].Text.Length));
    }

    /// <summary>
    /// Both https and http links on the preview host are handed out. Another host, or user info
    /// before the host, answers 502.
    /// </summary>
    [Theory]
    [InlineData("https://preview.shop.test/#token=1", 200)]
    [InlineData("http://preview.shop.test/#token=1", 200)]
    [InlineData("https://evil.test/#token=1", 502)]
    [InlineData("https://user@preview.shop.test/#token=1", 502)]
    public async Task A_preview_link_is_handed_out_only_when_it_opens_the_preview_domain(string url, int status)
    {
        await using var stack = await Stack.StartAsync();
        var settings = PluginSettingsReader.Read(stack.Settings).Settings!;
        // The fake issues whatever URL the row gives.
        var sites = new Elements(stack.Owner) { Link = url };
        // A Ready record for service 1 lets the route context find a site.
        await new SiteLinks(stack.Panel.Store, NullLogger.Instance).SaveSiteAsync(1, new SiteRecord(Guid.NewGuid(), null, Domain.Enums.SiteState.Ready, DateTimeOffset.UtcNow), CancellationToken.None);
        // Builds the context the preview-link route would get for service 1.
        var context = (await RouteContext.ReadAsync(stack.Panel.Call(PluginArea.Client, PluginRouteMethod.Post, "/services/{serviceId}/site/preview-link",
            new Dictionary<string, string> { ["serviceId"] = "1" }), settings, NullLogger.Instance, CancellationToken.None)).Context!;
        var routes = new PreviewRoutes(sites, new SiteRoutes(settings, sites, null!, NullLogger.Instance), null, NullLogger.Instance);

        // LinkAsync's status shows whether the upstream link passed the preview-domain check.
        Assert.Equal(status, (await routes.LinkAsync(context, CancellationToken.None)).Status);
    }

    /// <summary>A site with its chat-made first version on the preview; its release.</summary>
    private static async Task<string> FirstVersionAsync(Stack stack)
    {
        // The 10 credits let the chat turn run, and that turn builds version 1.
        await stack.PayAsync(1, 10);
        await stack.CreateSiteAsync();
        await stack.ChatAsync("Welcome to my shop");
        // The live stage release is the token a selection claim has to carry.
        return ((SiteView)stack.Sites.Get(stack.SiteId())).LiveStageRelease!;
    }

    /// <summary>A Ready site record whose upstream site has no target yet.</summary>
    private static async Task SiteWithoutTargetAsync(Stack stack)
    {
        // The upstream site is created straight in the stub with no target, and the panel store
        // then records it as Ready for service 1.
        var site = (SiteView)stack.Sites.Create("bare", "Bare", stack.Owner);
        await new SiteLinks(stack.Panel.Store, NullLogger.Instance).SaveSiteAsync(1, new SiteRecord(site.Id, null, Domain.Enums.SiteState.Ready, DateTimeOffset.UtcNow), CancellationToken.None);
    }

    /// <summary>A site on preview release r2 (version 3) holding one element, page.title; its versions and preview link as set.</summary>
    private sealed class Elements(string owner) : FakeSites(owner)
    {
        /// <summary>
        /// While set, listing elements throws an upstream HTTP 500.
        /// </summary>
        public bool Fail { get; set; }

        public string Link { get; set; } = string.Empty;

        public IReadOnlyList<VersionInfo> Versions { get; set; } = [];

        /// <summary>
        /// Returns the same single element whatever site or version is asked for.
        /// </summary>
        public override Task<IReadOnlyList<ElementInfo>> ListElementsAsync(Guid siteId, int number, CancellationToken ct) =>
            Fail ? throw new UpstreamException("renrelia-sites", "HTTP_500", 500, false, null)
                : Task.FromResult<IReadOnlyList<ElementInfo>>([new ElementInfo("page.title", "Heading", "Hi", new Dictionary<string, string>())]);

        /// <summary>
        /// Returns every set version as one page, with Versions.Count as the total.
        /// </summary>
        public override Task<Page<VersionInfo>> ListVersionsAsync(Guid siteId, int pageNumber, int pageSize, CancellationToken ct) =>
            Task.FromResult(new Page<VersionInfo>(Versions, pageNumber, pageSize, Versions.Count));

        /// <summary>
        /// Each issued link expires one minute from now.
        /// </summary>
        public override Task<PreviewLinkInfo> IssuePreviewLinkAsync(Guid siteId, CancellationToken ct) =>
            Task.FromResult(new PreviewLinkInfo(Link, DateTimeOffset.UtcNow.AddMinutes(1)));
    }
}
