namespace Ralnedor.SharePointInstaller.Ralnedor
{
	using System.Collections.Generic;
	using Microsoft.SharePoint.Administration;

	internal class AddUltimateFormsExtAppComman : AppCatalogCommand
	{
		internal AddUltimateFormsExtAppComman(
			IProcessControl parent,
			IList<SPWebApplication> applications
		)
			: base(parent, true, applications) {}

		internal override string Description
		{
			get { return Resources.CommonUIStrings.ufExtAppCatalogAdd; }
		}
	}
}
