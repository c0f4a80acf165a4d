/*
 * Reads a schema file into an XmlSchemaSet, compiles it, and indexes each global element that has
 * both an id and a name as a Concept. The constructor reads and compiles first, then calls
 * ReadSchemaRootNode and ReadConcepts in that order. ReadSchemaRootNode creates the Concepts list
 * that ReadConcepts fills. Concepts can then be found by a hash of namespace and name, by plain
 * name or id, and by qualified name through the DTS-wide ConceptByQname dictionary. A schema error
 * during reading or compiling clears the DTS load flags and is rethrown as XbrlException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Linq;
using log4net;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Taxonomy
{
    /// <summary>
    /// Тип таксономии - схема
    /// Таксономии состоят из: 
    /// 1. Схемы:
    /// Схема XML — файл, содержащий следующие объявления XML элементов: 
    /// определение нового типа элемента (xsd:complexType или xsd:simpleType), 
    /// новый атрибут (xsd:attribute), 
    /// или группу элементов-определений, атрибутов (xsd:attributeGroup).
    /// 2. Связных файлов:
    /// Совокупность схемы и взаимосвязанных с ней файлов &mdash; таксономия. 
    /// Таксономии задают тип элементов, используемых в экземплярах XBRL. 
    /// Файлы с таксономиями разрабатываются в соответствии со спецификацией XBRL,
    /// </summary>

    public class TaxonomySchema : XbrlDocument, ITaxonomySchema
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        #region Properties

        internal XElement SchemaRootNode { get; private set; }
        public IndexedList<Concept> Concepts { get; private set; }

        private XmlSchema xmlSchema;
        public XmlSchema XmlSchema { get { return xmlSchema; } }
        private XmlSchemaSet xmlSchemaSet;
        public XmlSchemaSet XmlSchemaSet { get { return xmlSchemaSet; } }
        /// <summary>
        /// Warnings are ignored. Errors whose message contains the text "has already been declared"
        /// are also ignored, and compilation continues. Any other error is thrown out of Compile
        /// and reaches the XmlSchemaException catch in the constructor.
        /// </summary>
        private static void xmlSchemaSet_ValidationEventHandler(object sender, ValidationEventArgs e)
        {
            if (e.Severity == XmlSeverityType.Error && !e.Exception.Message.Contains("has already been declared"))
                throw e.Exception;
        }

        /// <summary>
        /// Starts true. The constructor's error path clears the DTS flag of the same name, not this
        /// one.
        /// </summary>
        private bool _validatedSchema = true;
        public bool ValidatedSchema
        {
            get
            {
                return _validatedSchema;
            }

            set
            {
                _validatedSchema = value;
            }
        }

        // Словари Концептов      
        protected SortedDictionary<string, Concept> _conceptById;
        /// <summary>
        /// Both dictionaries keep the first concept added for a key. The name dictionary is keyed
        /// by the local name alone, so two concepts with the same name in different namespaces
        /// share one entry.
        /// </summary>
        protected SortedDictionary<string, Concept> _conceptByName;

        #endregion // Properties
        
        /// <summary>
        /// The order matters: read, compile, and only then index. ReadConcepts walks the set's
        /// GlobalElements, which are filled only by Compile.
        /// </summary>
        public TaxonomySchema(DTS dtsSchema, string SchemaFilename, string baseUri, string Base, XmlUrlResolver resolver)
            : base(dtsSchema, SchemaFilename, baseUri, Base, resolver)
        {
            try
            {
                var readerSettings = new XmlReaderSettings();
                readerSettings.DtdProcessing = DtdProcessing.Parse;
                // With no resolver on the reader, DTDs are parsed but no external resource is
                // fetched while the file is read. Imports and includes are resolved later by the
                // schema set.
                readerSettings.XmlResolver = null;
                var reader = XmlReader.Create(this.PathFile, readerSettings);
                xmlSchema = XmlSchema.Read(reader, null);

                xmlSchemaSet = new XmlSchemaSet();
                xmlSchemaSet.ValidationEventHandler += xmlSchemaSet_ValidationEventHandler;
                // A null resolver leaves the set's own resolver in place.
                if (resolver != null) xmlSchemaSet.XmlResolver = resolver;

                _conceptById = new SortedDictionary<string, Concept>();
                _conceptByName = new SortedDictionary<string, Concept>();

                // UPA checking is turned off, so content models that fail Unique Particle
                // Attribution still compile.
                xmlSchemaSet.CompilationSettings = new XmlSchemaCompilationSettings
                {
                    EnableUpaCheck = false
                };

                xmlSchemaSet.Add(xmlSchema);
                // Compile resolves imports and includes and fills GlobalElements and GlobalTypes.
                // Errors arrive through xmlSchemaSet_ValidationEventHandler.
                xmlSchemaSet.Compile();
            }
            catch (XmlSchemaException ex)
            {
                log.Debug("Ошибка валидации в схеме:" + SchemaFilename, new XbrlException(ex.Message, ex));
                log.Error("Ошибка валидации в схеме:" + SchemaFilename + ": " + ex.Message);
                // A schema error clears both DTS flags. The network failure below clears only
                // SchemaLoadedWithoutMistakes.
                Dts.ValidatedSchema = false;
                Dts.SchemaLoadedWithoutMistakes = false;
                throw new XbrlException(ex.Message.ToString(), ex);
            }
            catch (System.Net.WebException ex)
            {
                // The resolver raises this exception when a schema location cannot be fetched over
                // the network.
                log.Debug("Ошибка валидации в схеме:" + SchemaFilename, new XbrlException(ex.Message, ex));
                log.Error("Ошибка валидации в схеме:" + SchemaFilename, new XbrlException(ex.Message, ex));
                Dts.SchemaLoadedWithoutMistakes = false;
                throw new XbrlException(ex.Message.ToString(), ex);
            }

            ReadSchemaRootNode();
            ReadConcepts();
        }

        public Concept GetConceptByName(string ns, string name)
        {
            // The key must equal the NameIndexable value under which the concept was added by
            // AddByName. Checking first matters because GetItemByName throws on a missing key.
            int key = GetNameHashCode(ns, name);
            if (!Concepts.ContainsKeyByName(key))
            {
                return null;
            }
            return Concepts.GetItemByName(key);
        }

        public Concept GetConceptByName(string name)
        {
            Concept concept = null;

            // A missing name gives null. A null name makes SortedDictionary throw
            // ArgumentNullException.
            _conceptByName.TryGetValue(name, out concept);

            return concept;
        }

        public int GetNameHashCode(string ns, string name)
        {
            // Null parts count as 0 and the arithmetic wraps on overflow. For example, null name
            // and null namespace give (1*51+0)*51+0 = 2601.
            return (1 * 51 + ((name != null) ? name.GetHashCode() : 0)) * 51 + ((ns != null) ? ns.GetHashCode() : 0);
        }

        public virtual Concept GetConceptByID(string id)
        {
            Concept concept = null;

            _conceptById.TryGetValue(id, out concept);

            return concept;
        }

        private void ReadSchemaRootNode()
        {
            // Concepts is created here rather than in the constructor, so ReadConcepts must run
            // after this method.
            this.Concepts = new IndexedList<Concept>();
            this.SchemaRootNode = this.ThisXDocument.Root;
            // A file without a root element is rejected with a message taken from the assembly
            // resources.
            if (SchemaRootNode == null)
            {
                var msg = new StringBuilder();
                string msgFormat = AssemblyResources.GetName("SchemaFileCandidateDoesNotContainSchemaRootNode");
                msg.AppendFormat(msgFormat, this.PathFile);
                log.Error("Validation error on schema:", new XbrlException(msg.ToString()));
                throw new XbrlException(msg.ToString());
            }

            // получение атрибутов корневого узла схемы
            this.TargetNamespace = (string)this.SchemaRootNode.Attribute("targetNamespace") ?? string.Empty;
        }

        private void ReadConcepts()
        {
            // Читаем концепты
            foreach (System.Collections.DictionaryEntry entry in this.xmlSchemaSet.GlobalElements)
            {
                // GlobalElements holds every global element of the compiled set, including those
                // from imported schemas.
                XmlSchemaElement element = entry.Value as XmlSchemaElement;
                Concept concept = new Concept(this, element);
                // Elements without an id or without a name are left out of every index.
                if (!string.IsNullOrEmpty(concept.Id) && !string.IsNullOrEmpty(concept.Name))
                {
                    // AddById and AddByName each silently skip a key that is already present. Both
                    // calls also offer the concept to the string lookup, which keeps only the
                    // first copy.
                    this.Concepts.AddById(concept);
                    this.Concepts.AddByName(concept);

                    // Дополнительные запрашиваемые словари
                    if (!this.Dts.ConceptByQname.Keys.Contains(concept.Qname))
                    {
                        // ConceptByQname belongs to the DTS and is shared by all its schemas. The
                        // first schema to register a qualified name keeps it.
                        this.Dts.ConceptByQname.Add(concept.Qname, concept);
                    }
                    if (!string.IsNullOrEmpty(concept.Id) && !this._conceptById.ContainsKey(concept.Id))
                    {
                        this._conceptById.Add(concept.Id, concept);
                    }
                    if (!string.IsNullOrEmpty(concept.Name) && !this._conceptByName.ContainsKey(concept.Name))
                    {
                        this._conceptByName.Add(concept.Name, concept);
                    }
                }
            }
        }

        internal XmlSchemaType GetXmlSchemaType(XmlQualifiedName ItemTypeValue)
        {
            // This is a linear scan over all global types of the compiled set. It returns null
            // when no type has the requested qualified name.
            foreach (System.Collections.DictionaryEntry entry in this.xmlSchemaSet.GlobalTypes)
            {
                XmlSchemaType type = entry.Value as XmlSchemaType;
                if (type.QualifiedName.Equals(ItemTypeValue))
                    return type;
            }
            return null;
        }

        internal Concept LocateConcept(Locator locator)
        {
            // локатор всегда содержит ссылку на ресурс концепт
            Concept concept = null;
            // The href id is URL-decoded before lookup, so "a%5Fb" matches the id "a_b". A missing
            // id gives null.
            _conceptById.TryGetValue(System.Web.HttpUtility.UrlDecode(locator.HrefResourceId), out concept);
            return concept;
        }
    }
}
