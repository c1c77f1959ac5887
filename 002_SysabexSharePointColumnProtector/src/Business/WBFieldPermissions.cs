/*
 * Answers, per list item, whether a field may be shown or edited by delegating to a provider type
 * in an optional assembly that is reached only through reflection. The static constructor loads
 * that assembly once and caches three MethodInfo objects. Each instance creates its own provider
 * and calls LoadPermissions for its item before either check can use it. If the assembly, the
 * provider or LoadPermissions is unavailable, IsWorkBox is false and both checks allow every
 * field; if the provider is active but a check call fails, that field is denied.
 */
using System;
using System.Reflection;
using Sysabex.SharePointColumnProtectorPro.Common;
using Microsoft.SharePoint;

namespace Sysabex.SharePointColumnProtectorPro.Business {
    public class WBFieldPermissions {
        #region BEGIN: System.Reflection Code

        private const string assemblyName = "Sysabex.WorkBox.Common, Version=1.0.0.0, Culture=neutral, PublicKeyToken=2c03c3097ac016b8";
        private const string typeName = "Sysabex.WorkBox.Common.WBSCPProvider";
        private const string methodLoadPermissions = "LoadPermissions";
        private const string methodIsListFieldDisplayAllowed = "IsListFieldDisplayAllowed";
        private const string methodIsListFieldEditAllowed = "IsListFieldEditAllowed";

        /// <summary>
        /// True only after the assembly and type load and the three method lookups run without
        /// throwing; instances read it before creating a provider.
        /// </summary>
        private static bool assemblyLoaded = false;
        private static SCPLogger logger = new SCPLogger("WBFieldPermission");
        private static Assembly assembly;
        private static MethodInfo methodInfoLoadPermissions;
        private static MethodInfo methodInfoIsListFieldDisplayAllowed;
        private static MethodInfo methodInfoIsListFieldEditAllowed;

        /// <summary>
        /// Holds the result of LoadPermissions for this item; it is readonly, so the constructor
        /// fixes it, and it decides whether the checks consult the provider at all.
        /// </summary>
        public readonly bool IsWorkBox;
        private object wbSCPProviderInstance;

        static WBFieldPermissions() {
			assemblyLoaded = false;
            LoadAssembly();
        } // end: WBFieldPermissions ( )

        private static void LoadAssembly() {
            try {
                assembly = Assembly.Load(WBFieldPermissions.assemblyName);

                Type type = assembly.GetType ( WBFieldPermissions.typeName );

                methodInfoLoadPermissions = type.GetMethod ( WBFieldPermissions.methodLoadPermissions );
                methodInfoIsListFieldDisplayAllowed = type.GetMethod ( WBFieldPermissions.methodIsListFieldDisplayAllowed );
                methodInfoIsListFieldEditAllowed = type.GetMethod ( WBFieldPermissions.methodIsListFieldEditAllowed );

                assemblyLoaded = true;

            } catch {
                assemblyLoaded = false;
                logger.Medium("Could not load assembly '{0}'", assemblyName);
            }
        } // end: LoadAssembly ( )

        #endregion END: System.Reflection Code

        /// <summary>
        /// Each early return leaves wbSCPProviderInstance null and IsWorkBox false, the state in
        /// which both checks return true without invoking anything.
        /// </summary>
        public WBFieldPermissions(SPListItem item) {
            if ( !assemblyLoaded ) {
                IsWorkBox = false;
                return;
            }

            try {
                wbSCPProviderInstance = assembly.CreateInstance(WBFieldPermissions.typeName);
            } catch {
                wbSCPProviderInstance = null;
            }

            if ( null == wbSCPProviderInstance ) {
                IsWorkBox = false;
                return;
            }

            try {
                // The provider's bool answer becomes IsWorkBox; an exception or a non-bool result
                // falls to the catch and sets it false.
                IsWorkBox = (bool)methodInfoLoadPermissions.Invoke(wbSCPProviderInstance, new object[] { item });
            }
            catch {
                IsWorkBox = false;
            }
        } // end: WBFieldPermission ( )

        public bool IsListFieldDisplayAllowed(string internalName) {
            if (!IsWorkBox) {
                return true;
            }

            bool result = true;

            try {
                result = (bool)methodInfoIsListFieldDisplayAllowed.Invoke(wbSCPProviderInstance, new object[] { internalName });
                logger.Verbose("Field {0} is allowed to display under Workbox settings", internalName);
            }
            catch {
                logger.Medium("Could not check display permission for field '{0}'", internalName);
                // A failed call denies display, so an error with an active provider hides the
                // field instead of showing it.
                result = false;
            }

            return result;
        } // end: IsListFieldDisplayAllowed ( )

        public bool IsListFieldEditAllowed(string internalName) {
            if (!IsWorkBox) {
                return true;
            }

            bool result = true;

            try {
                result = (bool)methodInfoIsListFieldEditAllowed.Invoke(wbSCPProviderInstance, new object[] { internalName });
                logger.Verbose("Field {0} is allowed to edit under Workbox settings", internalName);
            }
            catch {
                logger.Medium("Could not check edit permission for field '{0}'", internalName);
                // Edit follows the same rule: a failed call with an active provider returns false.
                result = false;
            }

            return result;
        } // end: IsListFieldEditAllowed ( )
    } // end: class
}
