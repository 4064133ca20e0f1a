/*
 * Holds the permission rules that apply to SharePoint fields. PermissionRule rebuilds one rule
 * from a pipe-delimited string, and FieldDefinition groups a field's rules under its internal
 * name.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using Microsoft.Win32;
using System.ServiceProcess;

namespace Ralnedor.SharePoint.V3.Fields
{
public class PermissionRule
{
    public string FieldInternalName { get; set; }
    public string PermissionLevel { get; set; }
    public List<string> Screens { get;set; }
    public bool UserBelongs { get; set; }
    public string AccountName { get; set; }
 
    /// <summary>
    /// Returns null for null or empty input. Parts 0 to 4 are required, and fewer than five throws
    /// IndexOutOfRangeException. For example, "Title|Read|New,Edit|acct|cond" gives Screens [New,
    /// Edit], UserBelongs true and UniqueID null.
    /// </summary>
    public static PermissionRule Deserialize(string field)
    {
        PermissionRule rule = null;
        if (!string.IsNullOrEmpty(field))
        {
            var p = field.Split('|');
            // Defaults to true so that strings with only five parts still grant membership.
            var userBelongs = true;
            if (p.Length > 5)
            {
                // If part 5 is present but not a parseable boolean, TryParse leaves userBelongs
                // false, not true.
                bool.TryParse(p[5], out  userBelongs);
            }
            rule = new PermissionRule()
                      {
                          FieldInternalName = p[0],
                          PermissionLevel = p[1],
                          Screens = new List<string>(p[2].Split(',')),
                          AccountName = p[3],
                          Conditions = p[4],
                          UserBelongs = userBelongs,
                          UniqueID = p.Length > 6 ? p[6] : null,
                          UserFieldName = p.Length > 7 ? p[7] : null,
                          UserLookupFieldName = p.Length > 8 ? p[8] : null
                      };
        }
        return rule;
    }

    public string Conditions { get; set; }
    public string UniqueID { get; set; }
    public string UserFieldName { get; set; }
    public string UserLookupFieldName { get; set; }
}

/// <summary>
/// The permission rules of one field.
/// </summary>
public class FieldDefinition
{
    public string InternalName { get; set; }
    public List<PermissionRule> Rules { get; set; }
}
}
