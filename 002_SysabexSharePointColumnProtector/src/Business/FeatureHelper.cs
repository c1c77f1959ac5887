/*
 * Checks whether a feature is activated on a site collection: the SPSite overload does the lookup,
 * the SPContext overload passes context.Site, and ScpFeatureActivated applies it with one fixed
 * feature ID.
 */
using System;

using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Business {
    public static class FeatureHelper {
        public static bool FeatureActivated(SPSite site, Guid featureId) {
            SPFeature ftr = site.Features[featureId];

            // A missing entry yields false; a found entry counts only if its definition's status
            // is Online.
            return (null != ftr) && (ftr.Definition.Status == Microsoft.SharePoint.Administration.SPObjectStatus.Online);
        } // end: FeatureActivated ( )

        public static bool FeatureActivated(SPContext context, Guid featureId) {
            return FeatureActivated(context.Site, featureId);
        } // FeatureActivated ( )

        public static bool ScpFeatureActivated(SPContext context) {
            return FeatureHelper.FeatureActivated(context, new Guid("49EBE7F8-555E-48a8-A431-D3190785F261"));
        } // end: ScpFeatureActivated ( )
    } // end: class
} // end: namespace
