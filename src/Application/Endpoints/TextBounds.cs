using System.Globalization;
using System.Text;

namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>
/// Cuts text at grapheme boundaries, never mid-character: cut bytes would
/// re-encode as U+FFFD and a cut surrogate makes the whole JSON body unparseable.
/// </summary>
internal static class TextBounds
{
    public static string Cut(string value, int max)
    {
        // Length counts UTF-16 code units, not graphemes.
        if (value.Length <= max)
        {
            return value;
        }

        var kept = new StringBuilder();
        var elements = StringInfo.GetTextElementEnumerator(value);
        while (elements.MoveNext())
        {
            var element = (string)elements.Current;
            // Stops at the first grapheme that would overflow, so the result may be shorter than
            // max. A first grapheme longer than max yields an empty string.
            if (kept.Length + element.Length > max)
            {
                break;
            }

            kept.Append(element);
        }

        return kept.ToString();
    }
}
