/*
 * Caches objects on disk with binary serialization, storing each one in a new GUID-named .bin file
 * under TaxonomyLoader.SerializedFilesPath. NamesWithGuids maps a key derived from the source path
 * to that GUID. The map is kept as XML in NamesWithGuids.xml: the constructor loads it, and each
 * successful Serialize rewrites it. Serialize and Deserialize both build their key with
 * GetFileNameForSerialize, so they must be given the same fileName and partPathTaxonomies to find
 * each other's entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Serialization;

namespace TaxonomyReader
{
    public class SerializeDeserialize
    {
        public const string TaxonomiesNameFolder = "Taxonomies";
        private const string NamesWithGuidsFileName = "NamesWithGuids.xml";

        public SerializableDictionary<string, Guid> NamesWithGuids { get; set; }

        /// <summary>
        /// Loads the existing name-to-GUID map if its file is present. Otherwise the map starts
        /// empty, so every Deserialize returns null until something has been serialized.
        /// </summary>
        public SerializeDeserialize()
        {
            if (File.Exists(GetNamesWithGuidsFilePath()))
            {
                XmlSerializer xml = new XmlSerializer(typeof(SerializableDictionary<string, Guid>));
                using (FileStream fs = new FileStream(GetNamesWithGuidsFilePath(), FileMode.Open))
                {
                    NamesWithGuids = xml.Deserialize(fs) as SerializableDictionary<string, Guid>;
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
            // A null object is ignored, which leaves any earlier cached entry untouched.
            if (obj == null)
                return;

            if (!Directory.Exists(TaxonomyLoader.SerializedFilesPath))
                Directory.CreateDirectory(TaxonomyLoader.SerializedFilesPath);

            Stream stream = null;
            try
            {
                // The new file is written in full before the old entry is removed, so a failure
                // while writing leaves the previous cache entry in place.
                Guid guid = Guid.NewGuid();
                stream = File.Open(Path.Combine(TaxonomyLoader.SerializedFilesPath, guid + ".bin"), FileMode.Create);
                BinaryFormatter formatter = new BinaryFormatter();

                formatter.Serialize(stream, obj);
                stream.Close();

                string fileNameForSerialize = GetFileNameForSerialize(fileName, partPathTaxonomies);
                // Serializing the same key again deletes the older .bin file and swaps in the new
                // GUID, so each key points at a single file.
                if (NamesWithGuids.Keys.Contains(fileNameForSerialize))
                {
                    File.Delete(Path.Combine(TaxonomyLoader.SerializedFilesPath, NamesWithGuids[fileNameForSerialize] + ".bin"));
                    NamesWithGuids.Remove(fileNameForSerialize);
                }

                NamesWithGuids.Add(fileNameForSerialize, guid);

                // The map is saved right away so that the XML file stays in step with the .bin
                // files.
                SaveGuidAndNameToFile();
            }
            catch
            {
                if (stream != null)
                    stream.Close();
                throw;
            }
        }

        public object Deserialize(string fileName, string partPathTaxonomies)
        {
            if (!Directory.Exists(TaxonomyLoader.SerializedFilesPath))
                Directory.CreateDirectory(TaxonomyLoader.SerializedFilesPath);

            string fileNameForSerialize = GetFileNameForSerialize(fileName, partPathTaxonomies);

            // Returns null when the key was never cached. If the mapped file is missing, File.Open
            // throws and the exception is passed on.
            if (!NamesWithGuids.ContainsKey(fileNameForSerialize))
                return null;

            object obj = null;
            Stream stream = null;
            try
            {
                stream = File.Open(Path.Combine(TaxonomyLoader.SerializedFilesPath, NamesWithGuids[fileNameForSerialize] + ".bin"), FileMode.Open);
                BinaryFormatter formatter = new BinaryFormatter();

                obj = formatter.Deserialize(stream);
                stream.Close();
            }
            catch
            {
                if (stream != null)
                    stream.Close();
                throw;
            }
            return obj;
        }

        /// <summary>
        /// Turns a full path into a key: the text after partPathTaxonomies, with doubled
        /// backslashes collapsed and backslashes replaced by '^'. For C:\data\Taxonomies\a\b.xsd
        /// with partPathTaxonomies Taxonomies, index is 8, Substring(18) gives \a\b.xsd, and the
        /// key is ^a^b.xsd.
        /// </summary>
        private static string GetFileNameForSerialize(string fileName, string partPathTaxonomies)
        {
            int index = fileName.IndexOf(partPathTaxonomies);

            // A leading double backslash becomes a single one after Replace, which shifts the text
            // left by one, so index is lowered to match. For \\srv\Taxonomies\x.xsd, index 6
            // becomes 5, and the key is ^x.xsd.
            if (fileName.StartsWith("\\\\"))
                index--;

            return fileName.Replace("\\\\", "\\").Substring(index + partPathTaxonomies.Length).Replace('\\','^');
        }

        /// <summary>
        /// Overwrites NamesWithGuids.xml with the current map.
        /// </summary>
        public void SaveGuidAndNameToFile()
        {
            XmlSerializer xml = new XmlSerializer(typeof(SerializableDictionary<string, Guid>));
            using (FileStream fs = new FileStream(GetNamesWithGuidsFilePath(), FileMode.Create, FileAccess.Write))
            {
                xml.Serialize(fs, NamesWithGuids);
            }
        }
    }
}
