using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.ComponentModel;
using System.IO;
using CommunityToolkit.Mvvm.DependencyInjection;
using XbrlConverter.Model;
using XbrlConverter.Services;

namespace XbrlConverter.Config
{
    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    [XmlRootAttribute(Namespace = "", IsNullable = false)]
    public class Taxonomies
    {
        private TaxonomiesTaxonomyDescription[] taxonomyDescriptionsField;
        private uint actualVersionField;
        private bool autoUpdateField;
        private string urlField;
        [XmlArrayItemAttribute("TaxonomyDescription", IsNullable = false)]
        public TaxonomiesTaxonomyDescription[] TaxonomyDescriptions
        {
            get
            {
                return this.taxonomyDescriptionsField;
            }
            set
            {
                this.taxonomyDescriptionsField = value;
            }
        }

        [XmlAttribute()]
        public uint ActualVersion
        {
            get
            {
                return this.actualVersionField;
            }
            set
            {
                this.actualVersionField = value;
            }
        }

        [XmlAttribute()]
        public bool AutoUpdate
        {
            get
            {
                return this.autoUpdateField;
            }
            set
            {
                this.autoUpdateField = value;
            }
        }

        [XmlAttribute()]
        public string Url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }
    }

    [GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DesignerCategoryAttribute("code")]
    [XmlTypeAttribute(AnonymousType = true)]
    public class TaxonomiesTaxonomyDescription
    {
        private int versionField;

        private System.DateTime dateBeginField;

        private System.DateTime dateEndField;

        private string commentsField;

        private string userCommentsField;
        
        private string archiveField;

        private bool actualField;

        private bool completeField;


        [XmlAttribute()]
        public int Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }

        [XmlAttribute(DataType = "date")]
        public System.DateTime DateBegin
        {
            get
            {
                return this.dateBeginField;
            }
            set
            {
                this.dateBeginField = value;
            }
        }

        [XmlAttribute(DataType = "date")]
        public System.DateTime DateEnd
        {
            get
            {
                return this.dateEndField;
            }
            set
            {
                this.dateEndField = value;
            }
        }

        [XmlAttribute()]
        public string Comments
        {
            get
            {
                return this.commentsField;
            }
            set
            {
                this.commentsField = value;
            }
        }

        [XmlAttribute()]
        public string UserComments
        {
            get
            {
                return this.userCommentsField;
            }
            set
            {
                this.userCommentsField = value;
            }
        }

        [XmlAttribute()]
        public string Archive
        {
            get
            {
                return this.archiveField;
            }
            set
            {
                this.archiveField = value;
            }
        }

        [XmlAttribute()]
        public bool Actual
        {
            get
            {
                return this.actualField;
            }
            set
            {
                this.actualField = value;
            }
        }

        [XmlAttribute()]
        public bool Complete
        {
            get
            {
                return this.completeField;
            }
            set
            {
                this.completeField = value;
            }
        }
    }
    /// <summary>
    /// Класс конфигурации данных о версиях таксономий, выполнен по паттерну Singleton.
    /// </summary>
    class TaxonomiesConfig
    {
        private static TaxonomiesConfig _instance;
        private Taxonomies _taxonomies;
        private IPathService _path = Ioc.Default.GetService<IPathService>();

        private readonly string _fileName;

        private TaxonomiesConfig()
        {
            String path = _fileName = Path.Combine(_path.TaxonomyFolderPath, Ioc.Default.GetService<IConfigurationService>().GetConfigurationValue("TaxonomyConfigFileName", "Taxonomies.xml"));
            try
            {
                XmlSerializer xmlserializer = new XmlSerializer(typeof(Taxonomies));

                Directory.CreateDirectory(_path.TaxonomyFolderPath);
                using (FileStream fs = new FileStream(path, FileMode.OpenOrCreate))
                {
                    // A file just created is empty: no version is registered yet.
                    _taxonomies = fs.Length == 0 ? new Taxonomies() : (Taxonomies)xmlserializer.Deserialize(fs);
                }
            }
            catch (Exception e)
            {
                throw new Exception("Ошибка при чтении файла конфигурации таксономий: " + path + " " + e.Message);
            }
        }


        public Taxonomies Taxonomies => _taxonomies;

        /// <summary>
        /// Writes the registry back to its file.
        /// </summary>
        public void Save()
        {
            using (FileStream fs = new FileStream(_fileName, FileMode.Create))
                new XmlSerializer(typeof(Taxonomies)).Serialize(fs, _taxonomies);
        }

        /// <summary>
        /// A version counts as installed when its entry point list is in place (taxonomy folder or zip).
        /// </summary>
        public bool TaxonomyIsLoaded(TaxonomiesTaxonomyDescription description)
        {
            try
            {
                using (ZipStreamExt zse = new ZipStreamExt())
                    return zse.Open(Path.Combine(_path.GetPathToTaxonomy(description.Version.ToString()), "META-INF/entry_point.xml")) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static TaxonomiesConfig Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new TaxonomiesConfig();
                return _instance;
            }
        }
    }
}
