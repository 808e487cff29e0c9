using System.Globalization;

namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// The deployment credential body injected into the application's <c>prepare</c> call.
/// Short-lived - one prepare call - never persisted and never exposed
/// beyond that call.
/// <para>
/// <see cref="ToString"/> is the redaction boundary for this type: it prints only the user,
/// host, port and database name, never <c>DatabasePassword</c> or <c>PhpCliPath</c>.
/// </para>
/// </summary>
internal sealed record PrepareBody(
    string DatabaseHost,
    int DatabasePort,
    string DatabaseName,
    string DatabaseUser,
    string DatabasePassword,
    string PhpCliPath)
{
    /// <inheritdoc />
    public override string ToString() =>
        string.Create(
            CultureInfo.InvariantCulture,
            $"{DatabaseUser}@{DatabaseHost}:{DatabasePort}/{DatabaseName}");
}
