/*
 * Loads one XML document of a DTS into an XDocument and records what later code reads from it: the
 * file name, the resolved path, the root element name as document type, the root namespace,
 * xml:base and a namespace manager. The public constructor resolves the path from href and its
 * base locations, opens it through ZipStreamExt, and parses it with fixed reader settings. It
 * fills these fields in one pass. GetFileName and GetFullPath do the path work, and
 * CreateNamespaceManager can rebuild the prefix map from the root element's declarations.
 */
using System;
using System.Xml;
using System.IO;
using XbrlConverter.Assertion.Utilities;
using XbrlConverter.Assertion.Taxonomy;
using System.Xml.Linq;
using System.Xml.Schema;
using System.Reflection;
using Stream = System.IO.Stream;
namespace XbrlConverter.Assertion
{
    public class XbrlDocument
    {

        /// <summary>
        /// Owning DTS, set by either constructor and exposed read-only through Dts.
        /// </summary>
        private DTS dts;
        private XDocument thisXDocument;
        [NonSerialized]
        internal XmlNamespaceManager namespaceManager;
        protected string targetNamespace;      
        // Private Attr : (protected)

        // Abs path
        private string pathFile;      // the path name of the file
        private string fileName;
        private string docType;
        private string baseAttr;
        
        public DTS Dts
        {
            get
            {
                return dts;
            }
        }
      
        public XDocument ThisXDocument
        {
            get { return thisXDocument; }
            set { thisXDocument = value; }
        }

        public XmlNamespaceManager NamespaceManager
        {
            get { return this.namespaceManager; }
            set { this.namespaceManager = value; }
        }

        // Methodes d'accès
        public string TargetNamespace
        {
            get { return this.targetNamespace; }
            set { this.targetNamespace = value; }
        }

        // Abs path
        public string PathFile
        {
            get { return this.pathFile; }
            set { this.pathFile = value; }
        }

        // File name
        public string FileName
        {
            get { return this.fileName; }
            protected set { this.fileName = value; }
        }

        public String DocType
        {
            get { return docType; }
            set { docType = value; }
        }

        public string BaseAttr
        {
            get { return baseAttr; }
            set { baseAttr = value; }
        }

        /// <summary>
        /// Binds a document to a DTS without loading anything, so the XDocument and path fields
        /// stay null until they are set.
        /// </summary>
        internal XbrlDocument(DTS dts)
        {
            this.dts = dts;
        }

        public XbrlDocument(DTS dts, string href, string baseUri, string Base,
            XmlUrlResolver resolver)
        {
            this.dts = dts;
            this.fileName = GetFileName(href);
            // PathFile is computed before the load, so the error log below can name the file.
            this.pathFile = GetFullPath(href, baseUri, Base);
            try
            {
                // Create ereader settings
                XmlReaderSettings eReaderSettings = new XmlReaderSettings();
                // DTDs are parsed, while whitespace, processing instructions and comments are
                // dropped from the tree. With XmlResolver set to null, the reader itself resolves
                // no external resources.
                eReaderSettings.DtdProcessing = DtdProcessing.Parse;
                eReaderSettings.IgnoreWhitespace = true;
                eReaderSettings.IgnoreProcessingInstructions = true;
                eReaderSettings.IgnoreComments = true;
                eReaderSettings.XmlResolver = null;

                // The helper, stream and reader are disposed when the block ends, after
                // XDocument.Load has read the whole tree into memory.
                using (ZipStreamExt zipEx = new ZipStreamExt())
                using (Stream stream = zipEx.Open(PathFile))
                using (XmlReader reader = XmlReader.Create(stream, eReaderSettings))
                {
                    // SetLineInfo and SetBaseUri keep line positions and the base URI on the nodes
                    // of the loaded tree.
                    this.thisXDocument = XDocument.Load(reader, LoadOptions.SetLineInfo | LoadOptions.SetBaseUri);
                    // The xml:base attribute of the root element, or an empty string when that
                    // attribute is absent.
                    this.baseAttr = (string)this.thisXDocument.Root.Attribute(XNamespace.Xml + "base") ?? "";
                    this.docType = this.thisXDocument.Root.Name.LocalName;
                    // Taken from the root element's own name, not from any targetNamespace
                    // attribute.
                    this.targetNamespace = this.thisXDocument.Root.Name.NamespaceName;
                    this.namespaceManager = thisXDocument.CreateNamespaceManager();
                }
            }
            catch (System.Net.WebException webEx)
            {
                // Only WebException is caught here: it is logged with the path and rethrown as an
                // XbrlException that wraps the original. Any other exception passes through
                // unchanged.
                log.Error("Validation error on schema:" + pathFile, new XbrlException(webEx.Message, webEx));
                throw new XbrlException(webEx.Message.ToString(), webEx);
            }
        }


        public static XmlReader CloneXmlReader(XmlReader readerToClone)
        {
            // MemberwiseClone is protected on object, so reflection with NonPublic is needed to
            // reach it. The result is a shallow copy whose reference fields point at the same
            // objects as the source reader.
            MethodInfo method = readerToClone.GetType().GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            var resultreader = (XmlReader)method.Invoke(readerToClone, null);

            return resultreader;
        }
        // Get FileName
        private string GetFileName(String href)
        {
            // Prefers the last '/' and looks for '\' only when there is none, so "dir/a.xsd" and
            // "dir\a.xsd" both give "a.xsd". An href with no separator is returned whole, because
            // Substring then starts at -1 + 1.
            int laspos = href.LastIndexOf('/');
            if (laspos == -1)
            {
                laspos = href.LastIndexOf('\\');
            }
            String fileName = href.Substring(laspos + 1);
            return fileName;
        } // End GetFileName


        // GetUrlPath
        public string GetFullPath(string href, string baseUri, string Base)
        {
            // Any href that contains "http" anywhere is treated as absolute and returned
            // unchanged.
            if (href.IndexOf("http") != -1)
            {
                return href; // Absolute URL
            }

            string path;
            if (href.IndexOf(Path.DirectorySeparatorChar) == -1)
            {
                // Where the directory separator is '\', baseUri "C:\tx\main.xsd", Base "sub/x.xsd"
                // and href "a.xsd" give "C:\tx\" + "sub/" + "a.xsd". A Base with no '/'
                // contributes nothing, and a null Base throws.
                int laspos = baseUri.LastIndexOf(Path.DirectorySeparatorChar);
                if (laspos == -1)
                {
                    laspos = baseUri.LastIndexOf('/');
                }
                Base = Base.Substring(0, Base.LastIndexOf('/') + 1);
                path = baseUri.Substring(0, laspos + 1) + Base + href;
            }
            else
            {
                // An href that already contains the platform directory separator is used as given
                // and is not joined to baseUri.
                path = href;
            }
            return path;
        } // End GetUrlPath

        public void CreateNamespaceManager()
        {
            // Starts a fresh NameTable each time, replacing any manager already held. It reads
            // declarations only from the root element, not from nested elements.
            namespaceManager = new XmlNamespaceManager(new NameTable());
            foreach (XAttribute atr in thisXDocument.Root.Attributes())
            {
                if (atr.IsNamespaceDeclaration)
                {
                    string prefix = atr.Name.LocalName;
                    // A default declaration xmlns="..." has the local name "xmlns" and maps to the
                    // empty prefix, while xmlns:link maps to "link".
                    if (prefix.Equals("xmlns"))
                        prefix = String.Empty;
                    namespaceManager.AddNamespace(prefix, atr.Value);
                }
            }
        }

        // Overridden Object Methods

        public override string ToString()
        {
            return FileName;
        }

        /// <summary>
        /// Static log4net logger named after the declaring type and shared by all instances.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
