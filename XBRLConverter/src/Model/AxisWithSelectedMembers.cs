/*
 * Saves and loads a list of axes with their chosen member names as XML, kept in a Config folder
 * next to the running assembly. LoadItem also accepts a web address; it downloads the file into
 * that folder first and then reads the local copy. Any failure while loading is shown in a message
 * box, and an empty list is returned instead of an exception being thrown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows;
using System.Xml;
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    [Serializable]
    public class AxisWithSelectedMembers
    {
        /// <summary>
        /// XmlSerializer needs this public parameterless constructor, and it gives each new item an
        /// empty Members list instead of null.
        /// </summary>
        public AxisWithSelectedMembers()
        {
            Members = new List<string>();
        }

        public string AxisId { get; set; }

        public List<string> Members { get; set; }

        public static void SaveItems(List<AxisWithSelectedMembers> itm, string fileName)
        {
            var execName = Assembly.GetExecutingAssembly().Location;
            // The Config folder is created on first use, so a save works on a fresh install.
            var configDir = Path.Combine(Path.GetDirectoryName(execName), "Config");
            if (!Directory.Exists(configDir))
                Directory.CreateDirectory(configDir);
            var itemPath = Path.Combine(configDir, fileName);

            var ser = new XmlSerializer(typeof(List<AxisWithSelectedMembers>));
            // FileMode.Create overwrites any existing file that has the same name.
            using (var writer = new FileStream(itemPath, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(writer, itm);
            }
        }

        public static List<AxisWithSelectedMembers> LoadItem(string fileName)
        {
            var items = new List<AxisWithSelectedMembers>();
            try
            {
                // Any name whose first three letters are HTT, in any case, is treated as a web
                // address. A name shorter than three characters makes Substring throw, which ends
                // in the message box.
                if (fileName.Substring(0, 3).ToUpper() == "HTT")
                {
                    var proxy = WebRequest.DefaultWebProxy;
                    // The system default proxy is given the current user's credentials for the
                    // download.
                    proxy.Credentials = CredentialCache.DefaultCredentials;
                    var client = new WebClient { Proxy = proxy };

                    var execName = Assembly.GetExecutingAssembly().Location;
                    var configDir = Path.Combine(Path.GetDirectoryName(execName), "Config");
                    if (!Directory.Exists(configDir))
                        Directory.CreateDirectory(configDir);
                    // The local copy takes the last segment after '/'. For example, an address
                    // ending in /list/axes.xml is saved as Config/axes.xml, replacing any earlier
                    // copy.
                    var localName = fileName.Split('/').Last();
                    var localPath = Path.Combine(configDir, localName);
                    client.DownloadFile(fileName, localPath);
                    fileName = localPath;
                }

                if (File.Exists(fileName))
                {
                    var ser = new XmlSerializer(typeof(List<AxisWithSelectedMembers>));
                    using (var stream = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                    {
                        XmlReader rd = XmlReader.Create(stream);
                        items = (List<AxisWithSelectedMembers>)ser.Deserialize(rd);
                    }
                }
                else
                {
                    // A missing file gives an empty list, not an error.
                    return items;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Не смог загрузить файл {0} ; Ошибка : {1}", fileName, ex),
                                "Ошибка", MessageBoxButton.OK, MessageBoxImage.Error);
            }
            // After a failure this is still the empty list created at the start.
            return items;
        }
    }
}
