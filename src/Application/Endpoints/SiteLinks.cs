using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Chat;
using Renrelia.Hostpanel.Plugins.Sites.Domain;
using Hostpanel.Sdk.Plugins.Endpoints;
using Hostpanel.Sdk.Plugins.Host;
using Hostpanel.Sdk.Plugins.Store;
using Microsoft.Extensions.Logging;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>What a scoped endpoint reads for its service's site: the site, or the reply refusing a miss.
/// `Refused` carries the reply the route has to hand back as-is, and `Found` the site the route is served over.</summary>
/// <param name="Site">The service's site; null when `Problem` carries the reply instead.</param>
/// <param name="Problem">The reply to hand back, null when `Site` carries a site.</param>
internal sealed record SiteLookup(SiteInfo? Site, PluginReply? Problem)
{
    /// <summary>No site and no reply.</summary>
    public static SiteLookup None { get; } = new(null, null);

    /// <summary>The service's stored site — the route runs against it.</summary>
    public static SiteLookup Found(SiteInfo site) => new(site, null);

    /// <summary>The reply for a miss — the route hands it back as-is.</summary>
    public static SiteLookup Refused(PluginReply problem) => new(null, problem);
}

/// <summary>The service-to-site and service-to-conversation links this plugin keeps in its store.</summary>
internal sealed class SiteLinks(IPluginStore store, ILogger logger)
{
    /// <summary>Most messages a conversation keeps.</summary>
    public const int MaxChatMessages = 40;

    /// <summary>Most characters one message keeps.</summary>
    public const int MaxChatText = 4000;

    /// <summary>The site record a service is saved over, null when it names no site.</summary>
    /// <param name="serviceId">The service id whose site carries the record.</param>
    /// <param name="ct">Cancels the read.</param>
    public Task<SiteRecord?> SiteAsync(int serviceId, CancellationToken ct) => ReadAsync<SiteRecord>(Key("site", serviceId), ct);

    /// <summary>Saves the site record a service is served over.</summary>
    /// <param name="serviceId">The service id the site belongs to.</param>
    /// <param name="record">The site record to store.</param>
    /// <param name="ct">Cancels the write.</param>
    public Task SaveSiteAsync(int serviceId, SiteRecord record, CancellationToken ct) => WriteAsync(Key("site", serviceId), record, ct);

    /// <summary>The conversation a service is chatting through, null while none is saved. A stored
    /// record that doesn't read is the same absent value, and the next ask opens a fresh conversation over it.</summary>
    /// <param name="serviceId">The service id whose conversation to read.</param>
    /// <param name="ct">Cancels the read.</param>
    public async Task<Guid?> ConversationAsync(int serviceId, CancellationToken ct) =>
        (await ReadAsync<ConversationRecord>(Key("conv", serviceId), ct))?.ConversationId;

    /// <summary>Remembers the conversation a service is chatting through.</summary>
    /// <param name="serviceId">The service id whose conversation to save.</param>
    /// <param name="conversationId">The conversation to remember.</param>
    /// <param name="ct">Cancels the write.</param>
    public Task SaveConversationAsync(int serviceId, Guid conversationId, CancellationToken ct) =>
        WriteAsync(Key("conv", serviceId), new ConversationRecord(conversationId), ct);

    /// <summary>Forgets a service's conversation, so its next turn opens a fresh one.</summary>
    /// <param name="serviceId">The service id whose conversation to forget.</param>
    /// <param name="ct">Cancels the removal.</param>
    public Task ForgetConversationAsync(int serviceId, CancellationToken ct) => store.RemoveAsync(Key("conv", serviceId), ct);

    /// <summary>The send a service is waiting on an answer for — null while none is waiting, and null when
    /// the stored record doesn't read.</summary>
    /// <param name="serviceId">The service id whose waiting send to read.</param>
    /// <param name="ct">Cancels the read.</param>
    public Task<PendingTurn?> PendingTurnAsync(int serviceId, CancellationToken ct) => ReadAsync<PendingTurn>(Key("turn", serviceId), ct);

    /// <summary>Saves the send a service is waiting on an answer for.</summary>
    /// <param name="serviceId">The service id waiting on the answer.</param>
    /// <param name="turn">The send to save.</param>
    /// <param name="ct">Cancels the write.</param>
    public Task SavePendingTurnAsync(int serviceId, PendingTurn turn, CancellationToken ct) =>
        WriteAsync(Key("turn", serviceId), turn, ct);

    /// <summary>Forgets the send a service was waiting on, so the conversation takes the next ask.</summary>
    /// <param name="serviceId">The service id whose waiting send to forget.</param>
    /// <param name="ct">Cancels the removal.</param>
    public Task ForgetPendingTurnAsync(int serviceId, CancellationToken ct) => store.RemoveAsync(Key("turn", serviceId), ct);

    /// <summary>The messages kept for a service, oldest first. A stored user message repeating the one
    /// right before it is read once.</summary>
    /// <param name="serviceId">The service id whose conversation to read.</param>
    /// <param name="ct">Cancels the read.</param>
    public async Task<IReadOnlyList<ChatEntry>> ChatAsync(int serviceId, CancellationToken ct)
    {
        // A missing or unreadable chat record reads as an empty conversation.
        var stored = await ReadAsync<List<ChatEntry>>(Key("chat", serviceId), ct) ?? [];
        var chat = new List<ChatEntry>(stored.Count);
        foreach (var entry in stored)
        {
            // Each entry is compared with the last one kept, so a run of identical user messages
            // collapses to the first.
            if (!IsRetry(chat, entry))
            {
                chat.Add(entry);
            }
        }

        return chat;
    }

    /// <summary>Appends one message to a service's conversation, keeping the most recent `MaxChatMessages`.
    /// A user message whose words the conversation already closes on is kept once, as a retried send.</summary>
    /// <param name="serviceId">The service id whose conversation to add to.</param>
    /// <param name="role">Whose words these are — "user" or "assistant".</param>
    /// <param name="text">The message text; cut to `MaxChatText` rather than refused.</param>
    /// <param name="ct">Cancels the read-modify-write.</param>
    public async Task AppendChatAsync(int serviceId, string role, string text, CancellationToken ct)
    {
        // Reads through ChatAsync, so repeats already stored are collapsed before the list is
        // written back.
        var chat = (await ChatAsync(serviceId, ct)).ToList();
        // The text is cut before the retry check, so a resent 5000-character message matches its
        // stored 4000-character copy.
        var entry = new ChatEntry(role, text.Length > MaxChatText ? text[..MaxChatText] : text);
        // A retried send returns without writing, leaving the stored chat unchanged.
        if (IsRetry(chat, entry))
        {
            return;
        }

        chat.Add(entry);
        // The whole list is rewritten. With 40 kept and one added, the oldest message is dropped,
        // leaving 40.
        await WriteAsync(Key("chat", serviceId), chat.TakeLast(MaxChatMessages).ToList(), ct);
    }

    /// <summary>Records an answer on a service's conversation — but only over a question it answers.</summary>
    /// <param name="serviceId">The service id whose conversation to answer.</param>
    /// <param name="text">The answer text.</param>
    /// <param name="ct">Cancels the read and the write.</param>
    /// <returns>True when the conversation stood open to answer.</returns>
    public async Task<bool> AppendAnswerAsync(int serviceId, string text, CancellationToken ct)
    {
        var chat = await ChatAsync(serviceId, ct);
        // An empty chat or one closing on an assistant message refuses, so a second answer to the
        // same question is never recorded.
        if (chat.Count == 0 || chat[^1].Role != ChatRoles.User)
        {
            return false;
        }

        // Goes through AppendChatAsync, which reads the chat again. An assistant entry never
        // counts as a retry, so it is always added.
        await AppendChatAsync(serviceId, ChatRoles.Assistant, text, ct);
        return true;
    }

    /// <summary>Whether a send is the same one over again — the user's words still closing the conversation.</summary>
    /// <param name="chat">The conversation to look at.</param>
    /// <param name="entry">The send to compare with the conversation's last words; only user messages repeat this way.</param>
    private static bool IsRetry(List<ChatEntry> chat, ChatEntry entry) =>
        entry.Role == ChatRoles.User && chat is [.., var last] && last == entry;

    /// <summary>Forgets a service's conversation, chat record and waiting send, so its next ask opens a fresh conversation.</summary>
    /// <param name="serviceId">The service id to reset.</param>
    /// <param name="ct">Cancels the removals.</param>
    public async Task ResetChatAsync(int serviceId, CancellationToken ct)
    {
        // Each key is removed on its own. If one removal throws, the keys after it stay in place.
        await store.RemoveAsync(Key("conv", serviceId), ct);
        await store.RemoveAsync(Key("chat", serviceId), ct);
        await store.RemoveAsync(Key("turn", serviceId), ct);
    }

    /// <summary>One store key per link, tagged so the kinds can never collide.</summary>
    /// <param name="kind">The link's kind tag.</param>
    /// <param name="id">The service id the key is for.</param>
    private static string Key(string kind, int id) => string.Create(CultureInfo.InvariantCulture, $"{kind}:{id}");

    /// <summary>Reads one stored record, null when the key names no record. A record that doesn't read
    /// is logged and read as absent.</summary>
    /// <typeparam name="T">The record type the value should be.</typeparam>
    /// <param name="key">The store key to read.</param>
    /// <param name="ct">Cancels the read.</param>
    private async Task<T?> ReadAsync<T>(string key, CancellationToken ct) where T : class
    {
        var json = await store.GetAsync(key, ct);
        // The store returns null when the key holds no record.
        if (json is null)
        {
            return null;
        }

        try
        {
            // A stored JSON null literal also comes back as null here, the same as a missing key.
            return JsonSerializer.Deserialize<T>(json, Json);
        }
        catch (JsonException)
        {
            // The log names only the key, never the stored text.
            logger.LogWarning("Stored record {Key} does not read; it is treated as missing.", key);
            return null;
        }
    }

    /// <summary>Stores a record under a full key.</summary>
    /// <param name="key">The full store key to write, already through `Key`.</param>
    /// <param name="value">The record to store, serialized at its own runtime type.</param>
    /// <param name="ct">Cancels the write.</param>
    private Task WriteAsync(string key, object value, CancellationToken ct) => store.SetAsync(key, JsonSerializer.Serialize(value, value.GetType(), Json), ct);

    /// <summary>
    /// Web defaults, with the site state converter.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web)
    {
        Converters = { new SiteStateJsonConverter() },
    };

    /// <summary>The record a service's link to a conversation is saved as.</summary>
    /// <param name="ConversationId">The conversation the service is chatting through.</param>
    private sealed record ConversationRecord(Guid ConversationId);
}
