/*
 * Tracks per-product client access licence use by keeping one item per user in a SharePoint list
 * on the administration web, inside a folder named after the product. The constructor makes sure
 * the list, the product folder and the CalXmlRecord exist, and then checks the item event
 * receivers on the list. IsUserAllowed admits known users and adds new ones up to the licensed
 * count plus five. Each item stores a hash of its user name, a HashType name and, for Update and
 * Delete, its Modified value. _updateAndVerifyUserList recomputes these hashes to decide whether
 * to block the product, and OnUpdatingEventReceiver uses the same hashes to decide what an edit
 * may do.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using Sysabex.Utilities.Licensing.ClientLicensing.Administration;

using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms
{
	/// <summary>
	/// Class responsible for CAL management.
	/// </summary>
	[System.Reflection.Obfuscation(Exclude = true, ApplyToMembers = false)]
	class CalManagement
	{
		/// <summary>
		/// Deletes every receiver on the list, then adds ItemDeleting, ItemUpdating and ItemAdding
		/// in the order that VerifyUserListEventReceivers checks by index. Receivers are copied to
		/// toDelete first so that deletions don't alter the collection being enumerated. Exceptions
		/// are swallowed, so a failure part way leaves whatever receivers were already there.
		/// </summary>
		private static void _createUserListEventReceivers(SPList userList, string assembly)
		{
			try
			{
				userList.ParentWeb.AllowUnsafeUpdates = true;

				List<SPEventReceiverDefinition> toDelete = new List<SPEventReceiverDefinition>();
				foreach (SPEventReceiverDefinition er in userList.EventReceivers)
				{
					toDelete.Add(er);
				}
				foreach (SPEventReceiverDefinition erDef in toDelete)
				{
					erDef.Delete();
				}
				userList.EventReceivers.Add(SPEventReceiverType.ItemDeleting, assembly, "Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms.CalUserListEventReceiver");
				userList.EventReceivers.Add(SPEventReceiverType.ItemUpdating, assembly, "Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms.CalUserListEventReceiver");
				userList.EventReceivers.Add(SPEventReceiverType.ItemAdding, assembly, "Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms.CalUserListEventReceiver");
			}
			catch
			{
			}
		}
		/// <summary>
		/// Any exception from GetList is taken to mean the list is absent, and a new one is created
		/// on the administration web.
		/// </summary>
		private static SPList _getUserList()
		{
			SPList siteList = null;
			SPWeb admSPWeb = AdministrationWebLocator.GetAdministrationWeb();
			try
			{
				siteList = admSPWeb.GetList("/Lists/" + _userListName);
			}
			catch
			{
				siteList = _createUserList(admSPWeb);
			}
			return siteList;
		}
		/// <summary>
		/// Get or create CAL management support list on the server.
		/// </summary>
		/// <param name="admSPWeb">Administration web</param>
		/// <returns>Reference to support list</returns>
		private static SPList _createUserList(SPWeb admSPWeb)
		{
			admSPWeb.AllowUnsafeUpdates = true;
			Guid newListId = admSPWeb.Lists.Add(_userListName, "Sysabex CAL User List", SPListTemplateType.GenericList);

			SPList siteList = null;

			// Guid.Empty means Lists.Add produced no list; that case throws rather than returning
			// null.
			if (newListId != Guid.Empty)
			{
				siteList = admSPWeb.Lists[newListId];
				siteList.Fields.Add(_userListUserField, SPFieldType.Text, true);
				siteList.Fields.Add(_userListHashField, SPFieldType.Text, true);

				siteList.Update();

				try
				{
					// BreakRoleInheritance(true) copies the inherited assignments.
					// AllowUnsafeUpdates is set again afterwards because breaking inheritance can
					// reset it. The WSS_WPG group then gets the Administrator role on the list.
					// Failures in this permission step are swallowed, and the list is returned
					// anyway.
					if (!siteList.HasUniqueRoleAssignments)
					{
						siteList.BreakRoleInheritance(true);
						admSPWeb.AllowUnsafeUpdates = true;

					}
					Microsoft.SharePoint.Utilities.SPPrincipalInfo sysAccountPrincInf = Microsoft.SharePoint.Utilities.SPUtility.ResolveWindowsPrincipal(
						SPAdministrationWebApplication.GetInstanceLocalToFarm(SPFarm.Local),
						"WSS_WPG",
						Microsoft.SharePoint.Utilities.SPPrincipalType.SecurityGroup, false);

					SPRoleDefinitionCollection rdc = admSPWeb.RoleDefinitions;
					SPRoleAssignment ra = new SPRoleAssignment(sysAccountPrincInf.LoginName, sysAccountPrincInf.Email, sysAccountPrincInf.DisplayName, String.Empty);
					SPRoleDefinitionBindingCollection rb = ra.RoleDefinitionBindings;
					rb.Add(rdc.GetByType(SPRoleType.Administrator));
					siteList.RoleAssignments.Add(ra);
					siteList.Update();
				}
				catch
				{
				}
			}
			else
			{
				throw new Exception("Cannot create CAL User List.");
			}
			return siteList;
		}

		/// <summary>
		/// The member names are part of every hashed string, so renaming one changes its hashes and
		/// stored values would stop matching.
		/// </summary>
		private enum HashType { Delete, Update, New };
		/// <summary>
		/// Builds the same string as _createHash and compares it with oldHash. For user "alice",
		/// type Update and Modified "M", the string is "MaliceUpdate". New leaves out Modified. If
		/// a field value is not a string, as gives null and the value adds nothing.
		/// </summary>
		private static bool _verifyHash(SPListItem userItem, string oldHash, HashType calHashType)
		{
			string ts = (userItem[_userListUserField] as string) + calHashType.ToString();
			if (calHashType != HashType.New)
			{
				ts = (userItem[SPBuiltInFieldId.Modified] as string) + ts;
			}
			if (oldHash == StringCipher.Hash(ts))
			{
				return true;
			}
			else
			{
				return false;
			}
		}
		/// <summary>
		/// IsUserAllowed hashes with New before the first save. _updateAndVerifyUserList hashes
		/// with Delete or Update against the current Modified value.
		/// </summary>
		private static string _createHash(SPListItem userItem, HashType calHashType)
		{
			string ts = (userItem[_userListUserField] as string) + calHashType.ToString();
			if (calHashType != HashType.New)
			{
				ts = (userItem[SPBuiltInFieldId.Modified] as string) + ts;
			}
			return StringCipher.Hash(ts);
		}
		/// <summary>
		/// Event receiver for SPLists.
		/// </summary>
		/// <param name="properties">Event properties</param>
		public static void OnDeletingEventReceiver(SPItemEventProperties properties)
		{
			// Every delete through the list is cancelled, so items leave only through the
			// Delete-hash path in OnUpdatingEventReceiver.
			properties.Cancel = true;
		}
		/// <summary>
		/// Event receiver for SPLists.
		/// </summary>
		/// <param name="properties">Event properties</param>
		public static void OnUpdatingEventReceiver(SPItemEventProperties properties)
		{
			// The hash proposed by the edit is checked against the item's current values. The
			// Delete form deletes the item, the Update form lets the edit go through, and anything
			// else cancels it.
			string oldHash = properties.AfterProperties["dphash"] as string;
			if (_verifyHash(properties.ListItem, oldHash, HashType.Delete))
			{
				properties.ListItem.Delete();
			}
			else if (_verifyHash(properties.ListItem, oldHash, HashType.Update))
			{
				return;
			}
			else
			{
				properties.Cancel = true;
			}
		}

		/// <summary>
		/// Registers the receivers again when fewer than three exist or the first three are not
		/// ItemDeleting, ItemUpdating and ItemAdding from this assembly, in that order. Errors are
		/// swallowed.
		/// </summary>
		public static void VerifyUserListEventReceivers()
		{
			try
			{
				SPList userList = _getUserList();
				string currentAssembly = _assembly;
				if (userList.EventReceivers.Count < 3 ||
					userList.EventReceivers[0].Assembly != currentAssembly ||
					userList.EventReceivers[0].Type != SPEventReceiverType.ItemDeleting ||
					userList.EventReceivers[1].Assembly != currentAssembly ||
					userList.EventReceivers[1].Type != SPEventReceiverType.ItemUpdating ||
					userList.EventReceivers[2].Assembly != currentAssembly ||
					userList.EventReceivers[2].Type != SPEventReceiverType.ItemAdding)
				{
					_createUserListEventReceivers(userList, currentAssembly);
				}
			}
			catch
			{
			}
		}

		private static Version _version;
		private static string _assembly;
		/// <summary>
		/// The list name appears in the list URL. The field names must stay equal to the "dphash"
		/// literal that OnUpdatingEventReceiver reads.
		/// </summary>
		private static string _userListName = "SysabexCALUserList";
		private static string _userListUserField = "dpuser";
		private static string _userListHashField = "dphash";


		private ProductLicensingInfo _pli;

		/// <summary>
		/// _assembly holds the full display name of this assembly; receiver registration uses it
		/// and the check against existing receivers compares with it.
		/// </summary>
		static CalManagement()
		{
            Version thisVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            _version = thisVersion;
			_assembly = System.Reflection.Assembly.GetAssembly(typeof(CalManagement)).ToString();
		}

		/// <summary>
		/// Support objects are created before the receiver check. Both steps go through
		/// _getUserList, which creates the list if it is missing.
		/// </summary>
		public CalManagement(ProductLicensingInfo pli)
		{
			_pli = pli;

			_createAndLoadSupportObjects();

			VerifyUserListEventReceivers();
		}

		/// <summary>
		/// A negative CALs value means unlimited users. With CALs 10 the hard cap is 15: a known
		/// user is always admitted, a new user is added while there are 14 or fewer items, and is
		/// refused at 15. When the count is exactly 10, the administrator is mailed and
		/// DateOfExcess is saved before the 11th user is added.
		/// </summary>
		public bool IsUserAllowed(string username)
		{
			int maxUsers = _getMaxUsersNumber();
			if (maxUsers < 0)
			{
				return true;
			}

			CalXmlRecord calXml = _getCalXml();
			if (calXml.BLOCKED)
			{
				return false;
			}

			SPList userList = _getUserList();
			SPFolder usersFolder = _getUsersFolder(userList);

			SPListItem existingItem = _getUserItem(username, userList, usersFolder);
			if (existingItem != null)
			{
				return true;
			}

			int actualUsers = _getActualUsersNumber(userList, usersFolder);
			int maxUsersWithExcess = _getMaxUsersWithExcessNumber();

			if (actualUsers >= maxUsersWithExcess)
			{
				return false;
			}

			if (actualUsers == maxUsers)
			{
				_sendEMail();

				calXml.DateOfExcess = DateTime.Now;
				CalXmlRecord.Save(calXml);
			}

			SPQuery query = new SPQuery();
            query.RowLimit = 0;

			// The query only supplies a collection to add to. The item goes into the product
			// folder, and its New hash is set before Update, so Modified is not part of it.
			SPListItem newUserItem = userList.GetItems(query).Add(usersFolder.ServerRelativeUrl, SPFileSystemObjectType.File);
			newUserItem[SPBuiltInFieldId.Title] = "DPUser";
			newUserItem[_userListUserField] = username;
			newUserItem[_userListHashField] = _createHash(newUserItem, HashType.New);

			newUserItem.ParentList.ParentWeb.AllowUnsafeUpdates = true;
			newUserItem.Update();

			return true;
		}

		/// <summary>
		/// Returns true on every path. Verification runs only if the last one is more than two days
		/// old and Environment.TickCount is at least 7,200,000 ms, that is, two hours of system
		/// uptime. VerifyUserListIsCorrect can throw when it blocks the product.
		/// </summary>
		public bool CheckLastUserListVerificationDate()
		{
			if (_pli.LicenseAttributes.CALs < 0)
			{
				return true;
			}
			CalXmlRecord calXml = _getCalXml();
			if (calXml.DateOfLastVerification < DateTime.Now.AddDays(-2))
			{
				int ticks = Environment.TickCount;
				if (ticks < 1000 * 3600/*1h*/ * 2/*2h*/)
				{
					return true;
				}

				VerifyUserListIsCorrect();
			}
			return true;
		}

		/// <summary>
		/// CheckLastUserListVerificationDate still runs for its side effect of verifying the list,
		/// but only IsBlocked changes the result.
		/// </summary>
		public bool Errors()
		{
			bool errors = false;

			if (!CheckLastUserListVerificationDate())
			{
				errors = true;
			}
			if (IsBlocked())
			{
				errors = true;
			}

			return errors;
		}

		public bool IsBlocked()
		{
			CalXmlRecord calXml = _getCalXml();
			if (calXml.BLOCKED)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns an empty list when the folder has no items; items with an empty user field are
		/// skipped.
		/// </summary>
		public List<string> GetUsers()
		{
			List<string> users = new List<string>();
			SPList userList = _getUserList();
			SPFolder usersFolder = _getUsersFolder(userList);
			SPListItemCollection usersItems = _getUsersItems(userList, usersFolder);

			if (usersItems != null)
			{
				string username;
				foreach (SPListItem userItem in usersItems)
				{
					username = userItem[_userListUserField] as string;
					if (!String.IsNullOrEmpty(username))
					{
						users.Add(username);
					}
				}
			}
			return users;
		}

		public void RemoveUsersFromUserList(List<string> usersToRemove)
		{
			_updateAndVerifyUserList(usersToRemove);
		}

		public void VerifyUserListIsCorrect()
		{
			_updateAndVerifyUserList(null);
		}

		/// <summary>
		/// Removal is allowed when the list was never edited or was last edited more than 24 hours
		/// ago.
		/// </summary>
		public bool CanRemoveUsers()
		{
			CalXmlRecord calXml = _getCalXml();
			if (calXml.DateOfLastUserListEdit == null || calXml.DateOfLastUserListEdit == DateTime.MinValue)
			{
				return true;
			}

			if (calXml.DateOfLastUserListEdit < DateTime.Now.AddDays(-1))
			{
				return true;
			}

			return false;
		}

		public int GetMaxUsersAllowedToRemove()
		{
			int max = 2;
			return max;
		}

		/// <summary>
		/// Returns true only when the list holds strictly more users than the licence allows; for
		/// example, 11 users against 10 CALs.
		/// </summary>
		public bool CalExceeded(out int actualCals, out int allCals)
		{
			allCals = 0;
			actualCals = 0;

			if (_pli.LicenseAttributes.CALs < 0)
			{
				return true;
			}

			SPList userList = _getUserList();
			SPFolder usersFolder = _getUsersFolder(userList);

			actualCals = _getActualUsersNumber(userList, usersFolder);
			allCals = _pli.LicenseAttributes.CALs;

			if (actualCals > allCals)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// DateOfExcess is cleared only when the new licence count is strictly greater than the
		/// user count. With 12 CALs and 11 users it is cleared; with 11 CALs and 11 users it is
		/// kept.
		/// </summary>
		public void UpdateCalManagementAfterLicenseChange()
		{
			SPList userList = _getUserList();
			SPFolder usersFolder = _getUsersFolder(userList);

			if (_pli.LicenseAttributes.CALs > _getActualUsersNumber(userList, usersFolder))
			{
				CalXmlRecord calXml = CalXmlRecord.Load(_pli.ProductName);
				calXml.DateOfExcess = null;
				CalXmlRecord.Save(calXml);
			}
		}

		#region Internals

		/// <summary>
		/// Create CAL management support objects on the server.
		/// </summary>
		private void _createAndLoadSupportObjects()
		{
			// If the licence says the objects were created before but the folder or the CAL record
			// is now missing, the record is saved as BLOCKED. On the first run, the flag is set
			// and NeedSave asks for the licence to be saved.
			bool objectsCreatedBefore = _pli.CALsManagementObjectsCreated;

			bool block = false;

			SPList userList = _getUserList();


			SPFolder productUsersFolder = _getUsersFolder(userList);
			if (productUsersFolder == null)
			{
				_createUsersFolder(userList);
				productUsersFolder = _getUsersFolder(userList);
				if (objectsCreatedBefore)
				{
					block = true;
				}
			}

			bool calSaveRequired = false;
			CalXmlRecord calXml = _getCalXml();
			if (calXml == null)
			{
				if (objectsCreatedBefore)
				{
					block = true;
				}
				calXml = CalXmlRecord.Create(_pli.ProductName);
				calSaveRequired = true;
			}

			if (block)
			{
				calXml.BLOCKED = true;
				calSaveRequired = true;
			}

			if (calSaveRequired)
			{
				CalXmlRecord.Save(calXml);
			}

            if (!objectsCreatedBefore)
            {
				_pli.CALsManagementObjectsCreated = true;

				// System must avoid to generate license causing CALsManagementObjectsCreated unexpected changes
				
				this._pli.NeedSave = true;
            }
		}

		/// <summary>
		/// Returns null when the folder is absent or the lookup throws, so callers get null instead
		/// of an exception.
		/// </summary>
		private SPFolder _getUsersFolder(SPList userList)
		{
			SPFolder productUsersFolder = null;
			try
			{
				productUsersFolder = userList.RootFolder.SubFolders[_pli.ProductName];
				if (productUsersFolder == null || !productUsersFolder.Exists)
				{
					productUsersFolder = null;
				}
			}
			catch
			{
				productUsersFolder = null;
			}
			return productUsersFolder;
		}

		/// <summary>
		/// Adds a folder item named after the product at the list root. The folder it finds or
		/// makes is not returned; the caller reads it again through _getUsersFolder.
		/// </summary>
		private void _createUsersFolder(SPList userList)
		{
			SPFolder productUsersFolder = null;
			try
			{
				productUsersFolder = userList.RootFolder.SubFolders[_pli.ProductName];
			}
			catch
			{
			}
			if (productUsersFolder == null || !productUsersFolder.Exists)
			{
				userList.ParentWeb.AllowUnsafeUpdates = true;
				SPListItem productUsersFolderItem = userList.Items.Add("", SPFileSystemObjectType.Folder, _pli.ProductName);
				productUsersFolderItem.Update();
				productUsersFolder = productUsersFolderItem.Folder;
			}
		}

		private int _getMaxUsersNumber()
		{
			return _pli.LicenseAttributes.CALs;
		}
		/// <summary>
		/// With CALs 10 this returns 15.
		/// </summary>
		private int _getMaxUsersWithExcessNumber()
		{
			// 5 - number of user to handle 15-minute load time and sporadic attempts to connect
			return _getMaxUsersNumber() + 5;
		}
		/// <summary>
		/// Counts the items in the product folder and returns 0 if the query fails.
		/// </summary>
		private int _getActualUsersNumber(SPList userList, SPFolder productUsersFolder)
		{
            SPQuery countQuery = new SPQuery();
            countQuery.Folder = productUsersFolder;
            try
            {
                int usersNumber = userList.GetItems(countQuery).Count;
                return usersNumber;
            }
            catch
            {
                return 0;
            }
        }

		private void _sendEMail()
		{
			string subject = LocalizationHelper.GetLocalizedString("clientlicensing_calmanagement_mailsubject");
			string body = String.Format(LocalizationHelper.GetLocalizedString("clientlicensing_calmanagement_mailbody"), _pli.ProductName);
			AdminMailer.SendToAdministrator(subject, body);
		}

		/// <summary>
		/// Returns null for an empty folder as well as for a failure, so callers must check for
		/// null.
		/// </summary>
		private SPListItemCollection _getUsersItems(SPList userList, SPFolder productUsersFolder)
		{
			SPQuery countQuery = new SPQuery();
			countQuery.Folder = productUsersFolder;
			SPListItemCollection row = userList.GetItems(countQuery);
			try
			{
				if (row.Count > 0)
				{
					return row;
				}
				else
				{
					return null;
				}
			}
			catch
			{
				return null;
			}
		}

		/// <summary>
		/// SecurityElement.Escape encodes XML characters such as &lt;, &amp; and ' in the user name
		/// so it cannot break the CAML. The first match is returned, or null if there is none.
		/// </summary>
		private SPListItem _getUserItem(string username, SPList userList, SPFolder productUsersFolder)
		{
			string caml = "<Where><Eq><FieldRef Name='" + _userListUserField + "' /><Value Type='Text'>" + System.Security.SecurityElement.Escape(username) + "</Value></Eq></Where>";
			SPQuery query = new SPQuery();
			query.Query = caml;
			query.Folder = productUsersFolder;
			SPListItemCollection row = userList.GetItems(query);
			try
			{
				if (row.Count > 0)
				{
					return row[0];
				}
			}
			catch
			{
			}

			return null;
		}

		/// <summary>
		/// Task avoiding circumventing the restriction of not deleteing some User List items.
		/// </summary>
		/// <param name="usersToRemove">Users to remove from User List. May be null</param>
		private void _updateAndVerifyUserList(List<string> usersToRemove)
		{
			// A licence with zero or negative CALs skips verification altogether.
			if (_pli.LicenseAttributes.CALs <= 0)
			{
				return;
			}

			bool shouldBeBlocked = false;

			SPList userList = _getUserList();
			SPFolder usersFolder = _getUsersFolder(userList);
			int userListCount = _getActualUsersNumber(userList, usersFolder);
			CalXmlRecord calXml = _getCalXml();
			// A stored CalNumber above the current item count means items disappeared since the
			// last recorded count.
			if (calXml.CalNumber > userListCount)
			{
				shouldBeBlocked = true;
			}

			SPListItemCollection usersItems = _getUsersItems(userList, usersFolder);
			if (usersItems != null)
			{
				foreach (SPListItem userItem in usersItems)
				{
					// An item whose stored hash matches none of the three forms marks the list as
					// tampered.
					if (userItem[_userListHashField] as string != _createHash(userItem, HashType.Update) && userItem[_userListHashField] as string != _createHash(userItem, HashType.Delete) && userItem[_userListHashField] as string != _createHash(userItem, HashType.New))
					{
						shouldBeBlocked = true;
					}
				}
			}

			// The record, including BLOCKED, is saved before the exception below, so the block
			// persists.
			calXml.DateOfLastVerification = DateTime.Now;
			if (shouldBeBlocked)
			{
				calXml.BLOCKED = true;
			}
			if (!shouldBeBlocked)
			{
				if (usersToRemove != null)
				{
					// With 8 items and 2 users to remove, CalNumber becomes 6, the count expected
					// once they are deleted.
					calXml.CalNumber = userListCount - usersToRemove.Count;
				}
				else
				{
					calXml.CalNumber = userListCount;
				}
			}
			if (usersToRemove != null)
			{
				// CanRemoveUsers loads the saved record, so it sees the previous edit date, not
				// the one just set. Throwing here skips the Save.
				calXml.DateOfLastUserListEdit = DateTime.Now;
				if (!CanRemoveUsers())
				{
					throw new Exception("Cannot remove users. Changes were made in the last 24 hours.");
				}
			}
			CalXmlRecord.Save(calXml);

			if (shouldBeBlocked)
			{
				throw new Exception("Unauthorized modification of CAL data detected. Product BLOCKED.");
			}

			SPListItem newUserItem;
			if (usersToRemove != null)
			{
				// Each listed user gets the Delete hash; on update, OnUpdatingEventReceiver
				// deletes an item whose incoming hash matches that form. Update failures are
				// swallowed.
				foreach (string username in usersToRemove)
				{
					newUserItem = _getUserItem(username, userList, usersFolder);
					newUserItem[_userListHashField] = _createHash(newUserItem, HashType.Delete);
					try
					{
						newUserItem.Update();
					}
					catch
					{
					}
				}
			}

		}

		/// <summary>
		/// Returns null when no record exists for the product; _createAndLoadSupportObjects treats
		/// that as missing.
		/// </summary>
		private CalXmlRecord _getCalXml()
		{
			return CalXmlRecord.Load(_pli.ProductName);
		}

		#endregion

	}
}
