/*
 * Lists an FTP directory through FtpWebRequest and splits the entries into files and folders.
 * GetFileAndFolderNames sends NLST to get the bare names. GetFolderIndexes sends LIST and records
 * the line positions whose detail text marks a directory. GetFileNames and GetFolderNames then
 * match the two results by position. Each public call makes two separate requests, so the split is
 * only correct when both listings return the same entries in the same order. The single-argument
 * overloads pass a null credential, which leaves the request's default credentials in place.
 */
using System.IO;
using System.Net;
using System.Collections.Generic;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Serialization;
using System.Workflow.ComponentModel.Design;
using System.Linq;
using System;

namespace Sysabex.WorkBox.Activities
{
    internal static class FtpDirectoryReader
    {
        /// <summary>
        /// Get all names in an FTP directory, include file and directory
        /// </summary>
        public static List<string> GetFileAndFolderNames(string path)
        {
            return GetFileAndFolderNames(path, null);
        }

        /// <summary>
        /// Reads the NLST reply one name per line until ReadLine returns null, so an empty
        /// directory gives an empty list. A failed request surfaces as an exception from
        /// GetResponse, not as an empty result.
        /// </summary>
        public static List<string> GetFileAndFolderNames(string path, ICredentials credential)
        {
            List<string> stringList = new List<string>();
            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(path);
            if (credential != null)
                ftpWebRequest.Credentials = credential;

            ftpWebRequest.Method = "NLST";

            using (FtpWebResponse ftpWebResponse = (FtpWebResponse)ftpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(ftpWebResponse.GetResponseStream()))
                {
                    string str = streamReader.ReadLine();
                    while (str != null)
                    {
                        stringList.Add(str);
                        str = streamReader.ReadLine();
                    }
                }
            }
            return stringList;
        }

        /// <summary>
        /// Get indexes of all from main directory file
        /// </summary>
        /// <param name="path">
        /// ftp path
        /// </param>
        /// <param name="credential">
        /// ftp credential
        /// </param>
        /// <returns>
        /// indexes of folders
        /// </returns>
        private static List<int> GetFolderIndexes(string path, ICredentials credential)
        {
            List<int> ints = new List<int>();

            FtpWebRequest ftpWebRequest = (FtpWebRequest)WebRequest.Create(path);
            if (credential != null)
                ftpWebRequest.Credentials = credential;

            ftpWebRequest.Method = "LIST";

            using (WebResponse response = ftpWebRequest.GetResponse())
            {
                using (StreamReader streamReader = new StreamReader(response.GetResponseStream()))
                {
                    string str = streamReader.ReadLine();
                    int num = 0;
                    while (str != null)
                    {
                        // A line counts as a folder when it contains "<dir>" in any letter case,
                        // as in DOS-style listings, or when it starts with "d", as in Unix
                        // permission strings such as "drwxr-xr-x".
                        if (str.ToLower().Contains("<dir>") || str.StartsWith("d", StringComparison.Ordinal))
                            ints.Add(num);
                        str = streamReader.ReadLine();
                        // num advances for every line, matched or not. It therefore stays the
                        // zero-based line position that GetFileNames and GetFolderNames use to
                        // index the NLST list.
                        ++num;
                    }
                }
            }
            return ints;
        }

        /// <summary>
        /// Get all FTP files name
        /// </summary>
        public static List<string> GetFileNames(string path)
        {
            return GetFileNames(path, null);
        }

        public static List<string> GetFileNames(string path, ICredentials credential)
        {
            List<string> all = GetFileAndFolderNames(path, credential);
            List<int> indexes = GetFolderIndexes(path, credential);
            // Removing from the last index backward keeps the earlier indexes valid. With names
            // [a, b, c, d] and folder indexes [1, 3], removing 3 and then 1 leaves [a, c].
            // Removing 1 first would shift d down to position 2.
            for (int i = indexes.Count - 1; i >= 0; i--)
            {
                int indx = indexes[i];
                all.RemoveAt(indx);
            }
            return all;
        }

        /// <summary>
        /// Get all FTP folders name
        /// </summary>
        public static List<string> GetFolderNames(string path)
        {
            return GetFolderNames(path, null);
        }

        public static List<string> GetFolderNames(string path, ICredentials credential)
        {
            List<string> all = GetFileAndFolderNames(path, credential);
            List<string> result = new List<string>();

            List<int> indexes = GetFolderIndexes(path, credential);
            foreach (var indx in indexes)
            {
                // An index past the end of the NLST list, which happens if LIST returned more
                // lines, makes this lookup throw ArgumentOutOfRangeException.
                var value = all[indx];
                result.Add(value);
            }
            return result;
        }
    }
}
