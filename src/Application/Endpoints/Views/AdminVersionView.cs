/*
 * Immutable record of a version's number and status, plus its creation time with offset.
 */
using System;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record AdminVersionView(
    int Number,
    string Status,
    DateTimeOffset CreatedAt
);
