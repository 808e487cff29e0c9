namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints.Localization;

/// <summary>One sentence in Panel's three languages, read by the language on the call.</summary>
internal sealed record Sentence(string En, string Ru, string Hy)
{
    /// <summary>The sentence this call speaks, English where it speaks none of the three.</summary>
    public string In(string language) => language switch
    {
        "ru" => Ru,
        "hy" => Hy,
        _ => En
    };
}
