/*
 * Stores and reads per-entry-point filter settings as XML files in a Config folder beside the
 * running assembly, with one subfolder per version. Default filters are lists of EPInfo records
 * that hold dictionaries of DomainInfo lists. Custom filters are lists of EPCustomInfo records
 * that hold dictionaries of AxisFilter lists, and both kinds are matched by Id. Save methods read
 * the whole file, replace or append the matching record, and rewrite it, letting exceptions
 * propagate. Load methods log exceptions and return empty collections. A temporary custom filter
 * file, named in application settings, can be promoted over the user's custom filter or deleted.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Reflection;
using XBRLConverter.Model;
using Logger = XBRLConverter.Log.Logger;

namespace XBRLConverter.Helpers
{
    public static class FilterHelper
    {
        public static void SaveDefaultFilter(SerializableDictionary<string, List<DomainInfo>> filter, string version, string fileName, string Id)
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            // For version "2.1" the folder is the exe's folder plus Config\2.1, and the backslash
            // separator is hard-coded. The folder is created first so that the later
            // FileMode.Create write does not fail on a missing directory.
            string directory = Path.Combine(Path.GetDirectoryName(exePath), "Config\\" + version);
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);
            string PathNameFile = Path.Combine(directory, fileName);

            // Read errors are not caught here, so an unreadable file makes this throw before
            // anything is rewritten. Find takes the first entry with a matching Id, and later
            // duplicates are left as they are.
            List<EPInfo> list = new List<EPInfo>();
            if (File.Exists(PathNameFile))
            {
                XmlSerializer reader = new XmlSerializer(typeof(List<EPInfo>));
                using (FileStream fs = new FileStream(PathNameFile, FileMode.Open, FileAccess.Read))
                {
                    list = (List<EPInfo>)reader.Deserialize(fs);
                }
            }
            EPInfo ep = list.Find(x => x.Id == Id);

            if (ep != null)
                ep.AcisList = filter;
            else
                list.Add(new EPInfo { Id = Id, AcisList = filter });

            // FileMode.Create truncates an existing file, so the list written here, with its
            // updated or added record, replaces the file's whole previous contents.
            XmlSerializer serializer = new XmlSerializer(typeof(List<EPInfo>));
            using (FileStream fs = new FileStream(PathNameFile, FileMode.Create, FileAccess.Write))
            {
                serializer.Serialize(fs, list);
            }
        }

        /// <summary>
        /// Promotes the temporary custom filter file to be the user's custom filter file for this
        /// version.
        /// </summary>
        public static void ReplaceCustomFilterByTmpFile(string version)
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            string directory = Path.Combine(Path.GetDirectoryName(exePath), "Config\\" + version);
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

            string userFilterFileName = XBRLConverter.Properties.Settings.Default.CustomFilterFileName;
            string tmpFilterFileName = XBRLConverter.Properties.Settings.Default.CustomTmpFilterFileName;

            string userFilterFilePath = Path.Combine(directory, userFilterFileName);
            string tmpFilterFilePath = Path.Combine(directory, tmpFilterFileName);

            // The target is deleted first because File.Copy without an overwrite flag throws when
            // the destination exists. If there is no temporary file, the user filter is still
            // deleted, leaving no custom filter at all. The temporary file is kept either way and
            // is removed only by RemoveTmpCustomFilter.
            if (File.Exists(userFilterFilePath))
               File.Delete(userFilterFilePath);

            if (File.Exists(tmpFilterFilePath))
                File.Copy(tmpFilterFilePath, userFilterFilePath);
        }

        /// <summary>
        /// Deletes the temporary custom filter file if it exists; the version folder is created
        /// even though at most a delete follows.
        /// </summary>
        public static void RemoveTmpCustomFilter(string version)
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            string directory = Path.Combine(Path.GetDirectoryName(exePath), "Config\\" + version);
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

            string tmpFilterFileName = XBRLConverter.Properties.Settings.Default.CustomTmpFilterFileName;

            string tmpFilterFilePath = Path.Combine(directory, tmpFilterFileName);

            if (File.Exists(tmpFilterFilePath))
                File.Delete(tmpFilterFilePath);
        }

        /// <summary>
        /// As in the default filter save, read errors are not caught here, so an unreadable file
        /// makes this throw before anything is rewritten.
        /// </summary>
        public static void SaveCustomFilter(SerializableDictionary<string, List<AxisFilter>> filter, string version, string epID, string fileName)
        {
            string exePath = Assembly.GetExecutingAssembly().Location;
            string directory = Path.Combine(Path.GetDirectoryName(exePath), "Config\\" + version);
            if (!Directory.Exists(directory)) Directory.CreateDirectory(directory);

            string PathNameFile = Path.Combine(directory, fileName);

            List<EPCustomInfo> epCustomList = new List<EPCustomInfo>();
            if (File.Exists(PathNameFile))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<EPCustomInfo>));
                using (FileStream fs = new FileStream(PathNameFile, FileMode.Open))
                {
                    epCustomList = (List<EPCustomInfo>)serializer.Deserialize(fs);
                }
            }

            // Matching works as in the default save: the first record with this Id gets the new
            // dictionary, and otherwise a new record is appended.
            EPCustomInfo epCustom = epCustomList.Find(e => e.Id == epID);
            if (epCustom != null)
                epCustom.DocumentList = filter;
            else
                epCustomList.Add(new EPCustomInfo {Id = epID, DocumentList = filter});

            XmlSerializer epCustomserializer = new XmlSerializer(typeof(List<EPCustomInfo>));
            using (FileStream fs = new FileStream(PathNameFile, FileMode.Create, FileAccess.Write))
            {
                epCustomserializer.Serialize(fs, epCustomList);
            }
        }

        /// <summary>
        /// Returns the dictionary stored for epName. It returns a new empty dictionary when the
        /// file, the entry or its AcisList is missing, or when loading throws.
        /// </summary>
        public static SerializableDictionary<string, List<DomainInfo>> LoadEntryPointDefaultFilter(string epName, string version, string fileName)
        {
            SerializableDictionary<string, List<DomainInfo>> filter = new SerializableDictionary<string, List<DomainInfo>>();

            try
            {
                string exePath = Assembly.GetExecutingAssembly().Location;
                string directory = Path.Combine(Path.GetDirectoryName(exePath), "Config\\" + version);
                // This full path is passed to LoadDefaultFilter, which combines it with the folder
                // again. Path.Combine returns its second argument unchanged when that argument is
                // rooted, and the assembly location is a full path, so the same file is read.
                fileName = Path.Combine(directory, fileName);

                List<EPInfo> list = LoadDefaultFilter(version, fileName);
                EPInfo ep = list.Find(x => x.Id == epName);

                if (ep != null)
                    return ep.AcisList != null ? ep.AcisList : filter;

            }
            catch (Exception e)
            {
                // LoadDefaultFilter catches and logs its own read errors, so this catch only sees
                // errors raised outside that call.
                Logger.Log.Error("Ошибка при загрузке фильтра по умолчанию: " + e.Message);
            }

            return filter;
        }
        
        /// <summary>
        /// Unlike the default loader, this reads the file itself and returns the found record's
        /// DocumentList as stored, without substituting an empty dictionary when it is null.
        /// </summary>
        public static SerializableDictionary<string, List<AxisFilter>> LoadEntryPointCustomFilter(string version, string epId, string fileName)
        {
            SerializableDictionary<string, List<AxisFilter>> filter = new SerializableDictionary<string, List<AxisFilter>>();

            try
            {
                string exePath = Assembly.GetExecutingAssembly().Location;
                string directory = Path.Combine(Path.GetDirectoryName(exePath), "Config\\" + version);
                fileName = Path.Combine(directory, fileName);

                if (File.Exists(fileName))
                {
                    List<EPCustomInfo> list;
                    XmlSerializer serializer = new XmlSerializer(typeof(List<EPCustomInfo>));
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        list = (List<EPCustomInfo>)serializer.Deserialize(fs);
                    }

                    EPCustomInfo epInfo = list.Find(e => e.Id == epId);
                    if (epInfo != null)
                    {
                        filter = epInfo.DocumentList;
                    }
                }
                else
                {
                    // A missing file gives an empty dictionary without logging anything.
                    return filter;
                }
            }
            catch (Exception e)
            {
                // On a read or parse error, the empty dictionary created at the start is returned,
                // because filter is reassigned only after a successful lookup.
                Logger.Log.Error("Ошибка при загрузке пользовательского фильтра: " + e.Message);
            }

            return filter;
        }

        /// <summary>
        /// Reads the whole default filter file for a version as a list of EPInfo records. A missing
        /// file, or any error while reading, gives an empty list, so callers can tell those cases
        /// apart from a file with no records only through the logged message.
        /// </summary>
        public static List<EPInfo> LoadDefaultFilter(string version, string fileName)
        {
            List<EPInfo> filter = new List<EPInfo>();

            try
            {
                string exePath = Assembly.GetExecutingAssembly().Location;
                string directory = Path.Combine(Path.GetDirectoryName(exePath), "Config\\" + version);
                fileName = Path.Combine(directory, fileName);

                if (File.Exists(fileName))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(List<EPInfo>));
                    using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        // filter is replaced only if Deserialize returns, so a parse failure
                        // leaves the empty list to be returned after logging.
                        filter = (List<EPInfo>)serializer.Deserialize(fs);
                    }
                }
                else
                {
                    return filter;
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("Ошибка при загрузке фильтра по умолчанию: " + e.Message);
            }

            return filter;
        }
    }
}
