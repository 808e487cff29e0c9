namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>One sentence the plugin writes itself, in every language it speaks.</summary>
/// <param name="En">The sentence in English.</param>
/// <param name="Ru">The sentence in Russian.</param>
/// <param name="Hy">The sentence in Armenian.</param>
internal sealed record Sentence(string En, string Ru, string Hy)
{
    /// <summary>The sentence for a language.</summary>
    /// <param name="language">The language's BCP 47 tag.</param>
    /// <returns>That language's sentence; English for a language the plugin does not speak.</returns>
    public string In(string language) => language switch
    {
        "ru" => this.Ru,
        "hy" => this.Hy,
        _ => this.En,
    };
}
