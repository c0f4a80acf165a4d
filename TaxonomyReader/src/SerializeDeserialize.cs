/*
 * Caches objects on disk with binary serialization, one file per object named by a fresh Guid in
 * TaxonomyLoader.SerializedFilesPath. An XML index file maps a key derived from the source file
 * path to that Guid; the constructor loads it and Serialize rewrites it after every store.
 * Serialize replaces any earlier file for the same key, and Deserialize looks the key up and reads
 * the file back. Both derive keys through GetFileNameForSerialize, so a path must contain the same
 * partPathTaxonomies fragment when storing and when loading.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TaxonomyReader;

namespace TaxonomyReader
{
    public class SerializeDeserialize
    {
        public const string TaxonomiesNameFolder = "Taxonomies";

        const string NamesWithGuidsFileName = "NamesWithGuids.xml";
        public SerializableDictionary<string, Guid> NamesWithGuids { get; set; }

        /// <summary>
        /// When the index file is absent the cache starts empty; the directory itself is created
        /// only by Serialize or Deserialize.
        /// </summary>
        public SerializeDeserialize()
        {
            if (File.Exists(GetNamesWithGuidsFilePath()))
            {
                XmlSerializer dicSer = new XmlSerializer(typeof(SerializableDictionary<string, Guid>));

                using (FileStream inFile = new FileStream(GetNamesWithGuidsFilePath(), FileMode.Open))
                {
                    NamesWithGuids = (SerializableDictionary<string, Guid>)dicSer.Deserialize(inFile);
                }
            }
            else
            {
                NamesWithGuids = new SerializableDictionary<string, Guid>();
            }
        }

        private static string GetNamesWithGuidsFilePath()
        {
            return Path.Combine(TaxonomyLoader.SerializedFilesPath, NamesWithGuidsFileName);
        }

        public void Serialize(string fileName, object obj, string partPathTaxonomies)
        {
            if (obj == null)
            {
                return;
            }

            if (!Directory.Exists(TaxonomyLoader.SerializedFilesPath))
            {
                Directory.CreateDirectory(TaxonomyLoader.SerializedFilesPath);
            }

            Stream stream = null;

            try
            {
                Guid Guid = Guid.NewGuid();

                //create and open new file
                stream = File.Open(Path.Combine(TaxonomyLoader.SerializedFilesPath, Guid.ToString() + ".bin"), FileMode.Create);

                //initialize binaryformatter
                BinaryFormatter binaryFormatter = new BinaryFormatter();

                // The object is written in full to the new file before the index is touched, so a
                // failure here leaves the previous entry and its file in place.
                binaryFormatter.Serialize(stream, obj);
                stream.Close();

                string key = GetFileNameForSerialize(fileName, partPathTaxonomies);

                //check if key exists add/update the guid
                if (NamesWithGuids.Keys.Contains(key))
                {
                    //delete file
                    File.Delete(Path.Combine(TaxonomyLoader.SerializedFilesPath, NamesWithGuids[key].ToString() + ".bin"));

                    //Remove from dictionary
                    NamesWithGuids.Remove(key);
                }

                //add new.
                NamesWithGuids.Add(key, Guid);

                // Runs after the old file is deleted and the new Guid added, so the saved index
                // points at the latest file for each key.
                SaveGuidAndNameToFile();

            }
            catch
            {
                if (stream != null)
                {
                    stream.Close();
                }

                throw;
            }
        }

        public object Deserialize(string fileName, string partPathTaxonomies)
        {
            if (!Directory.Exists(TaxonomyLoader.SerializedFilesPath))
            {
                Directory.CreateDirectory(TaxonomyLoader.SerializedFilesPath);
            }

            string key = GetFileNameForSerialize(fileName, partPathTaxonomies);

            //Check if exists
            if (!NamesWithGuids.ContainsKey(key))
            {
                // An unknown key yields null rather than an exception; a known key whose file is
                // gone makes File.Open throw FileNotFoundException, which is rethrown.
                return null;
            }

            object obj = null;
            Stream stream = null;

            try
            {
                stream = File.Open(Path.Combine(TaxonomyLoader.SerializedFilesPath, NamesWithGuids[key].ToString() + ".bin"), FileMode.Open);
                BinaryFormatter binaryFormatter = new BinaryFormatter();
                obj = binaryFormatter.Deserialize(stream);
                stream.Close();
            }
            catch
            {
                if (stream != null)
                {
                    stream.Close();
                }

                throw;
            }

            return obj;
        }

        /// <summary>
        /// The key is the part of fileName after the first case-sensitive match of
        /// partPathTaxonomies, with backslashes turned into ^; fileName must contain that fragment.
        /// For C:\x\Taxonomies\a\b.xsd and Taxonomies, the match is at 5, Substring(15) leaves
        /// \a\b.xsd and the key is ^a^b.xsd. For \\srv\Taxonomies\a.xsd the leading \\ collapses to
        /// \, shortening the string by one, so the match at 6 becomes 5 and Substring(15) again
        /// gives ^a.xsd.
        /// </summary>
        private static string GetFileNameForSerialize(string fileName, string partPathTaxonomies)
        {
            string key;

            int index = fileName.IndexOf(partPathTaxonomies);

            if (fileName.StartsWith(@"\\"))
            {
                index--;
            }

            key = fileName.Replace(@"\\", @"\").Substring(index + partPathTaxonomies.Length).Replace('\\', '^');
            return key;
        }

        /// <summary>
        /// Rewrites the whole index file from the in-memory dictionary; the directory must already
        /// exist.
        /// </summary>
        public void SaveGuidAndNameToFile()
        {
            XmlSerializer dicSerGuidFilesWRD = new XmlSerializer(typeof(SerializableDictionary<string, Guid>));
            using (FileStream outFile = new FileStream(GetNamesWithGuidsFilePath(), FileMode.Create, FileAccess.Write))
            {
                dicSerGuidFilesWRD.Serialize(outFile, NamesWithGuids);
            }
        }
    }
}
