using System.Collections.Generic;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// One step of the install chain. Execute returns false while the step has not finished, and
    /// is then called again; Rollback undoes what Execute changed.
    /// </summary>
    internal abstract class Command
    {
        private readonly IProcessControl parent;

        protected Command(IProcessControl parent)
        {
            this.parent = parent;
        }

        protected internal IProcessControl Parent
        {
            get { return parent; }
        }

        internal abstract string Description { get; }

        protected internal abstract bool Execute();

        /// <summary>
        /// Nothing to undo by default.
        /// </summary>
        protected internal virtual bool Rollback()
        {
            return true;
        }
    }

    internal class CommandList : List<Command> { }
}
