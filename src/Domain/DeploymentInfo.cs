namespace Renrelia.Hostpanel.Plugins.Sites.Domain;

/// <summary>
/// One deployment of a product's application - the row the controller re-exposes so the
/// billing frontend can track it without calling sites-app directly.
/// </summary>
/// <param name="Id">The deployment id the application returned.</param>
/// <param name="VersionNumber">The application's admin-assigned version number.</param>
/// <param name="Status">
/// The deployment's state - <c>Queued</c>, <c>Preparing</c>, <c>Prepared</c>,
/// <c>Activating</c>, <c>Active</c>, <c>Canceling</c>, <c>Failed</c> or <c>Canceled</c>.
/// </param>
internal sealed record DeploymentInfo(Guid Id, int VersionNumber, string Status);
