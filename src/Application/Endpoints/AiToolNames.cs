namespace Renrelia.Hostpanel.Plugins.Sites.Application.Endpoints;

/// <summary>The builder's tool names, the same spelling in every place that reads or writes one.</summary>
internal static class AiToolNames
{
    /// <summary>Reads the site definition.</summary>
    public const string GetSiteDefinition = "get_site_definition";

    /// <summary>Reads one file.</summary>
    public const string ReadFile = "read_file";

    /// <summary>Lists the files.</summary>
    public const string ListFiles = "list_files";

    /// <summary>Lists the available blocks.</summary>
    public const string ListBlocks = "list_blocks";

    /// <summary>Reads build and deploy status.</summary>
    public const string GetStatus = "get_status";

    /// <summary>Creates or updates a file.</summary>
    public const string WriteFile = "write_file";

    /// <summary>Sets a field of the site.</summary>
    public const string SetSiteField = "set_site_field";

    /// <summary>Removes a file.</summary>
    public const string DeleteFile = "delete_file";

    /// <summary>Saves the files constructed so far as a version.</summary>
    public const string CommitVersion = "commit_version";

    /// <summary>Runs the checks over a saved version.</summary>
    public const string CheckVersion = "check_version";

    /// <summary>Puts a verified version onto preview.</summary>
    public const string DeployStage = "deploy_stage";
}
