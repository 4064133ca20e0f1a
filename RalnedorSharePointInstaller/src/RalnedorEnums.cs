/*
 * Declares the kinds of follow-up tasks, plus an ApplyUser enum with In, NotIn and Column.
 */
namespace Ralnedor.SharePointInstaller
{
    public enum TaskType
    {
        CreateGroup,
        UpdateSLPPermissions,
        ReownPrintTemplates,
        CreateAlerts
    }
}

namespace Ralnedor.SharePoint.V3.Fields
{
    public enum ApplyUser
    {
        In,
        NotIn,
        Column
    }
}
