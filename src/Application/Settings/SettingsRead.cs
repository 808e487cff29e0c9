namespace Renrelia.Hostpanel.Plugins.Sites.Application.Settings;

/// <summary>
/// Outcome of reading and validating the plugin settings: either the validated <see cref="PluginSettings"/>
/// or the first missing/invalid setting, reported as a safe configuration code (never a raw value).
/// </summary>
internal sealed record SettingsRead(PluginSettings? Settings, string? InvalidField)
{
    /// <inheritdoc />
    public override string ToString() =>
        this.InvalidField is null ? "settings valid" : $"setting '{this.InvalidField}' is missing or invalid";
}
