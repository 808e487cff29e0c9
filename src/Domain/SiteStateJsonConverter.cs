    using System;
    using System.Linq;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

    namespace Renrelia.Hostpanel.Plugins.Sites.Domain
    {
        /// <summary>
        /// Reads a stored site state in both the shipped vocabulary — the enum's own names — and the
        /// vocabulary the paper format's own spec fixed first, where the site is still being assembled
        /// is `StageBound` and a live one is `Ready`. Written back as the shipped names, so a state
        /// written by an older build reads back the same.
        /// </summary>
        internal sealed class SiteStateJsonConverter : JsonConverter<SiteState>
        {
            /// <summary>
            /// The legacy number a still-being-assembled site paper carries.
            /// </summary>
            private const int LegacyCreating = 0;

            /// <summary>
            /// The legacy number its live counterpart carries.
            /// </summary>
            private const int LegacyReady = 1;

            /// <summary>
            /// The legacy name a still-being-assembled site paper carries.
            /// </summary>
            private const string LegacyStageBound = "StageBound";

            /// <summary>
            /// Reads a site state from either vocabulary.
            /// </summary>
            /// <param name="reader">The JSON reader positioned at the value.</param>
            /// <param name="typeToConvert">The type being read.</param>
            /// <param name="options">The serializer options in effect.</param>
            /// <returns>The site state the value names.</returns>
            /// <exception cref="JsonException">The value names no known state.</exception>
            public override SiteState Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
            {
                // The name the paper format's own spec fixed first for a site still being assembled
                // reads as the shipped state it stands for.
                if (reader.TokenType == JsonTokenType.String && reader.GetString() == SiteStateJsonConverter.LegacyStageBound)
                {
                    // Checked before the enum-name path, so the legacy name maps to Creating
                    // whatever members the enum defines.
                    return SiteState.Creating;
                }

                // The enum's own name, case-sensitively; a name that is nothing but letters is read,
                // anything else is refused rather than coerced.
                if (reader.TokenType == JsonTokenType.String)
                {
                    string? name = reader.GetString();
                    // The letters-only guard keeps Enum.TryParse from accepting numeric strings
                    // such as "1" or comma-joined combinations; IsDefined then refuses a parsed
                    // value that no member carries. An empty string is refused too.
                    if (name is not null && name.Length > 0 && name.All(char.IsAsciiLetter) && Enum.TryParse<SiteState>(name, ignoreCase: false, out SiteState state) && Enum.IsDefined(state))
                    {
                        return state;
                    }
                }

                // The number the paper format's own spec fixed first, where the site is still being
                // assembled is 0 and a live one is 1.
                if (reader.TokenType == JsonTokenType.Number && reader.TryGetInt32(out int value))
                {
                    // Numbers map through the legacy table, not the enum's underlying values: 0
                    // reads as Creating and 1 as Ready. A fraction or a value beyond Int32 fails
                    // TryGetInt32 and ends at the final throw.
                    return value switch
                    {
                        SiteStateJsonConverter.LegacyCreating => SiteState.Creating,
                        SiteStateJsonConverter.LegacyReady => SiteState.Ready,
                        _ => throw new JsonException($"Stored site state {value} is not known."),
                    };
                }

                // Booleans, objects and unreadable strings end here, so a bad stored state fails
                // the read instead of defaulting.
                throw new JsonException("Stored site state does not read.");
            }

            /// <summary>
            /// Writes a site state as the enum's own name.
            /// </summary>
            /// <param name="writer">The JSON writer.</param>
            /// <param name="value">The state to write.</param>
            /// <param name="options">The serializer options in effect.</param>
            public override void Write(Utf8JsonWriter writer, SiteState value, JsonSerializerOptions options)
            {
                // Legacy forms are never written back: a state read from 0 or "StageBound" is
                // saved as the name of Creating.
                writer.WriteStringValue(value.ToString());
            }
        }
    }
