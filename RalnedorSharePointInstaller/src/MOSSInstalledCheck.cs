/*
 * A system check that reports success when IsMOSSInstalled is true, otherwise an error.
 */
namespace Ralnedor.SharePointInstaller
{
	internal class MOSSInstalledCheck : SystemCheck
	{
		/// <summary>
		/// Registers under the fixed name "MOSSInstalledCheck" and hands the log to the base check.
		/// </summary>
		internal MOSSInstalledCheck(ILog log)
			:
		base("MOSSInstalledCheck", log) {}

		protected override SystemCheckResult DoExecute()
		{
			return IsMOSSInstalled ? SystemCheckResult.Success :
				SystemCheckResult.Error;
		}
	}
}
