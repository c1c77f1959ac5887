/*
 * Keeps an encrypted, farm-wide list of up to five workflow associations and answers whether a
 * given association is on it. Each association is identified by four GUIDs: site, web, list and
 * workflow base. The public methods load the list from a persisted object in the local SharePoint
 * farm, decrypt it, parse it into WBWorkflowPath entries and drop any entry that no longer
 * resolves to an existing association. AddWorkflow and Update then write the pruned list back.
 * Entries are stored as four slash-separated GUIDs joined by semicolons, and the whole string is
 * encrypted with Rijndael under a password and salts generated from fixed seeds. CheckLicense does
 * not use this list; it asks the licensing library instead.
 */
using System;
using System.Text;
using System.Web;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.IO;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Microsoft.SharePoint;
using Sysabex.Utilities.Licensing.ClientLicensing;

namespace Sysabex.WorkBox.Common {
    public static class WBLicense {
        private static string DATA_OBJECT_NAME = "dpwbdata";
        /// <summary>
        /// Fixed ID under which the persisted object is both looked up and created; reads and
        /// writes must use the same value or the stored list is not found.
        /// </summary>
        private static Guid DATA_OBJECT_GUID = new Guid("d8b6412a-78a6-4f01-92ec-b7c04bd8996d");
        /// <summary>
        /// Farm-level persisted object holding the Base64, encrypted path string; the [Persisted]
        /// field is what SharePoint stores when Update is called on the object.
        /// </summary>
        public class WBLicenseData : SPPersistedObject {
            [Persisted]
            public string WBDataString = string.Empty;

            /// <summary>
            /// Parameterless constructor, which SharePoint needs to rebuild persisted objects when
            /// they are read back.
            /// </summary>
            public WBLicenseData() { }
            public WBLicenseData(string name, SPPersistedObject parent, Guid guid)
                : base(name, parent, guid) { }

        }

        /// <summary>
        /// Returns only the licensing library's result for the "WorkBox" product.
        /// </summary>
        public static bool CheckLicense() {
            var correctLicense = ClientLicensingTool.IsValid("WorkBox");
            return correctLicense;
        }

        /// <summary>
        /// True only if the four GUIDs match an entry that still exists. LoadLicenseData has
        /// already dropped entries whose site, web, list or association is gone, so those no longer
        /// count.
        /// </summary>
        public static bool IsWorkflowRunnable(Guid siteGuid, Guid webGuid, Guid listGuid, Guid baseGuid) {
            var paths = LoadLicenseData();
            foreach (var path in paths) {
                if (path.Compare(siteGuid, webGuid, listGuid, baseGuid)) {
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Loads and re-saves the list, which persists the removal of entries that failed to parse
        /// or no longer exist. Returns how many remain, from 0 to 5.
        /// </summary>
        public static int Update() {
            var paths = LoadLicenseData();
            SaveLicenseData(paths);
            return paths.Count;
        }



        /// <summary>
        /// Returns true if the path is already stored or was just added, and false when it is new
        /// and five entries are already stored. Every branch saves, so pruned entries leave storage
        /// even when nothing is added. For example, with five live entries stored, a sixth distinct
        /// path returns false and the list is unchanged.
        /// </summary>
        public static bool AddWorkflow(Guid siteGuid, Guid webGuid, Guid listGuid, Guid baseGuid) {
            var paths = LoadLicenseData();
            var needToAdd = true;
            foreach (var path in paths) {
                if (path.Compare(siteGuid, webGuid, listGuid, baseGuid)) {
                    needToAdd = false;
                }
            }
            if (needToAdd) {
                if (paths.Count >= 5) {
                    SaveLicenseData(paths);
                    return false;
                }
                else {
                    var path = new WBWorkflowPath(siteGuid, webGuid, listGuid, baseGuid);
                    paths.Add(path);
                    SaveLicenseData(paths);
                    return true;
                }

            }
            else {
                SaveLicenseData(paths);
                return true;
            }
        }




        /// <summary>
        /// Splits the decrypted string on ';', ignoring empty parts, and examines at most the first
        /// five parts. A part is skipped if it fails to parse as four GUIDs or if its association
        /// no longer exists. Empty storage, or storage that cannot be decrypted, yields an empty
        /// list.
        /// </summary>
        private static List<WBWorkflowPath> LoadLicenseData() {
            var data = GetWorkBoxHashDataForStringSite();
            var paths = data.Split(new string[] { ";" }, StringSplitOptions.RemoveEmptyEntries);
            var ret = new List<WBWorkflowPath>();
            int i = 0;
            // Parts beyond the fifth are never read, so the next save drops them from storage.
            var length = 5;
            if (paths.Length < length)
                length = paths.Length;
            for (i = 0; i < length; i++) {
                var item = paths[i];
                var ok = false;
                WBWorkflowPath path = null;
                try {
                    path = new WBWorkflowPath(item);
                    ok = true;
                }
                catch {
                    ok = false;
                }
                if (ok && path != null && path.Exist()) {
                    ret.Add(path);
                }
            }
            return ret;
        }

        /// <summary>
        /// Joins entries with ';' and no trailing separator, so two entries give "s/w/l/b;s/w/l/b".
        /// An empty list saves an empty string, which is still encrypted.
        /// </summary>
        private static void SaveLicenseData(List<WBWorkflowPath> paths) {
            var str = string.Empty;
            for (int i = 0; i < paths.Count; i++) {
                str += paths[i].GetDataString();
                if (i < paths.Count - 1) {
                    str += ";";
                }
            }
            SetWorkBoxHashDataForStringSite(str);


        }

        /// <summary>
        /// A missing object, a failed cast, a failed read or a failed decryption each produce an
        /// empty string instead of an exception, and that empty string reads as "no paths".
        /// </summary>
        private static string GetWorkBoxHashDataForStringSite() {
            var data = string.Empty;
            var farm = SPFarm.Local;
            WBLicenseData licenseData = null;
            try {
                licenseData = (WBLicenseData)farm.GetObject(DATA_OBJECT_GUID);
            }
            catch {
            }
            if (licenseData == null) {
                return data;
            }
            try {
                data = licenseData.WBDataString;
            }
            catch {
                data = string.Empty;
            }
            try {
                data = WBCoding.Decrypt(data, WBCoding.CreatePass(13, 77));
            }
            catch {
                data = string.Empty;
            }
            return data;
        }

        /// <summary>
        /// Creates the persisted object under the farm on the first save, and Update commits it.
        /// Unlike the read path, exceptions from encryption or Update are not caught here.
        /// </summary>
        private static void SetWorkBoxHashDataForStringSite(string data) {
            data = WBCoding.Encrypt(data, WBCoding.CreatePass(13, 77));
            var farm = SPFarm.Local;
            WBLicenseData licenseData = null;
            try {
                licenseData = (WBLicenseData)farm.GetObject(DATA_OBJECT_GUID);
            }
            catch {
            }
            if (licenseData == null) {
                licenseData = new WBLicenseData("WBLicenseDataObject", farm, DATA_OBJECT_GUID);
            }
            licenseData.WBDataString = data;
            licenseData.Update();
        }

        /// <summary>
        /// One registered association. GetDataString produces the text form that the string
        /// constructor parses back.
        /// </summary>
        public sealed class WBWorkflowPath {
            public Guid SiteId;
            public Guid WebId;
            public Guid ListId;
            public Guid BaseId;

            /// <summary>
            /// Needs at least four '/'-separated GUID strings. Fewer parts, a malformed GUID or a
            /// null string throw, and LoadLicenseData catches the exception.
            /// </summary>
            public WBWorkflowPath(string dataString) {
                var path = dataString.Split(new string[] { "/" }, StringSplitOptions.RemoveEmptyEntries);
                SiteId = new Guid(path[0]);
                WebId = new Guid(path[1]);
                ListId = new Guid(path[2]);
                BaseId = new Guid(path[3]);
            }

            public WBWorkflowPath(Guid siteGuid, Guid webGuid, Guid listGuid, Guid baseGuid) {
                SiteId = siteGuid;
                WebId = webGuid;
                ListId = listGuid;
                BaseId = baseGuid;

            }

            /// <summary>
            /// Under elevated privileges, opens the site and web by ID, gets the list and looks for
            /// an association with BaseId. Any exception while resolving them, such as a deleted
            /// site, web or list, makes the method return false.
            /// </summary>
            public bool Exist() {
                SPSecurity.CodeToRunElevated elevatedAction = null;
                {
                    var retVal = false;
                    try {
                        if (elevatedAction == null) {
                            // The delegate captures retVal, so the value it sets is the one
                            // returned after RunWithElevatedPrivileges completes.
                            elevatedAction = new SPSecurity.CodeToRunElevated(delegate() {

                                using (SPSite site = new SPSite(SiteId)) {
                                    site.AllowUnsafeUpdates = true;
                                    using (SPWeb web = site.AllWebs[WebId]) {
                                        web.AllowUnsafeUpdates = true;

                                        SPList list = web.Lists[ListId];
                                        SPWorkflowAssociation wf = list.WorkflowAssociations.GetAssociationByBaseID(BaseId);

                                        if (wf != null) {
                                            retVal = true;

                                        }
                                        web.AllowUnsafeUpdates = false;
                                    }
                                    site.AllowUnsafeUpdates = false;
                                }


                            });
                        }

                        SPSecurity.RunWithElevatedPrivileges(elevatedAction);
                    }
                    catch { return false; }
                    return retVal; ;
                }
            }

            public string GetDataString() {
                return SiteId.ToString() + "/" + WebId.ToString() + "/" + ListId.ToString() + "/" + BaseId.ToString();
            }

            /// <summary>
            /// All four GUIDs must match, so the same workflow on another list counts as a
            /// different entry.
            /// </summary>
            public bool Compare(Guid siteGuid, Guid webGuid, Guid listGuid, Guid baseGuid) {
                if (!SiteId.Equals(siteGuid)) {
                    return false;
                }
                if (!WebId.Equals(webGuid)) {
                    return false;
                }
                if (!ListId.Equals(listGuid)) {
                    return false;
                }
                if (!BaseId.Equals(baseGuid)) {
                    return false;
                }
                return true;
            }
        }


        public sealed class WBLicenseException : Exception {
            public WBLicenseException() {
            }
            public WBLicenseException(string message) : base(message) { }
        }

        /// <summary>
        /// Password-based Rijndael encryption. The key and the IV are each derived with PBKDF2 from
        /// the same password but with different generated salts. Encrypt and Decrypt must therefore
        /// use identical parameters to round-trip.
        /// </summary>
        private sealed class WBCoding {
            /// <summary>
            /// Builds a password that depends only on its inputs: character i is 30 +
            /// (219*seed*i/3) % 256, using integer arithmetic. A length or seed below 1 is raised
            /// to 1.
            /// </summary>
            public static string CreatePass(int length, int seed) {
                char[] pass;

                if (length >= 1) {
                    pass = new char[length];
                }
                else {
                    pass = new char[1];
                }

                if (seed <= 0) {
                    seed = 1;
                }

                for (int i = 0; i < pass.Length; i++) {
                    pass[i] = (char)(30 + 219 * seed * i / 3 % 256);
                }


                var cPass = new StringBuilder();
                return cPass.Append(pass).ToString();
            }


            /// <summary>
            /// Byte i is 100*seed*i/13, and the cast keeps only the low 8 bits. A length or seed
            /// below 1 is raised to 1, and the same inputs always give the same salt.
            /// </summary>
            private static byte[] CreateSalt(int length, int seed) {

                byte[] salt;

                if (length >= 1) {
                    salt = new byte[length];
                }
                else {
                    salt = new byte[1];
                }

                if (seed <= 0) {
                    seed = 1;
                }

                for (int i = 0; i < salt.Length; i++) {
                    int nb = 100 * seed * i / 13;
                    salt[i] = (byte)nb;

                }
                return salt;
            }




            /// <summary>
            /// Derives a 32-byte key from pass and a fixed 16-byte salt; the IV must equal the one
            /// used to encrypt. Closing the CryptoStream processes the final block and its padding,
            /// so a wrong key or corrupted data throws at that point.
            /// </summary>
            private static byte[] DecryptInternal(byte[] content, string pass, byte[] IV) {
                var decryptStream = new MemoryStream();
                var rijndael = Rijndael.Create();
                rijndael.IV = IV;
                var pdb = new Rfc2898DeriveBytes(pass, CreateSalt(16, 5));
                rijndael.Key = pdb.GetBytes(32);
                var toStream = new CryptoStream(decryptStream, rijndael.CreateDecryptor(), CryptoStreamMode.Write);

                toStream.Write(content, 0, content.Length);
                toStream.Close();
                var decryptedData = decryptStream.ToArray();
                return decryptedData;
            }


            /// <summary>
            /// Uses the same key derivation as DecryptInternal. Close must run before ToArray so
            /// that the padded last block is written.
            /// </summary>
            private static byte[] EncryptInternal(byte[] content, string pass, byte[] IV) {
                var encryStream = new MemoryStream();
                var rijndael = Rijndael.Create();
                rijndael.IV = IV;
                var pdb = new Rfc2898DeriveBytes(pass, CreateSalt(16, 5));
                rijndael.Key = pdb.GetBytes(32);
                var toStream = new CryptoStream(encryStream, rijndael.CreateEncryptor(), CryptoStreamMode.Write);

                toStream.Write(content, 0, content.Length);
                toStream.Close();
                var encryptedData = encryStream.ToArray();
                return encryptedData;
            }

            /// <summary>
            /// Encodes text as UTF-16 and derives a 16-byte IV from pass with a second salt, then
            /// encrypts and returns Base64. The IV is not stored with the data; Decrypt recomputes
            /// it from the same inputs.
            /// </summary>
            public static string Encrypt(string text, string pass) {
                byte[] encryptedData = null;
                byte[] content = System.Text.Encoding.Unicode.GetBytes(text);


                var pdb = new Rfc2898DeriveBytes(pass, CreateSalt(18, 11));
                encryptedData = EncryptInternal(content, pass, pdb.GetBytes(16));

                return System.Convert.ToBase64String(encryptedData);
            }

            /// <summary>
            /// Reverses Encrypt. Invalid Base64 or a failed decryption throws, and
            /// GetWorkBoxHashDataForStringSite turns that into an empty string.
            /// </summary>
            public static string Decrypt(string encryptedText, string pass) {
                byte[] decryptedData = null;
                byte[] content = System.Convert.FromBase64String(encryptedText);
                var pdb = new Rfc2898DeriveBytes(pass, CreateSalt(18, 11));
                decryptedData = DecryptInternal(content, pass, pdb.GetBytes(16));

                return System.Text.Encoding.Unicode.GetString(decryptedData);

            }


        }






    }


}
