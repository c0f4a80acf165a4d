/*
 * Update settings that are read from and written to an XML file next to the running assembly with
 * XmlSerializer. LoadObj returns null when the file does not exist. Otherwise it returns the
 * deserialized object and remembers its file name, so a later SaveObj writes back to the same
 * file. Only the public read-write properties travel through the XML; the private file name is
 * never stored in it.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;

namespace XBRLConverter.Model
{
    public class ConfigUpdateProg
    {
        private int _ver;
        private string _arhiv;
        /// <summary>
        /// Private, so XmlSerializer neither writes nor reads it; only LoadObj sets it, after
        /// deserializing.
        /// </summary>
        private string _nameConf = "";
        private System.Nullable<System.DateTime> _dateAutoUpdate;


        private bool _isLoadForDate;
        private bool _isUpdateNow;
        private bool _flagDeleteAllSerialized;

        private bool _isAutoUpdateTaxonom;
        private bool _isAutoUpdateProgramm;

        private string _urlFileTaxonomForAutoUpdate;
        private string _urlFileTaxonomForLocalUpdate;
        private string _urlFileProgrammInfoForAutoUpdate;
        private string _urlFileProgrammInfoForLocalUpdate;

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to build the object.
        /// </summary>
        public ConfigUpdateProg()
        { 
            
        }
        /// <summary>
        /// Loads from the default file name, configUpdateProg.xml.
        /// </summary>
        public static ConfigUpdateProg LoadObj()
        {
            return ConfigUpdateProg.LoadObj("configUpdateProg.xml");
        }

        public static ConfigUpdateProg LoadObj(string name)
        {

            var execName = Assembly.GetExecutingAssembly().Location;
            // The name is joined to the assembly's folder, so it can be a plain file name or a
            // path relative to that folder.
            var itemPath = Path.Combine(Path.GetDirectoryName(execName), name);

            ConfigUpdateProg itm = null;

            if (File.Exists(itemPath))
            {
                var ser = new XmlSerializer(typeof(ConfigUpdateProg));
                using (var stream = new FileStream(itemPath, FileMode.Open, FileAccess.Read))
                {
                    XmlReader rd = XmlReader.Create(stream);
                    itm = (ConfigUpdateProg)ser.Deserialize(rd);
                    // Set after Deserialize because the serializer leaves private fields
                    // untouched; without this, SaveObj would not know which file to overwrite.
                    itm._nameConf = name;
                }
            }
            return itm;
        }

        public void SaveObj()
        {
            var execName = Assembly.GetExecutingAssembly().Location;
            // Uses the name remembered by LoadObj, so an object read from a custom file is saved
            // back to that same file.
            var itemPath = Path.Combine(Path.GetDirectoryName(execName), this._nameConf);

            

            var ser = new XmlSerializer(typeof(ConfigUpdateProg));
            // FileMode.Create replaces the whole file, so every public property is written again
            // from the current object.
            using (var writer = new FileStream(itemPath, FileMode.Create, FileAccess.Write))
            {
                ser.Serialize(writer, this);
            }
        }

        /// <summary>
        /// Each public property from here on has a getter and a setter, which makes it an element
        /// in the XML file.
        /// </summary>
        public int Ver
        {
            get { return _ver; }
            set { _ver = value; }
        }

        public string Arhiv
        {
            get { return _arhiv; }
            set { _arhiv = value; }
        }



        /// <summary>
        /// Nullable, so the setting can hold no date at all.
        /// </summary>
        public System.Nullable<System.DateTime> DateAutoUpdate
        {
            get { return _dateAutoUpdate; }
            set { _dateAutoUpdate = value; }
        }

        public bool IsLoadForDate
        {
            get { return _isLoadForDate; }
            set { _isLoadForDate = value; }
        }

        public bool IsUpdateNow
        {
            get { return _isUpdateNow; }
            set { _isUpdateNow = value; }
        }

        public  bool FlagDeleteAllSerialized
        {
            get { return _flagDeleteAllSerialized; }
            set { _flagDeleteAllSerialized = value; }
        }

        public bool IsAutoUpdateTaxonom
        {
            get { return _isAutoUpdateTaxonom; }
            set { _isAutoUpdateTaxonom = value; }
        }

        public bool IsAutoUpdateProgramm
        {
            get { return _isAutoUpdateProgramm; }
            set { _isAutoUpdateProgramm = value; }
        }

        public string UrlFileTaxonomForAutoUpdate
        {
            get { return _urlFileTaxonomForAutoUpdate; }
            set { _urlFileTaxonomForAutoUpdate = value; }
        }

        public string UrlFileTaxonomForLocalUpdate
        {
            get { return _urlFileTaxonomForLocalUpdate; }
            set { _urlFileTaxonomForLocalUpdate = value; }
        }

        public string UrlFileProgrammInfoForAutoUpdate
        {
            get { return _urlFileProgrammInfoForAutoUpdate; }
            set { _urlFileProgrammInfoForAutoUpdate = value; }
        }

        public string UrlFileProgrammInfoForLocalUpdate
        {
            get { return _urlFileProgrammInfoForLocalUpdate; }
            set { _urlFileProgrammInfoForLocalUpdate = value; }
        }
    }
}
