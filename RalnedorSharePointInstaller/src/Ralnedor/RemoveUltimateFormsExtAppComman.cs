namespace Ralnedor.SharePointInstaller.Ralnedor
{
	using System.Collections.Generic;
	using Microsoft.SharePoint.Administration;

	internal class RemoveUltimateFormsExtAppComman : AppCatalogCommand
	{
		internal RemoveUltimateFormsExtAppComman(
			IProcessControl parent,
			IList<SPWebApplication> applications
		)
			: base(parent, false, applications) {}

		internal override string Description
		{
			get { return Resources.CommonUIStrings.ufExtAppCatalogRemove; }
		}

		/// <summary>
		/// Rollback reports success without doing anything, so undoing a removal never re-adds the
		/// app.
		/// </summary>
		protected internal override bool Rollback()
		{
			return true;
		}
	}
}
