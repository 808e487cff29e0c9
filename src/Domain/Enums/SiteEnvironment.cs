namespace Renrelia.Hostpanel.Plugins.Sites.Domain.Enums;

/// <summary>The two environments a deployment targets (contract-pinned).</summary>
internal enum SiteEnvironment
{
    /// <summary>
    /// The explicit values are pinned by the contract. default(SiteEnvironment) is 0, which matches
    /// neither member.
    /// </summary>
    Preview = 1,
    Prod = 2,
}
