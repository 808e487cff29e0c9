/*
 * Immutable status record; Domain and Versions are nullable and, when null, System.Text.Json
 * leaves them out of the written JSON.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

internal sealed record AdminServiceView(
    string Status,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? Domain,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] IReadOnlyList<AdminVersionView>? Versions
);
