/*
 * Turns this product's licensing record into a license summary and decides whether a user passes
 * the license check. CheckLicense is the only way to build an SCPLicense, because the constructor
 * and the property setters are private; it fills the fields from one licensing query. Validate
 * asks the same licensing tool and chooses between the record's overall validity and a per-user
 * check.
 */
using System;
using Microsoft.SharePoint;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.SharePointColumnProtectorPro.Business {

	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
    internal class SCPLicense {

        /// <summary>
        /// The -1 start value never survives CheckLicense, because each of its three branches
        /// assigns a day count.
        /// </summary>
        private int? daysToLicenseExpire = -1;
		private SCPExistence license;
		private bool isTrial;
		private bool isDeveloper;

		/// <summary>
		/// Set only on the valid-license path; it stays null on the trial and no-license paths.
		/// </summary>
		private string productLicenseType;

		private SCPLicense ( ) {
		} // end: SCPLicense ( )

		public int? DaysToLicenseExpire { get { return this.daysToLicenseExpire; } private set { this.daysToLicenseExpire = value; } }
		public SCPExistence License { get { return license; } private set { license = value; } }
		public bool IsTrial { get { return isTrial; } private set { isTrial = value; } }
		public bool IsDeveloper { get { return isDeveloper; } private set { isDeveloper = value; } }

		public string ProductLicenseType { get { return this.productLicenseType; } }


		public static SCPLicense CheckLicense() {
			SCPLicense scpLicense = new SCPLicense();

            ProductLicensingInfo productLicense = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro");

            if (productLicense.ValidLicense) {
				scpLicense.productLicenseType = productLicense.LicenseAttributes.LicenseType.ToString();

				// Trial, multiple-single, multiple-site and SiteLicense2 map to Old, Developer and
				// WorkBoxLicense map to Full, and any other type maps to Incorrect.
				switch(productLicense.LicenseAttributes.LicenseType) { 
					case LicenseType.VersionTrial: {
						scpLicense.License = SCPExistence.Old;
						scpLicense.IsTrial = true;
					} break;
					case LicenseType.MultipleSingleLicense: {
						scpLicense.License = SCPExistence.Old;
					} break;
					case LicenseType.MultipleSiteLicense: {
						scpLicense.License = SCPExistence.Old;
					} break;
					case LicenseType.Developer: {
						scpLicense.License = SCPExistence.Full;
						scpLicense.IsDeveloper = true;
					} break;
					case LicenseType.SiteLicense2: {
						scpLicense.License = SCPExistence.Old;
					} break;
					case LicenseType.WorkBoxLicense: {
						scpLicense.License = SCPExistence.Full;
					} break;
					default : {
						scpLicense.License = SCPExistence.Incorrect;
					} break;
				} // end: switch

				scpLicense.DaysToLicenseExpire = productLicense.LicenseAttributes.DaysToLicenseExpire;
			} // end: if license is valid
			else if(productLicense.Valid) {
				scpLicense.License = SCPExistence.Full;
				scpLicense.IsTrial = true;
				scpLicense.DaysToLicenseExpire = productLicense.TrialPeriod;
			}
			else {
				scpLicense.License = SCPExistence.None;
				scpLicense.IsTrial = true;
				scpLicense.DaysToLicenseExpire = 0;
			}

			return scpLicense;
		} // end: CheckLicense ( )

        public static bool Validate() {
            return Validate(null);
        } // end: Validate ( )




        public static bool Validate(SPUser user) {
            bool result = false;
            string systemAccount = string.Empty;

            if (null != user) {
                Guid siteId = user.ParentWeb.Site.ID;

                // Only the site ID crosses into the elevated delegate; a new SPSite is opened
                // inside it and disposed by the using block, so the system account is read with
                // elevated rights.
                SPSecurity.RunWithElevatedPrivileges(delegate() {
                    using (SPSite site = new SPSite(siteId)) {
                        systemAccount = site.SystemAccount.LoginName;
                    }
                });
            }

            ProductLicensingInfo productLicense = ClientLicensingTool.GetProductLicensingInfo("SharePoint Column Protector Pro");

            // A null user, or the site collection's system account compared case-insensitively, is
            // checked only against overall validity; every other user goes through the per-user
            // check.
            if ((null == user) || string.Equals(systemAccount, user.LoginName, StringComparison.InvariantCultureIgnoreCase)) {
                result = productLicense.Valid;
            } // end: if
            else {
                result = productLicense.Validate(user);
            } // end: else

            return result;
        } // end: Validate ( )
	}
}
