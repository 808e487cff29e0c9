/*
 * Record describing one labelled action on a chat result, where Route, Confirm, Resend, Until,
 * Body and VisibleWhen are all optional. Each of these optional members carries JsonIgnore with
 * WhenWritingNull, so System.Text.Json leaves a null member out of the written JSON instead of
 * writing null.
 */
using System.Text.Json.Serialization;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Views;

/// <summary>
/// Until, Body and VisibleWhen default to null, so positional callers can stop after Resend.
/// </summary>
internal sealed record ChatResultActionView(
    string Label,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    ChatRouteView? Route,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    string? Confirm,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    bool? Resend,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    ChatConditionView<string>? Until = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    ChatActionBodyView? Body = null,
    [property: JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    ChatConditionView<int>? VisibleWhen = null);
