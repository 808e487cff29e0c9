namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

using System;

/// <summary>
/// A version as its entry in the history lists it: the number, the note, the result and
/// the checks.
/// </summary>
internal sealed record VersionView(int Number, string Message, string Status, DateTimeOffset CreatedAt, string? Checks);
