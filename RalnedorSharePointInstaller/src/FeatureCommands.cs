/*
 * Turns configured features on or off at farm, web application and site collection scope, and
 * records each change so that it can be undone. FeatureScopeCommand holds the loop. A subclass
 * supplies the feature ids from InstallConfiguration and owner ids, each paired with a factory
 * that fetches that owner's feature collection. Execute changes only features not already in the
 * wanted state and logs each change; Rollback replays the records newest first. The deactivating
 * web application and site collection commands record the owners they touched in Parent's lists,
 * and the activating ones add those owners back when Parent.ActivatePreviousFeatures is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Ralnedor.SharePointInstaller.Resources;

namespace Ralnedor.SharePointInstaller
{
    /// <summary>
    /// Activates or deactivates the configured features in a set of feature collections, and
    /// undoes exactly what it changed.
    /// </summary>
    internal abstract class FeatureScopeCommand : Command
    {
        /// <summary>
        /// True for the activating direction; it decides both what Execute does and what Rollback
        /// reverses.
        /// </summary>
        private readonly bool activate;
        /// <summary>
        /// One entry per feature this instance changed, in order: the factory for the owner's
        /// collection and the feature id. The factory is stored instead of the collection, so
        /// Rollback fetches the collection anew.
        /// </summary>
        private readonly List<KeyValuePair<Func<SPFeatureCollection>, Guid>> changed = new List<KeyValuePair<Func<SPFeatureCollection>, Guid>>();

        protected FeatureScopeCommand(IProcessControl parent, bool activate) : base(parent)
        {
            this.activate = activate;
        }

        protected abstract List<Guid> FeatureIds { get; }

        /// <summary>
        /// The feature collections to change, each with the id of its owner.
        /// </summary>
        protected abstract IEnumerable<KeyValuePair<Guid, Func<SPFeatureCollection>>> Targets { get; }

        /// <summary>
        /// Called for each owner whose features this command deactivated.
        /// </summary>
        protected virtual void Deactivated(Guid owner) { }

        /// <summary>
        /// The target owners and, when the run reactivates what it deactivated, the owners recorded
        /// by the deactivation, each once.
        /// </summary>
        protected IEnumerable<Guid> AndPreviouslyDeactivated(IEnumerable<Guid> targets, List<Guid> deactivated)
        {
            // Example: targets {A, B} and deactivated {B, C} give {A, B, C} when
            // ActivatePreviousFeatures is set, and {A, B} when it is not; Distinct keeps B once.
            return (Parent.ActivatePreviousFeatures ? targets.Concat(deactivated) : targets).Distinct();
        }

        protected internal override bool Execute()
        {
            Parent.Log.EnterMethod(activate);
            List<Guid> featureIds = FeatureIds;
            // An absent setting gives null and an empty one an empty list; either way the step
            // finishes with nothing changed.
            if (featureIds == null || featureIds.Count == 0)
                return true;
            foreach (var target in Targets)
            {
                SPFeatureCollection features = target.Value();
                foreach (Guid featureId in featureIds)
                {
                    // Skips features already in the wanted state. Example: activating a feature
                    // that is already present gives true == true, so it is skipped. Deactivating a
                    // feature that is absent gives false == false, so it is skipped as well.
                    if ((features[featureId] != null) == activate)
                        continue;
                    if (activate)
                        features.Add(featureId, true);
                    else
                    {
                        // Removal passes true as the force argument, as Add does. Deactivated is
                        // called once per removed feature, so an owner that loses two features is
                        // reported twice.
                        features.Remove(featureId, true);
                        Deactivated(target.Key);
                    }
                    // Only real changes are recorded, so Rollback leaves alone any feature that
                    // was already in the wanted state.
                    changed.Add(new KeyValuePair<Func<SPFeatureCollection>, Guid>(target.Value, featureId));
                    Parent.Log.Info(string.Format(activate ? CommonUIStrings.logFeatureActivate : CommonUIStrings.logFeatureDeactivate, featureId, target.Key));
                }
            }
            return true;
        }

        protected internal override bool Rollback()
        {
            Parent.Log.EnterMethod(activate);
            // Newest change first, so the changes are undone in the opposite order to the one
            // Execute made them in.
            foreach (var change in Enumerable.Reverse(changed))
            {
                SPFeatureCollection features = change.Key();
                // The current state is checked first, so a feature already back where it was is
                // left alone. An activation is undone only while the feature is still active, and
                // a deactivation only while it is still absent.
                if (activate && features[change.Value] != null)
                    features.Remove(change.Value, true);
                else if (!activate && features[change.Value] == null)
                    features.Add(change.Value, true);
            }
            // Cleared so that a second Rollback does not undo the same changes again.
            changed.Clear();
            return true;
        }
    }

    /// <summary>
    /// Farm scope: the administration web service holds the farm's features.
    /// </summary>
    internal abstract class FeatureCommand : FeatureScopeCommand
    {
        protected FeatureCommand(IProcessControl parent, bool activate) : base(parent, activate) { }

        protected override List<Guid> FeatureIds { get { return InstallConfiguration.FarmFeatureId; } }

        protected override IEnumerable<KeyValuePair<Guid, Func<SPFeatureCollection>>> Targets
        {
            // The farm has a single collection, so Guid.Empty stands as its owner id in the log
            // message; the lambda reads the administration service's features each time it is
            // called.
            get { yield return new KeyValuePair<Guid, Func<SPFeatureCollection>>(Guid.Empty, () => SPWebService.AdministrationService.Features); }
        }
    }

    internal class ActivateFarmFeatureCommand : FeatureCommand
    {
        internal ActivateFarmFeatureCommand(IProcessControl parent) : base(parent, true) { }

        internal override string Description { get { return CommonUIStrings.activateFarmFeatureCommand; } }
    }

    internal class DeactivateFarmFeatureCommand : FeatureCommand
    {
        internal DeactivateFarmFeatureCommand(IProcessControl parent) : base(parent, false) { }

        internal override string Description { get { return CommonUIStrings.deactivateFarmFeatureCommand; } }
    }

    internal abstract class WebApplicationFeatureCommand : FeatureScopeCommand
    {
        protected WebApplicationFeatureCommand(IProcessControl parent, bool activate) : base(parent, activate) { }

        protected override List<Guid> FeatureIds { get { return InstallConfiguration.WebApplicationFeatureId; } }

        protected static KeyValuePair<Guid, Func<SPFeatureCollection>> Target(Guid webApplicationId)
        {
            // The lambda captures only the id and looks the web application up on every call, so
            // Execute and Rollback each get the collection as it is at that moment.
            return new KeyValuePair<Guid, Func<SPFeatureCollection>>(webApplicationId,
                () => SPWebService.ContentService.WebApplications[webApplicationId].Features);
        }
    }

    /// <summary>
    /// Activates on the targets and, when the run reactivates what it deactivated, on the web
    /// applications recorded by the deactivation.
    /// </summary>
    internal class ActivateWebApplicationFeatureCommand : WebApplicationFeatureCommand
    {
        private readonly IList<SPWebApplication> applications;

        internal ActivateWebApplicationFeatureCommand(IProcessControl parent, IList<SPWebApplication> applications) : base(parent, true)
        {
            this.applications = applications;
        }

        internal override string Description { get { return CommonUIStrings.activateWebApplicationFeatureCommand; } }

        protected override IEnumerable<KeyValuePair<Guid, Func<SPFeatureCollection>>> Targets
        {
            get
            {
                // A null list counts as no chosen web applications; only previously deactivated
                // ones can then be targets.
                var ids = (applications ?? new List<SPWebApplication>()).Select(w => w.Id);
                // ToList builds the target pairs once per read of the property, after the ids are
                // merged and deduplicated.
                return AndPreviouslyDeactivated(ids, Parent.DeactivatedWebApps).Select(Target).ToList();
            }
        }
    }

    internal class DeactivateWebApplicationFeatureCommand : WebApplicationFeatureCommand
    {
        internal DeactivateWebApplicationFeatureCommand(IProcessControl parent) : base(parent, false) { }

        internal override string Description { get { return CommonUIStrings.deactivateWebApplicationFeatureCommand; } }

        protected override IEnumerable<KeyValuePair<Guid, Func<SPFeatureCollection>>> Targets
        {
            // Deactivation covers every content web application in the farm, not just chosen
            // targets.
            get { return SPWebService.ContentService.WebApplications.OfType<SPWebApplication>().Select(w => Target(w.Id)).ToList(); }
        }

        protected override void Deactivated(Guid owner)
        {
            // The Contains check keeps each web application once in the shared list, even when
            // several of its features were removed.
            if (!Parent.DeactivatedWebApps.Contains(owner))
                Parent.DeactivatedWebApps.Add(owner);
        }
    }

    internal abstract class SiteCollectionFeatureCommand : FeatureScopeCommand
    {
        protected SiteCollectionFeatureCommand(IProcessControl parent, bool activate) : base(parent, activate) { }

        protected override List<Guid> FeatureIds { get { return InstallConfiguration.SiteFeatureId; } }

        protected static KeyValuePair<Guid, Func<SPFeatureCollection>> Target(Guid siteId)
        {
            // Opens the site collection by id each time the factory is called.
            return new KeyValuePair<Guid, Func<SPFeatureCollection>>(siteId, () => new SPSite(siteId).Features);
        }
    }

    /// <summary>
    /// Activates on the target site collections and, when the run reactivates what it
    /// deactivated, on the site collections recorded by the deactivation.
    /// </summary>
    internal class ActivateSiteCollectionFeatureCommand : SiteCollectionFeatureCommand
    {
        private readonly IList<SPSite> sites;

        internal ActivateSiteCollectionFeatureCommand(IProcessControl parent, IList<SPSite> sites) : base(parent, true)
        {
            this.sites = sites;
        }

        internal override string Description { get { return CommonUIStrings.activateSiteCollectionFeatureCommand; } }

        protected override IEnumerable<KeyValuePair<Guid, Func<SPFeatureCollection>>> Targets
        {
            get
            {
                var ids = (sites ?? new List<SPSite>()).Select(s => s.ID);
                return AndPreviouslyDeactivated(ids, Parent.DeactivatedSiteCollections).Select(Target).ToList();
            }
        }
    }

    internal class DeactivateSiteCollectionFeatureCommand : SiteCollectionFeatureCommand
    {
        internal DeactivateSiteCollectionFeatureCommand(IProcessControl parent) : base(parent, false) { }

        internal override string Description { get { return CommonUIStrings.deactivateSiteCollectionFeatureCommand; } }

        protected override IEnumerable<KeyValuePair<Guid, Func<SPFeatureCollection>>> Targets
        {
            get
            {
                // Every site collection of every content web application, flattened into one list.
                return SPWebService.ContentService.WebApplications.OfType<SPWebApplication>()
                    .SelectMany(w => w.Sites.OfType<SPSite>()).Select(s => Target(s.ID)).ToList();
            }
        }

        protected override void Deactivated(Guid owner)
        {
            // As for web applications, each site collection enters the shared list only once.
            if (!Parent.DeactivatedSiteCollections.Contains(owner))
                Parent.DeactivatedSiteCollections.Add(owner);
        }
    }
}
