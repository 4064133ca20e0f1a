/*
 * Configuration section that exposes its Solutions element as a SolutionDefinitionCollection, read
 * through the section's indexer.
 */
namespace Ralnedor.SharePointInstaller
{
    public class SolutionDefinitionSection : System.Configuration.ConfigurationSection
    {
        public SolutionDefinitionSection()
        {
        }

        [System.Configuration.ConfigurationProperty("Solutions")]
        public SolutionDefinitionCollection Solutions
        {
            get
            {
                return (SolutionDefinitionCollection)this["Solutions"];
            }
        }
    }
}
