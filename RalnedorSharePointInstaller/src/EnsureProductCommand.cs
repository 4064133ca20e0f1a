/*
 * Registers the product through a separately loaded helper assembly when the solution definition
 * has both a product key and a title, passing the key, the title and trialPeriod. When either
 * value is null or empty the step does nothing, and Execute and Rollback both report success.
 */
using System;
using Microsoft.SharePoint;

namespace Ralnedor.SharePointInstaller
{
    class EnsureProductCommand : Command
    {
        const int trialPeriod = 30;
        SolutionDefinition solutionDefinition;

        internal EnsureProductCommand(
            IProcessControl parent,
            SolutionDefinition solutionDefinition)
            : base(parent)
        {
            this.Parent.Log.EnterMethod(parent, solutionDefinition.Title);
            this.solutionDefinition = solutionDefinition;
        }

        internal override string Description
        {
            get
            {
                return Resources.CommonUIStrings.ensureRegistration;
            }
        }

        protected internal override bool Execute()
        {
            this.Parent.Log.EnterMethod();

            string keyForEntitlement = solutionDefinition.ProductKey;
            string title = solutionDefinition.Title;

            if (!string.IsNullOrEmpty(keyForEntitlement) && !string.IsNullOrEmpty(title))
            {
                const string tname = "RalnedorTrialHelper, Version=1.0.0.0, Culture=neutral, PublicKeyToken=23853b1f8d5855a5";
                const string cname = "Ralnedor.SharePoint.V3.Trial.TrialHelper";

                // The helper is loaded by its full name. Its static EnsureProduct is found by name
                // and invoked with a null target, so a missing assembly, type or method makes this
                // throw instead of returning.
                System.Reflection.Assembly asm = System.Reflection.Assembly.Load(tname);
                System.Type helper = asm.GetType(cname);
                System.Reflection.MethodInfo m = helper.GetMethod("EnsureProduct");
                m.Invoke(null, new object[] { keyForEntitlement, title, trialPeriod });

                Parent.Log.Log("EnsureProduct called");
            }

            return true;
        }

        protected internal override bool Rollback()
        {
            Parent.Log.EnterMethod();

            return true;
        }
    }
}
