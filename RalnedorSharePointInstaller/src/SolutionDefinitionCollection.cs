/*
 * Configuration collection of SolutionDefinition elements keyed by Title, with lookups for the
 * default solution and the site template solution.
 */
using System;
using Ralnedor.SharePointInstaller.Resources;

namespace Ralnedor.SharePointInstaller
{
    public class SolutionDefinitionCollection : System.Configuration.ConfigurationElementCollection
    {
        public SolutionDefinitionCollection()
        {
        }

        protected override System.Configuration.ConfigurationElement CreateNewElement()
        {
            return new SolutionDefinition();
        }

        protected override Object GetElementKey(System.Configuration.ConfigurationElement element)
        {
            return ((SolutionDefinition)element).Title;
        }
        
        public SolutionDefinition Default
        {
            get
            {
                // An empty collection and a collection with no element flagged Default throw
                // different resource messages. Otherwise the first flagged element in
                // configuration order wins.
                if (this.Count == 0)
                    throw new Exception(
                        CommonUIStrings.noDefaultSolutionFound);

                foreach (SolutionDefinition sol in this)
                    if (sol.Default) return sol;

                throw new Exception(
                        CommonUIStrings.noSolutionFound);
            }
        }

        public SolutionDefinition SiteTemplate
        {
            get
            {
                if (Count == 0)
                    return null;

                // Returns the first element flagged SiteTemplate, or null when none is flagged or
                // the collection is empty.
                foreach (SolutionDefinition sol in this)
                    if (sol.SiteTemplate) return sol;

                return null;
            }
        }
    }
}
