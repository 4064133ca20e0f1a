namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// Outcome of a requirement check; it separates not-run from failed.
    /// </summary>
    internal enum SystemCheckResult
    {
        /// <summary>
        /// No validation was performed on the system, or the validation process encountered an exception
        /// </summary>
        Inconclusive,

        /// <summary>
        /// The requirement validation completed successfully 
        /// </summary>
        Success,

        /// <summary>
        /// one or more validation checks failed
        /// </summary>
        Error
    }
}
