namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// The different operation a solution installer supports
    /// </summary>

    public enum InstallOperation
    {
        Install,
        Upgrade,
        Repair,
        Uninstall,
        Rollback
    }
}
