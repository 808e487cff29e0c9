/*
 * Tests SitesApi against an HttpMessageHandler that each test builds from a delegate and hands
 * over through a minimal IHttpClientFactory, so every test chooses the response, or the exception,
 * for each request. The tests check how statuses, bodies, timeouts and connection errors map to
 * UpstreamException codes. They also feed SseReader in-memory streams and an idle pipe, run
 * PluginSettingsReader over configuration built by Stack.Configuration, and check that SitesPlugin
 * reports itself unconfigured when configuration is empty.
 */
using System.IO.Pipelines;
using System.Net;
using System.Text;
using Hostpanel.Sdk.Plugins.Enums;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging.Abstractions;
using Renrelia.Hostpanel.Plugins.Sites.Application;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Configuration;
using Renrelia.Hostpanel.Plugins.Sites.Infrastructure.Upstream;

namespace Renrelia.Hostpanel.Plugins.Sites.Tests;

/// <summary>The upstream client's failure codes, the event-stream reader and the settings reader.</summary>
public sealed class UpstreamTests
{
    /// <summary>
    /// A fixed id, so the expected request URI and the canned body can both be formatted from it.
    /// </summary>
    private static readonly Guid SiteId = Guid.Parse("5d1c8f5e-7d52-4d4c-9d51-0f3c2f4b9a10");

    [Fact]
    public async Task A_site_is_read_with_the_key_header_from_the_resolved_path()
    {
        var api = Api(request =>
        {
            // The base URI in Api ends in "/api/", and the expected URI keeps that segment ahead
            // of v1.
            Assert.Equal($"http://sites.test/api/v1/sites/{SiteId}", request.RequestUri!.ToString());
            Assert.Equal("key-1", request.Headers.GetValues("X-Api-Key").Single());
            return Answer(HttpStatusCode.OK, $$"""{"id":"{{SiteId}}","slug":"shop","displayName":"Shop","ownerRef":"p:1","status":"Active","lastVersionNumber":3,"liveStageRelease":"r3","liveProdRelease":"r2"}""");
        });

        var site = await api.GetSiteAsync(SiteId, CancellationToken.None);

        // The body's liveStageRelease field is expected to surface as LivePreviewRelease.
        Assert.Equal((3, "r3", "r2"), (site.LastVersionNumber, site.LivePreviewRelease, site.LiveProdRelease));
    }

    /// <summary>
    /// A JSON body naming a code gives that code; an HTML or empty body falls back to "HTTP_" plus
    /// the status, for example HTTP_502. In every case the origin stays "renrelia-sites" and
    /// IsTimeout stays false.
    /// </summary>
    [Theory]
    [InlineData(409, """{"code":"SITE_SLUG_EXISTS","message":"taken"}""", "SITE_SLUG_EXISTS")]
    [InlineData(502, "<html>bad gateway</html>", "HTTP_502")]
    [InlineData(404, "", "HTTP_404")]
    public async Task A_refusal_carries_the_code_its_body_names_else_its_status(int status, string body, string code)
    {
        var api = Api(_ => Answer((HttpStatusCode)status, body));

        var failure = await Assert.ThrowsAsync<UpstreamException>(() => api.GetSiteAsync(SiteId, CancellationToken.None));

        Assert.Equal((code, status, "renrelia-sites", false), (failure.Code, failure.Status, failure.Origin, failure.IsTimeout));
    }

    [Fact]
    public async Task A_missing_version_reads_as_none_while_a_missing_site_fails()
    {
        // The lambda captures code, so reassigning it changes the body of the next answer from the
        // same api instance.
        var code = "VERSION_NOT_FOUND";
        var api = Api(_ => Answer(HttpStatusCode.NotFound, $$"""{"code":"{{code}}"}"""));

        // A 404 naming VERSION_NOT_FOUND reads as no version (null), while a 404 naming
        // SITE_NOT_FOUND throws.
        Assert.Null(await api.FindVersionByReleaseAsync(SiteId, "r9", CancellationToken.None));
        code = "SITE_NOT_FOUND";
        await Assert.ThrowsAsync<UpstreamException>(() => api.FindVersionByReleaseAsync(SiteId, "r9", CancellationToken.None));
    }

    [Fact]
    public async Task A_call_past_the_endpoint_timeout_fails_as_a_timeout()
    {
        // The handler waits until its token is cancelled. The caller passes
        // CancellationToken.None, so only the endpoint's 100 ms timeout can end the call, and it
        // fails with status 0 and IsTimeout true.
        var api = new SitesApi(new Clients(new Handler(async (_, ct) =>
        {
            await Task.Delay(Timeout.Infinite, ct);
            return new HttpResponseMessage();
        })), new UpstreamEndpoint(new Uri("http://sites.test/"), "key-1", TimeSpan.FromMilliseconds(100)));

        var failure = await Assert.ThrowsAsync<UpstreamException>(() => api.WhoAmIAsync(CancellationToken.None));

        Assert.Equal((UpstreamErrorCodes.Timeout, 0, true), (failure.Code, failure.Status, failure.IsTimeout));
    }

    [Fact]
    public async Task A_service_that_cannot_be_reached_fails_as_unreachable()
    {
        // A connection-level HttpRequestException maps to Unreachable with status 0, and is not
        // treated as a timeout.
        var api = Api(_ => throw new HttpRequestException("refused"));

        var failure = await Assert.ThrowsAsync<UpstreamException>(() => api.WhoAmIAsync(CancellationToken.None));

        Assert.Equal((UpstreamErrorCodes.Unreachable, 0, false), (failure.Code, failure.Status, failure.IsTimeout));
    }

    [Fact]
    public async Task An_answer_past_the_bound_or_not_json_fails_as_such()
    {
        // A successful status with a body one byte over MaxResponseBytes.
        var large = Api(_ => new HttpResponseMessage(HttpStatusCode.OK)
        {
            Content = new StreamContent(new MemoryStream(new byte[UpstreamLimits.MaxResponseBytes + 1])),
        });
        // A successful status whose body does not parse as JSON.
        var garbled = Api(_ => Answer(HttpStatusCode.OK, "{not json"));

        Assert.Equal(UpstreamErrorCodes.ResponseTooLarge,
            (await Assert.ThrowsAsync<UpstreamException>(() => large.GetSiteAsync(SiteId, CancellationToken.None))).Code);
        Assert.Equal(UpstreamErrorCodes.MalformedResponse,
            (await Assert.ThrowsAsync<UpstreamException>(() => garbled.GetSiteAsync(SiteId, CancellationToken.None))).Code);
    }

    [Fact]
    public async Task The_event_stream_is_framed_by_event_data_and_blank_lines()
    {
        // Expected parse: the ":" comment line is skipped, and CRLF and LF both end lines. The two
        // data lines of the first frame join with a newline into valid JSON. A frame with no event
        // line is named "message". The final "done" frame never gets its blank line, so only two
        // frames are emitted.
        var text = ": keep-alive\r\nevent: message.delta\r\ndata: {\"text\":\r\ndata: \"hi\"}\r\n\r\ndata: {\"n\":1}\n\nevent: done\ndata: {}\n";

        var frames = await ReadAllAsync(new MemoryStream(Encoding.UTF8.GetBytes(text)), TimeSpan.FromSeconds(5));

        Assert.Equal(("message.delta", "hi"), (frames[0].Event, frames[0].Data.GetProperty("text").GetString()));
        Assert.Equal(("message", 1), (frames[1].Event, frames[1].Data.GetProperty("n").GetInt32()));
        Assert.Equal(2, frames.Count);
    }

    [Fact]
    public async Task A_quiet_stream_fails_after_the_idle_time()
    {
        // A Pipe that is never written to or completed yields neither data nor end of stream, so
        // only the idle timer can end the read.
        var quiet = new Pipe();

        var failure = await Assert.ThrowsAsync<UpstreamException>(() => ReadAllAsync(quiet.Reader.AsStream(), TimeSpan.FromMilliseconds(50)));

        Assert.Equal((UpstreamErrorCodes.StreamIdle, true), (failure.Code, failure.IsTimeout));
    }

    /// <summary>
    /// Cases: one line a byte over MaxStreamLineBytes; five 60,000-character lines, about 300,030
    /// bytes in a single frame, which fail as frame too large; and a short "xxx" payload that is
    /// not JSON and fails as malformed.
    /// </summary>
    [Theory]
    [InlineData(UpstreamLimits.MaxStreamLineBytes + 1, 1, UpstreamErrorCodes.StreamFrameTooLarge)]
    [InlineData(60_000, 5, UpstreamErrorCodes.StreamFrameTooLarge)]
    [InlineData(3, 1, UpstreamErrorCodes.MalformedResponse)]
    public async Task A_long_line_a_large_frame_or_bad_data_fails_the_stream(int lineLength, int lines, string code)
    {
        // Each line is "data: " plus the filler and a newline, and the trailing newline adds the
        // blank line that ends the frame.
        var data = string.Concat(Enumerable.Repeat("data: " + new string('x', lineLength) + "\n", lines)) + "\n";

        var failure = await Assert.ThrowsAsync<UpstreamException>(() =>
            ReadAllAsync(new MemoryStream(Encoding.UTF8.GetBytes(data)), TimeSpan.FromSeconds(5)));

        Assert.Equal(code, failure.Code);
    }

    /// <summary>
    /// Each case sets one field to a value expected to be rejected: a URL on another host, a blank
    /// key, text that is not a URL, a key with a space, a capitalised prefix, a negative product
    /// id, a repeated product in startCredits, an ftp scheme, a signed number, or a port over
    /// 65535. The last case expects a capitalised sku to be accepted, which is why its expected
    /// field is null.
    /// </summary>
    [Theory]
    [InlineData("sitesApiBaseUrl", "http://sites.example.com", "sitesApiBaseUrl")]
    [InlineData("sitesApiKey", "  ", "sitesApiKey")]
    [InlineData("aiApiBaseUrl", "not a url", "aiApiBaseUrl")]
    [InlineData("creditsAiKey", "has space", "creditsAiKey")]
    [InlineData("ownerPrefix", "Panel", "ownerPrefix")]
    [InlineData("creditsProductIds", "12,-3", "creditsProductIds")]
    [InlineData("startCredits", "12:500,12:600", "startCredits")]
    [InlineData("orderUrl", "ftp://portal.test/order", "orderUrl")]
    [InlineData("upstreamTimeoutSeconds", "+30", "upstreamTimeoutSeconds")]
    [InlineData("previewPort", "70000", "previewPort")]
    [InlineData("creditsSku", "ISites.Credits", null)]
    public void The_settings_reader_names_the_bad_field(string field, string value, string? invalid)
    {
        // Port 5080 is only used to fill in the two base URLs.
        var read = PluginSettingsReader.Read(Stack.Configuration(5080, new Dictionary<string, string?> { [field] = value }));

        Assert.Equal(invalid, read.InvalidField);
    }

    [Fact]
    public void The_settings_reader_names_the_first_bad_field_and_reads_the_rest()
    {
        // Both fields are empty, yet sitesApiKey is the one reported, so sitesApiKey is checked
        // before ownerPrefix.
        var bad = PluginSettingsReader.Read(Stack.Configuration(5080, new Dictionary<string, string?> { ["ownerPrefix"] = "", ["sitesApiKey"] = "" }));
        // Expected values from panel.settings.json: 100 start credits for product 50, sku
        // "isites.credits", two nameservers, and a 20-second sites timeout.
        var good = PluginSettingsReader.Read(Stack.Configuration(5080)).Settings!;

        Assert.Equal("sitesApiKey", bad.InvalidField);
        Assert.Equal((100L, "isites.credits", 2, TimeSpan.FromSeconds(20)),
            (good.StartCredits[50], good.CreditsSku, good.Nameservers.Count, good.SitesApi.Timeout));
    }

    [Fact]
    public async Task An_empty_configuration_reports_unconfigured_naming_the_sites_url()
    {
        // Any request made through this handler throws, so the status report has to come from the
        // settings alone.
        var plugin = new SitesPlugin(new ConfigurationBuilder().Build(), new Clients(new Handler((_, _) => throw new InvalidOperationException())),
            NullLogger<SitesPlugin>.Instance, TimeProvider.System);

        var report = await plugin.GetStatusAsync(CancellationToken.None);

        Assert.Equal(PluginHealth.Unconfigured, report.Health);
        // The detail names the field that failed, here the missing sites URL.
        Assert.Contains("sitesApiBaseUrl", report.Detail);
    }

    private static async Task<List<Application.Upstream.SseFrame>> ReadAllAsync(Stream body, TimeSpan idle)
    {
        var frames = new List<Application.Upstream.SseFrame>();
        // The system clock is used, so the idle timeouts in these tests run in real time.
        await foreach (var frame in SseReader.ReadAsync(body, idle, TimeProvider.System, CancellationToken.None))
        {
            frames.Add(frame);
        }

        return frames;
    }

    private static SitesApi Api(Func<HttpRequestMessage, HttpResponseMessage> answer) =>
        new(new Clients(new Handler((request, _) => Task.FromResult(answer(request)))),
            new UpstreamEndpoint(new Uri("http://sites.test/api/"), "key-1", TimeSpan.FromSeconds(5)));

    private static HttpResponseMessage Answer(HttpStatusCode status, string body) =>
        new(status) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

    internal sealed class Clients(HttpMessageHandler handler) : IHttpClientFactory
    {
        /// <summary>
        /// Passing false for disposeHandler keeps the shared handler usable after each HttpClient
        /// is disposed.
        /// </summary>
        public HttpClient CreateClient(string name) => new(handler, false);
    }

    internal sealed class Handler(Func<HttpRequestMessage, CancellationToken, Task<HttpResponseMessage>> answer) : HttpMessageHandler
    {
        /// <summary>
        /// The cancellation token is passed through, which lets the timeout test observe the
        /// endpoint cancelling the request.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            answer(request, cancellationToken);
    }
}
