// Stands in for the AI service: credits per owner, grants keyed by external ref, pausing, and the
// conversations of chat turns, held in memory for the life of the process. It does no language work.
namespace Stubs.Services;

public sealed record CreditsView(decimal Balance, decimal Held, decimal Available, bool Paused);

public sealed record GrantView(string ExternalRef, decimal Granted, decimal Spent, decimal Unspent, decimal Refunded, bool IsRefunded);

public sealed record MessageView(Guid Id, string Role, string Content, bool Partial, DateTimeOffset CreatedAt);

public sealed record ConversationView(Guid Id, bool Running, DateTimeOffset? TurnStartedAt, IReadOnlyList<MessageView> Messages);

/// <summary>A turn under way: its conversation, its owner and the credits it holds.</summary>
public sealed record Turn(Guid ConversationId, string Owner, decimal Charge);

public sealed class AiState(TimeProvider time)
{
    /// <summary>Characters of a request one credit pays for, past the first credit a turn costs.</summary>
    private const int CharactersPerCredit = 200;

    private readonly object _gate = new();
    private readonly Dictionary<string, Owner> _owners = [];
    private readonly Dictionary<string, Grant> _grants = [];
    private readonly Dictionary<Guid, Chat> _conversations = [];

    public object Credits(string owner) => Locked(() =>
    {
        var account = Account(owner);
        var balance = account.Grants.Sum(grant => grant.Unspent);
        return new CreditsView(balance, account.Held, balance - account.Held, account.Paused);
    });

    public object GetGrant(string owner, string externalRef) => Locked(() =>
        View(Account(owner).Grants.FirstOrDefault(grant => grant.ExternalRef == externalRef)
             ?? throw new Refusal(404, "GRANT_NOT_FOUND")));

    /// <summary>Grants credits once per external ref: the same ref again changes nothing.</summary>
    public object Give(string owner, decimal credits, string externalRef, string packageCode) => Locked(() =>
    {
        if (_grants.TryGetValue(externalRef, out var known))
        {
            return View(known);
        }

        if (credits <= 0)
        {
            throw new Refusal(422, "GRANT_VALIDATION_FAILED");
        }

        var grant = new Grant(externalRef, packageCode, credits);
        _grants[externalRef] = grant;
        Account(owner).Grants.Add(grant);
        return View(grant);
    });

    /// <summary>Takes a grant back to the refunded amount asked, out of what is not spent; never gives back.</summary>
    public object Revoke(string owner, string externalRef, decimal refunded) => Locked(() =>
    {
        var grant = Account(owner).Grants.FirstOrDefault(grant => grant.ExternalRef == externalRef)
                    ?? throw new Refusal(404, "GRANT_NOT_FOUND");
        grant.Refunded = Math.Max(grant.Refunded, Math.Min(refunded, grant.Granted - grant.Spent));
        return View(grant);
    });

    public object? Pause(string owner, bool paused) => Locked<object?>(() =>
    {
        Account(owner).Paused = paused;
        return null;
    });

    /// <summary>Opens a turn: refused for an unknown conversation, a paused owner, a turn already running, or too few credits.</summary>
    public Turn Start(string owner, Guid siteId, Guid? conversationId, string message) => Locked(() =>
    {
        var conversation = conversationId is { } id
            ? _conversations.GetValueOrDefault(id) is { } found && found.Owner == owner && found.SiteId == siteId
                ? found
                : throw new Refusal(404, "CONVERSATION_NOT_FOUND")
            : new Chat(Guid.NewGuid(), owner, siteId);
        var account = Account(owner);
        if (account.Paused)
        {
            throw new Refusal(409, "SITES_OWNER_PAUSED");
        }

        if (conversation.Running)
        {
            throw new Refusal(409, "CONCURRENCY_LIMITED");
        }

        var charge = 1 + message.Length / CharactersPerCredit;
        if (account.Grants.Sum(grant => grant.Unspent) - account.Held < charge)
        {
            throw new Refusal(422, "BUDGET_EXCEEDED");
        }

        _conversations[conversation.Id] = conversation;
        account.Held += charge;
        conversation.Running = true;
        conversation.StartedAt = time.GetUtcNow();
        conversation.Messages.Add(new MessageView(Guid.NewGuid(), "user", message, false, time.GetUtcNow()));
        return new Turn(conversation.Id, owner, charge);
    });

    /// <summary>Ends a turn: its charge is spent from the owner's grants, oldest first, and its answer kept.</summary>
    /// <returns>The credits the owner has left.</returns>
    public decimal Finish(Turn turn, string answer, bool partial) => Locked(() =>
    {
        var account = Account(turn.Owner);
        account.Held -= turn.Charge;
        var due = turn.Charge;
        foreach (var grant in account.Grants)
        {
            var taken = Math.Min(due, grant.Unspent);
            grant.Spent += taken;
            due -= taken;
        }

        var conversation = _conversations[turn.ConversationId];
        conversation.Running = false;
        conversation.Messages.Add(new MessageView(Guid.NewGuid(), "assistant", answer, partial, time.GetUtcNow()));
        return account.Grants.Sum(grant => grant.Unspent) - account.Held;
    });

    public object Conversation(string owner, Guid siteId, Guid id) => Locked(() =>
        _conversations.GetValueOrDefault(id) is { } conversation && conversation.Owner == owner && conversation.SiteId == siteId
            ? new ConversationView(conversation.Id, conversation.Running, conversation.StartedAt, [.. conversation.Messages])
            : throw new Refusal(404, "CONVERSATION_NOT_FOUND"));

    private T Locked<T>(Func<T> action)
    {
        lock (_gate)
        {
            return action();
        }
    }

    private Owner Account(string owner) =>
        _owners.TryGetValue(owner, out var account) ? account : _owners[owner] = new Owner();

    private static GrantView View(Grant grant) => new(
        grant.ExternalRef, grant.Granted, grant.Spent, grant.Unspent, grant.Refunded,
        grant.Refunded > 0 && grant.Unspent == 0);

    private sealed class Owner
    {
        public List<Grant> Grants { get; } = [];
        public bool Paused { get; set; }
        public decimal Held { get; set; }
    }

    private sealed class Grant(string externalRef, string packageCode, decimal granted)
    {
        public string ExternalRef { get; } = externalRef;
        public string PackageCode { get; } = packageCode;
        public decimal Granted { get; } = granted;
        public decimal Spent { get; set; }
        public decimal Refunded { get; set; }
        public decimal Unspent => Granted - Spent - Refunded;
    }

    private sealed class Chat(Guid id, string owner, Guid siteId)
    {
        public Guid Id { get; } = id;
        public string Owner { get; } = owner;
        public Guid SiteId { get; } = siteId;
        public bool Running { get; set; }
        public DateTimeOffset? StartedAt { get; set; }
        public List<MessageView> Messages { get; } = [];
    }
}
