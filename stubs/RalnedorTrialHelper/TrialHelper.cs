// Stand-in for the maker's licence and trial helper (assembly RalnedorTrialHelper), not the real one: it
// grants nothing. No product is ever operational, whatever any file, key, date or setting says.
using System.Reflection;

[assembly: AssemblyVersion("1.0.0.0")]

namespace Ralnedor.SharePoint.V3.Trial
{
    public static class TrialHelper
    {
        /// <summary>Always false, and never in trial edit mode.</summary>
        public static bool IsOperational(string productName, out bool trialEditMode)
        {
            trialEditMode = false;
            return false;
        }
    }
}
