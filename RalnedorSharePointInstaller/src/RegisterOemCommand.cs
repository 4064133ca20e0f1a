/*
 * Registers an OEM edition through the same reflected helper that EnsureProductCommand uses,
 * passing the product key, ISVName, ISVHash and the url given to the constructor. Registration
 * runs only when the key, name and hash are all non-empty. Otherwise the step only logs entry and
 * succeeds, and Rollback undoes nothing.
 */
using System;
using Microsoft.SharePoint;

namespace Ralnedor.SharePointInstaller
{
    class RegisterOemCommand : Command
    {
        const int trialPeriod = 30;
        SolutionDefinition solutionDefinition;
        string url;

        internal RegisterOemCommand(
            IProcessControl parent,
            SolutionDefinition solutionDefinition,
            string url)
            : base(parent)
        {
            this.Parent.Log.EnterMethod(
                parent,
                solutionDefinition,
                url);

            this.solutionDefinition = solutionDefinition;
            this.url = url;
        }

        internal override string Description
        {
            get
            {
                // Unlike the other commands, this description is a fixed string rather than a
                // resource.
                return ("Register OEM version");
            }
        }

        protected internal override bool Execute()
        {
            this.Parent.Log.EnterMethod();

            string keyForEntitlement = solutionDefinition.ProductKey;

            if (!string.IsNullOrEmpty(keyForEntitlement) && 
                !string.IsNullOrEmpty(solutionDefinition.ISVName) && 
                !string.IsNullOrEmpty(solutionDefinition.ISVHash))
            {
                Parent.Log.Info("Starting OEM registration");
                const string tname = "RalnedorTrialHelper, Version=1.0.0.0, Culture=neutral, PublicKeyToken=23853b1f8d5855a5";
                const string cname = "Ralnedor.SharePoint.V3.Trial.TrialHelper";

                System.Reflection.Assembly asm = System.Reflection.Assembly.Load(tname);
                System.Type helper = asm.GetType(cname);
                System.Reflection.MethodInfo m = helper.GetMethod("RegisterOemProduct");
                // A null target means a static method. An exception thrown inside it arrives
                // wrapped in a TargetInvocationException, and the completion message below is then
                // not logged.
                m.Invoke(
                    null,
                    new object[] { keyForEntitlement, solutionDefinition.ISVName, solutionDefinition.ISVHash, url });
                Parent.Log.Info("OEM registration completed");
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
