/*
 * Loads an XBRL taxonomy from local files. It starts at an entry schema, follows the schema's
 * imports recursively, and reads the presentation, definition and label linkbases that each schema
 * references, building a tree of XsdBO objects. The constructor first builds a map from URL
 * prefixes to local folders out of an XML catalog's rewriteURI entries. Every http reference is
 * then rewritten through that map and re-rooted under the taxonomies folder by way of a
 * folder/version marker. Each schema and linkbase is first looked up through SerializeDeserialize
 * by its resolved path, and is parsed and handed to Serialize only when that lookup returns null.
 * Status and progress go out through ActionDelegate and ProgressChanged, and an optional
 * BackgroundWorker is polled between files so that cancellation surfaces as an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Data;
using System.Net;
using System.IO;
using System.Web;
using System.ComponentModel;
using TaxonomyReader.Controller;

namespace TaxonomyReader
{
    /// <summary>
    /// Загрузчик и читатель таксономии
    /// </summary>
    public class TaxonomyLoader
    {
        #region Properties

        public UpdateActionTextDelegate ActionDelegate { get; set; } //экземпляр делегата, будет вызываться при нужде обновить текст ActionLabel в главном окне

        /// <summary>
        /// Папка локального каталога, в которую будут сохраняться результаты подготовки, загружаться веб-файлы и т. п.
        /// </summary>
        internal static string DownloadFilesPath { get; set; }

        /// <summary>
        /// Путь к папке проекта для сохранения сериализованных объектов
        /// </summary>
        internal static string SerializedFilesPath { get; set; }

        /// <summary>
        /// Часть пути к таксономии (папка и версия) для данной сессии
        /// </summary>
        internal static string PartPathTaxonomies { get; set; }

        /// <summary>
        /// Static like the path properties above, so it holds the version given to the most
        /// recently constructed loader and is shared by all instances.
        /// </summary>
        internal static string Version { get; set; }

        double _currentLoadTaxonomiesProgress = 0;
        /// <summary>
        /// Running total that LoadEntireTaxonomy and HandleImports add their step lengths to. The
        /// setter rounds every value to five decimals, so adding 1/3 to 0 stores 0.33333. Nothing
        /// in this class resets it, so a second load on the same instance continues from the
        /// previous total.
        /// </summary>
        public double CurrentLoadTaxonomiesProgress
        {
            get
            {
                return _currentLoadTaxonomiesProgress;
            }
            set
            {
                _currentLoadTaxonomiesProgress = Math.Round(value, 5);
            }
        }
        /// <summary>
        /// Root folder that GetActualPath places in front of the part of a path that starts at the
        /// PartPathTaxonomies marker.
        /// </summary>
        internal string _pathToTaxonomiesFolder;

        #endregion

        #region Delegates and events

        /// <summary>
        /// Arguments are a file or linkbase name, a stage, and a percentage fixed by the call site:
        /// 0 when a schema starts, 20 for each presentation linkbase, 80 for each label linkbase.
        /// </summary>
        public delegate void ProgressChangeDelegate(string file, TaxonomyReader.FileStatus status, int percentComplete);
        /// <summary>
        /// A plain public delegate field, not an event. Every call site uses ?.Invoke, so leaving
        /// it null turns this reporting off.
        /// </summary>
        public ProgressChangeDelegate ProgressChanged;

        #endregion

        #region Private members
        /// <summary>
        /// Maps a catalog uriStartString prefix to the absolute local folder built from
        /// rewritePrefix. It is filled once by SetMetaInfoList and read by
        /// ChangeHttpAddressesToLocalFromMetaInfo.
        /// </summary>
        private Dictionary<string, string> _metaInfoList = new Dictionary<string, string>();
        /// <summary>
        /// loc table of the linkbase DataSet being walked. ReadCalculationLinkbase assigns it, and
        /// the calculation, presentation and hypercube helpers filter its DefaultView, so it is
        /// state shared across those calls.
        /// </summary>
        private DataTable _mDtLoc;
        private SerializeDeserialize _mSrDr;
        /// <summary>
        /// definitionArc table that the hypercube helpers filter through its DefaultView. It must
        /// hold the arcs of the same DataSet as _mDtLoc for the label lookups to line up.
        /// </summary>
        private DataTable _mDtDefArc;
        /// <summary>
        /// Set by ReadCalculationLinkbase and read by CreateCalculationArc while that same
        /// calculation DataSet is being walked.
        /// </summary>
        private DataTable _mDtCalArc;
        /// <summary>
        /// Arc table whose parent-child arcs CreatePresentationArc follows.
        /// </summary>
        private DataTable _mDtPresArc;
        private ProxySettings _mProxyObj;
        /// <summary>
        /// Root of the tree built by LoadEntireTaxonomy. HandleImports searches from this root for
        /// schemas that are already loaded, and SerializeSearchTree uses its path, so both need
        /// LoadEntireTaxonomy to have run first.
        /// </summary>
        private XsdBO _mMainXsd;
        #endregion

        #region Constructor

        /// <summary>
        /// The static properties are overwritten on every construction. SetMetaInfoList runs while
        /// ActionDelegate is still null, so its status message is never delivered, because a caller
        /// can set the delegate only after the constructor returns.
        /// </summary>
        public TaxonomyLoader(string downloadFilesPath, string serializedFilesPath, ProxySettings proxObj, string version, string taxonomiesNameFolder, string catalogPath, string pathToTaxonomiesFolder)
        {
            ActionDelegate = null;
            DownloadFilesPath = downloadFilesPath;
            SerializedFilesPath = serializedFilesPath;

            // One SerializeDeserialize instance serves every cache lookup and write made by this
            // loader, and each call passes PartPathTaxonomies along with the path.
            _mSrDr = new SerializeDeserialize();
            // PartPathTaxonomies has the form "\folder\version\", with the system's directory
            // separator on each side. GetActualPath looks for this exact marker inside every resolved
            // path. A path that lacks it is rejected there.
            PartPathTaxonomies = ("\\" + taxonomiesNameFolder + "\\" + version + "\\").Replace('\\', Path.DirectorySeparatorChar);
            Version = version;
			
            _mProxyObj = proxObj;
            _pathToTaxonomiesFolder = pathToTaxonomiesFolder;

            // A missing catalog file leaves the URL map empty. In that case every http reference
            // later fails in ChangeHttpAddressesToLocalFromMetaInfo.
            SetMetaInfoList(version, taxonomiesNameFolder, catalogPath, pathToTaxonomiesFolder);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Message-only overload that reports with the cancel flag set to false.
        /// </summary>
        private void OnActionDelegate(string msg, double? progress = null)
        {
            OnActionDelegate(msg, false, progress);
        }
        /// <summary>
        /// Forwards to ActionDelegate with "*" as the first argument. Calls made while no delegate
        /// is set are dropped. Progress-only updates pass "*" as msg as well.
        /// </summary>
        private void OnActionDelegate(string msg, bool lCancel, double? progress = null)
        {
            if (ActionDelegate != null)
                this.ActionDelegate("*", msg, lCancel, progress);
        }

        /// <summary>
        /// Reads the catalog at pathToTaxonomiesFolder\taxonomiesNameFolder\version with
        /// catalogPath appended directly, so catalogPath must begin with a separator. Each
        /// rewriteURI entry that has both attributes adds one prefix-to-folder pair.
        /// </summary>
        private void SetMetaInfoList(string version, string taxonomiesNameFolder, string catalogPath, string pathToTaxonomiesFolder)
        {
            OnActionDelegate("Генерируются метассылки " + catalogPath);

            string pathToCatalog = (pathToTaxonomiesFolder + "\\" + taxonomiesNameFolder + "\\" +
                version + catalogPath).Replace('\\', Path.DirectorySeparatorChar);
            if (!File.Exists(pathToCatalog))
                return;

            // Only direct children of the root named rewriteURI, in any namespace, are used. Each
            // entry has its own try block, so one bad entry does not stop the others.
            foreach (var el in XDocument.Load(pathToCatalog).Root.Elements().Where(xele => xele.Name.LocalName == "rewriteURI").ToList())
            {
                try
                {
                    XAttribute attrPrefix = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "rewritePrefix");
                    if (attrPrefix != null)
                    {
                        string prefVal = attrPrefix.Value;

                        // Relative prefixes resolve against the directory that holds the catalog
                        // itself.
                        string fullVal = Path.GetDirectoryName(pathToCatalog);
                        // Each pass climbs one directory and drops the first three characters, so
                        // "../" segments are expected at the start of the prefix. Example: with
                        // the catalog in C:\t\tx\5.2\META-INF and prefix "../schemas/", one pass
                        // gives C:\t\tx\5.2 and "schemas/", which combine to C:\t\tx\5.2\schemas\.
                        while (prefVal.Contains("../"))
                        {
                            fullVal = Directory.GetParent(fullVal).FullName;
                            prefVal = prefVal.Substring(3, prefVal.Length - 3);
                        }


                        fullVal = Path.Combine(fullVal, prefVal).Replace('/', Path.DirectorySeparatorChar);


                        XAttribute attrUri = el.Attributes().FirstOrDefault(a => a.Name.LocalName == "uriStartString");
                        if (attrUri != null)
                        {
                            // Dictionary.Add throws on a repeated uriStartString and the empty
                            // catch swallows it, so the first entry for a prefix wins and later
                            // duplicates are ignored.
                            _metaInfoList.Add(attrUri.Value, fullVal);
                        }
                    }
                }
                catch
                {

                }
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Загрузить всю таксономию по её входной точке
        /// </summary>
        /// <param name="entryXSdPath"></param>
        /// <param name="loadImportComplete">Параметр loadImportComplete определяет - выполнить полную загрузку схемы или 
        /// выполнить загрузку только содержимого локальной схемы без загрузки импортированных схем</param>
        /// <returns></returns>
        public XsdBO LoadEntireTaxonomy(string entryXSdPath, bool loadImportComplete, BackgroundWorker worker, double? progressStepLen = null)
        {
            // Contains, not StartsWith, decides here. The entry path is mapped through the
            // catalog, and the call throws if no prefix matches.
            if(entryXSdPath.Contains("http"))
                entryXSdPath = ChangeHttpAddressesToLocalFromMetaInfo(entryXSdPath);

            // Example: a step of 10 becomes 5. That 5 is added after the entry schema loads, and
            // the other 5 is passed to HandleImports and split evenly over the direct imports.
            if (progressStepLen != null)
                progressStepLen = progressStepLen / 2;  //половина длины шага для основной схемы, вторая половина на импортированные

            // The entry schema is always loaded with all of its linkbases, and loadImportComplete
            // applies only to imported schemas. _mMainXsd must be assigned before imports are
            // handled, because HandleImports looks up loaded schemas starting from it.
            _mMainXsd = LoadTaxonomy(entryXSdPath, true, worker);
            if (progressStepLen != null)
            {
                CurrentLoadTaxonomiesProgress += progressStepLen.Value;
                // Progress-only update: "*" as the message plus the new total.
                OnActionDelegate("*", CurrentLoadTaxonomiesProgress);
            }
            if (_mMainXsd.Imports != null)
                HandleImports(_mMainXsd, loadImportComplete, worker, progressStepLen);

            return _mMainXsd;
        }

        /// <summary>
        /// Проверяет, была ли уже загружена данная схема.
        /// </summary>
        /// <param name="xsdName"></param>
        /// <returns></returns>
        private XsdBO CheckTaxonomyLoaded(string xsdName, XsdBO xsd)
        {
            // Each lookup starts with a fresh visited set.
            return CheckTaxonomyLoaded(xsdName, xsd, new HashSet<XsdBO>());
        }

        /// <summary>
        /// Searches the schema tree, visiting each schema once so that import cycles end.
        /// </summary>
        private XsdBO CheckTaxonomyLoaded(string xsdName, XsdBO xsd, HashSet<XsdBO> visited)
        {
            // HashSet.Add returns false for a schema already seen in this search. That ends the
            // walk at import cycles and at schemas reachable by two routes.
            if (!visited.Add(xsd))
                return null;
            // Matches on the bare file name stored in XsdName, so two schemas with the same file
            // name in different folders count as one.
            if (xsd.XsdName == xsdName)
                return xsd;

            if (xsd.ImportedXsds != null)
            {
                foreach (XsdBO item in xsd.ImportedXsds)
                {
                    // Depth-first, so the first match in import order is returned.
                    XsdBO res = CheckTaxonomyLoaded(xsdName, item, visited);
                    if (res != null)
                        return res;
                }
            }

            return null;
        }

        /// <summary>
        /// Обработать импорты
        /// </summary>
        public void HandleImports(XsdBO xsd, bool loadImportComplete, BackgroundWorker worker, double? stepLen = null)
        {
            // A schema with no Imports list adds no progress, even when stepLen is given.
            if (xsd.Imports == null)
                return;

            int countImp = xsd.Imports.Count;
            int step = 0;
            double partStepLen = 0;
            // Each direct import gets an equal share. Example: stepLen 5 with 4 imports gives 1.25
            // per import.
            if (stepLen != null)
                partStepLen = stepLen.Value / countImp;

            foreach (ImportBO item in xsd.Imports)
            {
                // Cancellation is checked once per import, before any work on it.
                StopLoadingIfUserCanceled(worker);
                // Imports of the six listed XBRL and XLink namespaces are skipped, compared in
                // lower case. They get no ImportedXsds entry and count only toward the catch-up
                // progress after the loop.
                if (item.Namespace.ToLower() != "http://www.xbrl.org/2003/linkbase" &&
                   item.Namespace.ToLower() != "http://www.xbrl.org/2003/instance" &&
                   item.Namespace.ToLower() != "http://xbrl.org/2005/xbrldt" &&
                   item.Namespace.ToLower() != "http://www.xbrl.org/2003/xlink" &&
                   item.Namespace.ToLower() != "http://www.w3.org/1999/xlink" &&
                   item.Namespace.ToLower() != "http://www.xbrl.org/2006/ref")
                {
                    // The name is the last path segment after backslashes are turned into slashes,
                    // so "../ep/a.xsd" gives "a.xsd". It is both the status text and the key for
                    // CheckTaxonomyLoaded.
                    string[] importParts = item.SchemaLocation.Replace('\\', '/').Split('/');
                    string importName = importParts[importParts.Length - 1];

                    //вывести в статус бар текущую загружаемую схему
                    OnActionDelegate(importName);

                    // The lookup that follows searches the whole tree loaded so far from
                    // _mMainXsd. A schema imported from several places is therefore loaded once
                    // and shared by reference.
                    XsdBO xbo = null;

                    //проверяем _mMainXsd.Imports, есть ли эта схема, и если есть, то зацеплять ее. А если нет, то новый загрузчик таксономий
                    xbo = CheckTaxonomyLoaded(importName, _mMainXsd);
                    bool isTaxonomyLoaded = false;

                    if (xbo == null)
                    {
                        try
                        {
                            // The schema location is resolved against the import's ActualPath
                            // through GetPathForFile. Any failure propagates and ends the whole
                            // load.
                            xbo = LoadTaxonomy(GetPathForFile(item.ActualPath, item.SchemaLocation), loadImportComplete, worker);
                        }
                        catch
                        {
                            throw;
                        }
                    }
                    else
                        isTaxonomyLoaded = true;

                    if (xsd.ImportedXsds == null)
                        xsd.ImportedXsds = new List<XsdBO>();

                    // An error flag on the imported schema is copied up one level, to the schema
                    // that imports it.
                    if (xbo != null && xbo.HasError)
                        xsd.HasError = true;

                    // A schema found already loaded is attached but not recursed into, because its
                    // imports were handled when it was first loaded. This also stops import cycles
                    // from recursing forever. Nested calls pass no stepLen, so only the top
                    // level's direct imports move the progress total.
                    if (xbo != null)
                    {
                        xsd.ImportedXsds.Add(xbo);
                        //If this instance was already loaded, skip loading the imports
                        if (!isTaxonomyLoaded)
                            HandleImports(xbo, loadImportComplete, worker);
                    }

                    if (stepLen.HasValue)
                    {
                        step++;
                        CurrentLoadTaxonomiesProgress += partStepLen;
                        OnActionDelegate("*", CurrentLoadTaxonomiesProgress);
                    }
                }
            }

            //увеличить процентаж загрузки в случае, если были ещё элементы Import где нет http
            if (stepLen != null && step < countImp)
            {
                // Skipped namespace imports did not advance step, so their shares are added here
                // in one go. Example: share 1.25 with 4 imports and one skipped gives 3.75 in the
                // loop plus 1.25 here, 5 in total.
                CurrentLoadTaxonomiesProgress += partStepLen * (countImp - step);
                OnActionDelegate("*", CurrentLoadTaxonomiesProgress);
            }
        }

        /// <summary>
        /// A null worker disables cancellation. A pending cancellation throws
        /// XbrlTaxonomyReaderException, and cache entries already written by Serialize stay on
        /// disk. Inside ReadTaxonomySchema and the Read*Linkbase methods this exception is caught
        /// and wrapped again, so callers see it there as the inner exception.
        /// </summary>
        private static void StopLoadingIfUserCanceled(BackgroundWorker worker)
        {
            if (worker != null)
            {
                if (worker.CancellationPending)
                {
                    throw new XbrlTaxonomyReaderException("Загрузка была прервана");
                }
            }
        }

        /// <summary>
        /// Загрузить таксономию по пути к Schema
        /// </summary>
        /// <param name="actualPath"></param>
        /// <returns></returns>
        public XsdBO LoadTaxonomy(string actualPath, bool loadAllLinkBases, BackgroundWorker worker)
        {
            // Created up front so that the catch blocks can record errors on it. A successful
            // parse or cache read replaces it.
            XsdBO xsd = new XsdBO();
            try
            {
                //Get the main xsd
                string[] importSp = actualPath.Split('\\');
                if (importSp.Length == 1)
                    importSp = actualPath.Split('/');

                if (actualPath.StartsWith("http"))
                {
                    importSp = actualPath.Split('/');
                }

                string xsdName = importSp[importSp.Length - 1];

                // Status text and ProgressChanged report the path as given, before resolution.
                OnActionDelegate(xsdName);

                ProgressChanged?.Invoke(
                    actualPath,
                    FileStatus.Reading,
                    0);

                // Decodes the path, maps http through the catalog, and re-roots it under the
                // taxonomies folder. Throws if the resulting file does not exist.
                string xsdPath = GetActualPath(actualPath);
                // The resolved local path is the cache key, and a null result means the schema
                // must be parsed.
                object descXsd = _mSrDr.Deserialize(xsdPath, PartPathTaxonomies);

                StopLoadingIfUserCanceled(worker);

                if (descXsd == null)
                {
                    // XsdName and ActualSchemaPath are set before Serialize, so a cached copy
                    // already carries them. ActualSchemaPath is still set again on a cache hit.
                    xsd = ReadTaxonomySchema(xsdPath, actualPath, worker);
                    xsd.ActualSchemaPath = xsdPath;
                    xsd.XsdName = xsdName;
                    // Stores the result under the same resolved path that the lookup above used.
                    _mSrDr.Serialize(xsdPath, xsd, PartPathTaxonomies);
                }
                else
                {
                    xsd = (XsdBO)descXsd;
                    xsd.ActualSchemaPath = GetActualPath(actualPath);
                }

                List<string> refCalPathsList = new List<string>();
                List<string> presPathsList = new List<string>();
                List<string> definationPathsList = new List<string>();
                List<string> labelPathsList = new List<string>();
                List<string> refPathsList = new List<string>();

                // Each linkbase href is resolved against the schema's path as given, not the
                // re-rooted one, and the result is then re-rooted by GetActualPath, which throws
                // if the file is missing. refCalPathsList receives the presentation linkbases and
                // is the list parsed below as presentation.
                foreach (LinkBaseRefBO lr in xsd.LinkbaseRefs)
                {
                    StopLoadingIfUserCanceled(worker);
                    string lrPath = GetPathForFile(actualPath, lr.Href);

                    if (lr.LinkBaseType == LinkBaseType.calculationLink)
                        presPathsList.Add(GetActualPath(lrPath));
                    else if (lr.LinkBaseType == LinkBaseType.definitionLink)
                        definationPathsList.Add(GetActualPath(lrPath));
                    else if (lr.LinkBaseType == LinkBaseType.labelLink)
                        labelPathsList.Add(GetActualPath(lrPath));
                    else if (lr.LinkBaseType == LinkBaseType.presentationLink)
                        refCalPathsList.Add(GetActualPath(lrPath));
                    else if (lr.LinkBaseType == LinkBaseType.referenceLink)
                        refPathsList.Add(GetActualPath(lrPath));
                }

                // These lists are replaced even on a cache hit, so linkbases come from their own
                // cache entries or files, not from the cached schema object.
                xsd.PresLink = new List<PresentationLinkbaseBO>();
                xsd.DefLink = new List<DefinitonLinkbaseBO>();
                xsd.LabLink = new List<LabelLinkbaseBO>();
                xsd.CalcLink = new List<CalculationLinkbaseBO>();

                //parsing Presentation linkbase
                string logMessage = "";
                string[] refPathItems = null;
                // Presentation and definition linkbases load only when loadAllLinkBases is true.
                // Label linkbases further down load either way.
                if (loadAllLinkBases)
                {
                    if (refCalPathsList.Count > 0)
                    {
                        foreach (var refCalPath in refCalPathsList)
                        {
                            StopLoadingIfUserCanceled(worker);
                            if (string.IsNullOrEmpty(refCalPath))
                                continue;

                            // The name shown and stored as LinkBaseName is the parent folder plus
                            // the file name when the path has more than two segments. Example:
                            // ...\ep\pre_ep.xml gives "ep_pre_ep.xml".
                            refPathItems = refCalPath.Split(Path.DirectorySeparatorChar);
                            logMessage = refPathItems[refPathItems.Length - 1];
                            if (refPathItems.Length > 2)
                                logMessage = refPathItems[refPathItems.Length - 2] + "_" +
                                  logMessage;

                            OnActionDelegate(logMessage);
                            ProgressChanged?.Invoke(
                                    logMessage,
                                    FileStatus.Reading,
                                    20);

                            // Each linkbase has its own cache entry keyed by its path. A miss
                            // parses the file and writes the result, and a hit casts the stored
                            // object.
                            descXsd = _mSrDr.Deserialize(refCalPath, PartPathTaxonomies);

                            //Check if serialized data exists. if it exists deserialize data
                            //else call corresponding reader
                            if (descXsd == null)
                            {
                                var presLink = ReadPresentationLinkbase(refCalPath, worker);
                                presLink.LinkBaseName = logMessage;
                                // Additions to the schema's lists are made while holding a lock on
                                // the schema object.
                                lock (xsd)
                                {
                                    xsd.PresLink.Add(presLink);
                                }
                                _mSrDr.Serialize(refCalPath, presLink, PartPathTaxonomies);
                            }
                            else
                            {
                                lock (xsd)
                                {
                                    xsd.PresLink.Add((PresentationLinkbaseBO)descXsd);
                                }
                            }
                        }
                    }

                    //parsing Definition linkbase
                    if (definationPathsList.Count > 0)
                    {
                        foreach (var defLinPath in definationPathsList)
                        {
                            StopLoadingIfUserCanceled(worker);
                            if (string.IsNullOrEmpty(defLinPath))
                                continue;

                            // Definition and label linkbases keep only the file name, without the
                            // folder prefix used for presentation.
                            refPathItems = defLinPath.Split(Path.DirectorySeparatorChar);
                            logMessage = refPathItems[refPathItems.Length - 1];

                            OnActionDelegate(logMessage);

                            //Check if serialized data exists. if it exists deserialize data
                            //else call corresponding reader
                            descXsd = _mSrDr.Deserialize(defLinPath, PartPathTaxonomies);
                            if (descXsd == null)
                            {
                                DefinitonLinkbaseBO defLink = ReadDefinitionLinkbase(defLinPath, worker);
                                defLink.LinkBaseName = logMessage;
                                lock (xsd)
                                {
                                    xsd.DefLink.Add(defLink);
                                }
                                _mSrDr.Serialize(defLinPath, defLink, PartPathTaxonomies);
                            }
                            else
                            {
                                lock (xsd)
                                {
                                    xsd.DefLink.Add((DefinitonLinkbaseBO)descXsd);
                                }
                            }
                        }
                    }
                }

                //parsing label linkbase
                if (labelPathsList.Count > 0)
                {
                    foreach (var labLinPath in labelPathsList)
                    {
                        StopLoadingIfUserCanceled(worker);
                        if (string.IsNullOrEmpty(labLinPath))
                            continue;

                        refPathItems = labLinPath.Split(Path.DirectorySeparatorChar);
                        logMessage = refPathItems[refPathItems.Length - 1];

                        OnActionDelegate(logMessage);
                        ProgressChanged?.Invoke(
                            logMessage,
                            FileStatus.Reading,
                            80);

                        descXsd = _mSrDr.Deserialize(labLinPath, PartPathTaxonomies);
                        if (descXsd == null)
                        {
                            LabelLinkbaseBO labLink = ReadLabelLinkbase(labLinPath, worker);
                            labLink.LinkBaseName = logMessage;
                            lock (xsd)
                            {
                                xsd.LabLink.Add(labLink);
                            }
                            _mSrDr.Serialize(labLinPath, labLink, PartPathTaxonomies);
                        }
                        else
                        {
                            lock (xsd)
                            {
                                xsd.LabLink.Add((LabelLinkbaseBO)descXsd);
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException ex)
            {
                // Only the exact messages "FileDownloadFailed" and "FileNotFound" are recorded in
                // XsdErrors, and other messages leave the schema unchanged. The exception is
                // rethrown either way, so the caller never receives this object.
                if (xsd != null)
                {
                    if (ex.Message == "FileDownloadFailed")
                    {
                        xsd.HasError = true;
                        xsd.XsdErrors = new XsdError() { FileDownloadFailed = ex.FileName };
                    }
                    else if (ex.Message == "FileNotFound")
                    {
                        xsd.HasError = true;
                        xsd.XsdErrors = new XsdError() { FileNotFound = ex.FileName };
                    }
                }
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure marks the schema invalid using the exception message, then
                // rethrows.
                if (xsd != null)
                {
                    xsd.HasError = true;
                    xsd.XsdErrors = new XsdError() { FileInvalid = ex.Message };
                }
                throw;
            }

            return xsd;
        }

        private string GetActualPath(string xsdPath)
        {
            // Decodes first, so "%20" becomes a space before any comparison. HttpUtility.UrlDecode
            // also turns '+' into a space.
            xsdPath = HttpUtility.UrlDecode(xsdPath);
            if(xsdPath.StartsWith("http"))
                xsdPath = ChangeHttpAddressesToLocalFromMetaInfo(xsdPath);

            if (xsdPath.StartsWith("http"))
            {
                #region 1. Если http..., то она надо загрузить файл и отправить в обработчик.
                //Если файл уже был загружен, то не загрузить, а вернуть готовое имя файла
                //если http, то надо:
                //1. проверить наличие файла по мета-списку
                //2. если ссылка на http, то проверить наличие файла на локальном каталоге (каталог загрузки)
                //3. если файла нет, загрузить из интернета в локальный каталог и вернуть путь к IXbrl-обработчику

                string downloadDirectoryPath = DownloadFilesPath;

                if (!Directory.Exists(downloadDirectoryPath))
                    Directory.CreateDirectory(downloadDirectoryPath);

                string[] httpSplitns = xsdPath.Split('/');
                string fName = httpSplitns[httpSplitns.Length - 1];
                if (!File.Exists(Path.Combine(downloadDirectoryPath, fName)))
                {
                    try
                    {
                        IWebProxy proxy;
                        proxy = WebRequest.DefaultWebProxy;
                        proxy.Credentials = CredentialCache.DefaultCredentials;
                        WebClient webclient = new WebClient { Proxy = proxy };

                        // Заполнение настроек прокси
                        if (_mProxyObj != null)
                        {
                            var proxyGet = new WebProxy(_mProxyObj.Server + ':' + _mProxyObj.Port,
                                                        true);
                            proxyGet.Credentials = new NetworkCredential(_mProxyObj.Username,
                                                                         _mProxyObj.Password, _mProxyObj.Domain);

                            webclient.Proxy = proxyGet;
                        }
                        ProgressChanged?.Invoke(
                            xsdPath,
                            FileStatus.Downloading,
                            0);

                        webclient.DownloadFile(xsdPath, Path.Combine(downloadDirectoryPath, fName));

                        ProgressChanged?.Invoke(
                            xsdPath,
                            FileStatus.Downloadcompleted,
                            100);
                        xsdPath = Path.Combine(downloadDirectoryPath, fName);
                    }
                    catch
                    {
                        throw new FileNotFoundException("FileDownloadFailed", xsdPath);
                    }
                }
                else
                    xsdPath = Path.Combine(downloadDirectoryPath, fName);
                #endregion
            }

            // From here on only the system's separator is used, to match the marker in PartPathTaxonomies.
            xsdPath = xsdPath.Replace('/', '\\').Replace('\\', Path.DirectorySeparatorChar);

            int separator_idx = xsdPath.IndexOf(PartPathTaxonomies);
            if (separator_idx < 0)
                throw new XbrlTaxonomyReaderException("Невозможно найти файл в загружаемой таксономии" + xsdPath);
            xsdPath = _pathToTaxonomiesFolder.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar + xsdPath.Substring(separator_idx).TrimStart(Path.DirectorySeparatorChar);

            // The missing path is carried both in the message and in FileName.
            if (!File.Exists(xsdPath))
                throw new FileNotFoundException("Не найден файл схемы:" + xsdPath, xsdPath);

            return xsdPath;
        }

        public string ChangeHttpAddressesToLocalFromMetaInfo(string xsdPath)
        {
            foreach (var mil in _metaInfoList)
            {
                if (xsdPath.StartsWith(mil.Key))
                {
                    xsdPath = xsdPath.Replace(mil.Key, mil.Value).Replace('/', Path.DirectorySeparatorChar);
                    break;
                }
            }

            if (xsdPath.StartsWith("http"))
            {
                throw new XbrlTaxonomyReaderException("Файл " + xsdPath +
                    " ссылается на внешний ресурс. Таксономия не укомплектована полностью или не правильно сконфигурирована, имеются ссылки на внешние ресурсы.");
            }

            return xsdPath;
        }

        /// <summary>
        /// Return path or href for file
        /// </summary>
        /// <param name="taxonomyPath">Путь к файлу, ссылки в котором мы обрабатываем - либо URL либо полный локальный путь</param>
        /// <param name="relativePath">Путь  к файлу. В идеале должно содержать либо URL либо относительный путь.
        /// В реальности на этапе расчёта может содержать целиком УРЛ или значение href - как ссылка на неймспейс.</param>
        /// <returns></returns>
        private string GetPathForFile(string taxonomyPath, string relativePath)
        {
            // An absolute http reference is returned as given. A null base returns the reference
            // unchanged.
            if (relativePath.StartsWith("http"))
                return relativePath;

            if (taxonomyPath == null) return relativePath;

            // If taxonomy path was URL we resolve target path using Uri
            if (taxonomyPath.StartsWith("http"))
            {
                Uri uri = new Uri(new Uri(taxonomyPath), relativePath);
                return uri.AbsoluteUri;
            }

            // Otherwise we resolve its local path
            Uri uriAbs = new Uri(new Uri(taxonomyPath), relativePath);
            return uriAbs.LocalPath;
        }

        /// <summary>
        /// Read taxonomy using schema ref element. If schemaPath is url calls download taxonomy before parsing schema
        /// </summary>
        /// <param name="schemaPath">File path of schema</param>
        public XsdBO ReadTaxonomySchema(string schemaPath, string actualPath, BackgroundWorker worker)
        {
            // A new XsdReader is created per call. Every exception, cancellation included, is
            // wrapped together with the schema path in XbrlTaxonomyReaderException.
            try
            {
                StopLoadingIfUserCanceled(worker);
                XsdReader xsdReader = new XsdReader();
                return xsdReader.ReadSchema(schemaPath, actualPath);
            }
            catch (Exception ex)
            {
                throw new XbrlTaxonomyReaderException("Метод ReadTaxonomySchema, сериализация файла " + schemaPath, ex);
            }

        }
        //Получить аттрибуты в цепочке ElementBOs<-www.w3.org/2001/XMLSchema:simpleType[@name=...]<-www.w3.org/2001/XMLSchema:restriction[base=...]
        internal static void GetTypeAttributesForElement(ElementBO elementBO, IEnumerable<XElement> elements)
        {
            //рекурсый вызов получения требуемых аттрибутов
            foreach (XElement t in elements)
            {
                // Visits the given elements and all their descendants depth-first. When several
                // restriction, pattern or length elements occur, the last one visited sets the
                // value.
                switch (t.Name.LocalName)
                {
                    case "restriction":
                        try
                        {
                            // Only an "xbrli:" prefix is stripped before Enum.Parse. A base such
                            // as "xs:string", a name that XsdType lacks, or a missing attribute
                            // throws, and the empty catch leaves Type as it was.
                            elementBO.Type = (XsdType)Enum.Parse(typeof(XsdType), t.Attribute("base").Value.Replace("xbrli:", ""));
                        }
                        catch { }
                        break;

                    case "pattern":
                        try
                        {
                            elementBO.Pattern = t.Attribute("value").Value;
                        }
                        catch { }
                        break;

                    case "length":
                        try
                        {
                            // A missing attribute or a non-integer value leaves Length unchanged.
                            elementBO.Length = int.Parse(t.Attribute("value").Value);
                        }
                        catch { }
                        break;
                }
                GetTypeAttributesForElement(elementBO, t.Elements());
            }
        }

        /// <summary>
        /// Read Label linkbase element.
        /// </summary>
        /// <param name="labLinPath">File path of Label Linkbase</param>
        /// <returns>Returns Laberl linkbase BO  element</returns>
        public LabelLinkbaseBO ReadLabelLinkbase(string labLinPath, BackgroundWorker worker)
        {
            // The reader is disposed by the using block before the result is returned. Any failure
            // is rethrown wrapped together with the file path.
            try
            {
                StopLoadingIfUserCanceled(worker);
                LabelLinkbaseBO labelLinkbase = null;
                using (LabelLinkbaseXmlReader labelLinkbaseXmlParser = new LabelLinkbaseXmlReader(labLinPath))
                {
                    labelLinkbase = labelLinkbaseXmlParser.ReadLabelLinkbase();
                }
                return labelLinkbase;
            }
            catch (Exception ex)
            {
                throw new XbrlTaxonomyReaderException("Метод ReadLabelLinkbase, сериализация файла " + labLinPath, ex);
            }
        }
        
        /// <summary>
        /// Read Defintion linkbase element.
        /// </summary>
        /// <param name="defLinPath">File path of Definition Linkbase</param>
        /// <returns>Returns Definition linkbase BO element</returns>
        public DefinitonLinkbaseBO ReadDefinitionLinkbase(string defLinPath, BackgroundWorker worker)
        {
            // Same shape as ReadLabelLinkbase: cancellation check, a disposed reader, and wrapped
            // exceptions.
            try
            {
                StopLoadingIfUserCanceled(worker);
                DefinitonLinkbaseBO definitionLinkbase = null;
                using (DefinitonLinkbaseXmlReader definitionLinkbaseXmlReader = new DefinitonLinkbaseXmlReader(defLinPath))
                {
                    definitionLinkbase = definitionLinkbaseXmlReader.ReadDefinitionLinkbase();
                }
                return definitionLinkbase;
            }
            catch (Exception ex)
            {
                throw new XbrlTaxonomyReaderException("Метод ReadDefinitionLinkbase, сериализация файла " + defLinPath, ex);
            }
        }

        //выделено тело метода определения HyperCube
        private void DefineCube(DataSet dsDefLin, int defLinkId, List<HyperCubeBO> hypercubes, HyperCubeBO hyperCubeBO, BackgroundWorker worker, IList mDtDefArcLocalDefaultView)
        {
            // Dimensions are built first. GetHycPrimaryElement then attaches the primary element
            // and its member tree, and the cube is appended to the list last.
            hyperCubeBO.Dimensions = GetDimensions(dsDefLin, worker, mDtDefArcLocalDefaultView);
            GetHycPrimaryElement(defLinkId, hyperCubeBO, worker);
            hypercubes.Add(hyperCubeBO);
        }

        private void GetHycPrimaryElement(int defLinkId, HyperCubeBO hyperCubeBO, BackgroundWorker worker)
        {
            // Clears any filter left on the shared definitionArc view by earlier helper calls.
            _mDtDefArc.DefaultView.RowFilter = "";

            hyperCubeBO.HycPrimElement = new HycElement { Id_Label = hyperCubeBO.HypercubeDefinedOn };

            // The locator is found by definition link id and label. When no row matches, null
            // comes back and the primary element keeps only its label.
            DataRowView dvPrimEl = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + defLinkId + " and label='" + hyperCubeBO.HycPrimElement.Id_Label + "'", "label", hyperCubeBO.HycPrimElement.Id_Label);
            if (dvPrimEl != null)
            {
                hyperCubeBO.HycPrimElement.Href = GetHref(dvPrimEl["href"].ToString());
                try { hyperCubeBO.HycPrimElement.Id_Title = (dvPrimEl["title"].ToString()); }
                catch { }

                GetHycElements(hyperCubeBO.HycPrimElement, defLinkId, worker);
            }
        }

        //выделено тело метода получения измерений
        private List<HycDimension> GetDimensions(DataSet dsDefLin, BackgroundWorker worker, IList mDtDefArcLocalDefaultView)
        {
            List<HycDimension> dimensions = new List<HycDimension>();
            // Each row of the view passed in that is not prohibited becomes one dimension, and its
            // target locator is looked up in the same definition link.
            foreach (DataRowView defArcRow in mDtDefArcLocalDefaultView)
            {
                try
                {
                    // Also covers tables without a use column: indexing that column throws, and
                    // the row is kept.
                    if (defArcRow["use"].ToString() == "prohibit")
                        continue;
                }
                catch { }

                int defLinkId = Convert.ToInt32(defArcRow["definitionLink_id"]);

                HycDimension dim = new HycDimension();
                // targetRole is read only when the table has that column.
                try { if (defArcRow.Row.Table.Columns.Contains("targetRole")) dim.TargetRoleRef = defArcRow["targetRole"].ToString(); }
                catch { }

                dim.Dimension_Label = defArcRow["to"].ToString();
                DataRowView targetDim = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + defLinkId + " and label='" + dim.Dimension_Label + "'", "label", dim.Dimension_Label);
                // Href is shortened to file#fragment by GetHref, while Initial_Dimension_Href
                // keeps the locator href as written.
                dim.Href = GetHref(targetDim["href"].ToString());
                dim.Initial_Dimension_Href = targetDim["href"].ToString();
                try { dim.Dimension_Title = targetDim["title"].ToString(); }
                catch { }
                dim.ArcRole = ArcRole.Hypercube_Dimension;

                dimensions.Add(GetDomainsForDimension(dsDefLin, defLinkId, dim, worker));
            }

            return dimensions;
        }

        private HycDimension GetDomainsForDimension(DataSet dsDefLin, int hycDefLink, HycDimension hycDim, BackgroundWorker worker)
        {
            // The filter is set on _mDtDefArc, but the loop reads dsDefLin's definitionArc view,
            // so the filter applies only when both are the same table. Example filter: from='dimA'
            // and the dimension-domain arcrole and definitionLink_id=3.
            _mDtDefArc.DefaultView.RowFilter = "from='" + hycDim.Dimension_Label + "' and arcrole='http://xbrl.org/int/dim/arcrole/dimension-domain' and definitionLink_id=" + hycDefLink;
            foreach (DataRowView defArcRow in dsDefLin.Tables["definitionArc"].DefaultView)
            {
                StopLoadingIfUserCanceled(worker);
                try
                {
                    if (defArcRow["use"].ToString() == "prohibit") continue;
                }
                catch { }

                HycDomain domain = new HycDomain
                {
                    ArcRole = ArcRole.Dimension_Domain,
                    Domain_Label = defArcRow["to"].ToString()
                };

                DataRowView targetDomain = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + hycDefLink + " and label='" + domain.Domain_Label + "'", "label", domain.Domain_Label);
                domain.Initial_Domain_Href = targetDomain["href"].ToString();
                domain.Href = GetHref(targetDomain["href"].ToString());
                try { domain.Domain_Title = targetDomain["title"].ToString(); }
                catch { }

                if (hycDim.Domains == null)
                    hycDim.Domains = new List<HycDomain>();

                hycDim.Domains.Add(domain);

                // Each domain's members are expanded recursively through domain-member arcs.
                GetHycDomains(hycDefLink, domain, worker);
            }

            return hycDim;
        }

        //получить домены производных от элемента первичного элемента HyperCube
        private void GetHycElements(HycElement primEl, int defLinkId, BackgroundWorker worker)
        {
            // A concept can have several locators in one link. All locators whose href ends with
            // the element's href are collected, and arcs from any of their labels are followed.
            List<DataRowView> dvElList = GetRowsFromFilter_LikeEnd(_mDtLoc, "definitionLink_id=" + defLinkId + " and href LIKE '*" + primEl.Href + "'", "href", primEl.Href);

            var rowfilter = "";
            bool firstStep = true;
            var toLabels = new System.Collections.Generic.HashSet<string>();
            foreach (DataRowView dvEl in dvElList)
            {
                if (!firstStep)
                    rowfilter += " or ";

                rowfilter += "from='" + dvEl["label"] + "' ";
                toLabels.Add(dvEl["label"].ToString());
                firstStep = false;
            }

            // The arcrole and link id terms are appended after the OR chain of from terms.
            // GetRowsFromFilter then keeps only rows whose from is in toLabels.
            rowfilter += " and arcrole='http://xbrl.org/int/dim/arcrole/domain-member' and definitionLink_id=" + defLinkId;

            // Rows are gathered into a list before the loop, so the recursive calls below, which
            // refilter the same DefaultView, do not change what this loop visits.
            List<DataRowView> dvDefElFrom = GetRowsFromFilter(_mDtDefArc, rowfilter, "from", toLabels);
            foreach (DataRowView dvDomFrom in dvDefElFrom)
            {
                StopLoadingIfUserCanceled(worker);
                try
                {
                    if (dvDomFrom["use"].ToString() == "prohibit") continue;
                }
                catch { }

                if (primEl.Children == null)
                    primEl.Children = new List<HycElement>();

                HycElement domEl = new HycElement { Id_Label = (dvDomFrom["to"].ToString()) };
                DataRowView dvElDomen = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + defLinkId + " and label='" + domEl.Id_Label + "'", "label", domEl.Id_Label);
                domEl.Href = GetHref(dvElDomen["href"].ToString());
                try { domEl.Id_Title = dvElDomen["title"].ToString(); }
                catch { }
                try { domEl.Use = dvDomFrom["use"].ToString(); }
                catch { }
                // order is first parsed with the current culture. If that fails, '.' is replaced
                // by ',' and the value is parsed again, so "1.5" also works under a culture with a
                // comma decimal separator. When both attempts fail, Order keeps its default.
                try { domEl.Order = Convert.ToDouble(dvDomFrom["order"]); }
                catch
                {
                    try { domEl.Order = Convert.ToDouble(dvDomFrom["order"].ToString().Replace(".", ",")); }
                    catch { }
                }
                        

                primEl.Children.Add(domEl);

                GetHycElements(domEl, defLinkId, worker);
            }
        }

        private void GetHycDomains(int defHycLink, HycDomain hycDomain, BackgroundWorker worker)
        {
            // Builds the domain tree below hycDomain from domain-member arcs in the same
            // definition link. Each target that is not prohibited is added as a child and recursed
            // into.
            _mDtDefArc.DefaultView.RowFilter = "from='" + hycDomain.Domain_Label + "' and definitionLink_id=" + defHycLink + " and  arcrole='http://xbrl.org/int/dim/arcrole/domain-member'";

            foreach (DataRowView drwDef in _mDtDefArc.DefaultView)
            {
                StopLoadingIfUserCanceled(worker);
                try
                {
                    if (drwDef["use"].ToString() == "prohibit") continue;
                }
                catch { }

                HycDomain childDomain = new HycDomain()
                {
                    Domain_Label = drwDef["to"].ToString()
                };

                DataRowView targetDomain = GetRowFromFilter(_mDtLoc,
                                                "definitionLink_id=" + defHycLink + " and label='" + childDomain.Domain_Label + "'", "label", childDomain.Domain_Label);
                childDomain.Initial_Domain_Href = targetDomain["href"].ToString();
                childDomain.Href = GetHref(targetDomain["href"].ToString());
                try { childDomain.Domain_Title = targetDomain["title"].ToString(); }
                catch { }
                childDomain.ArcRole = ArcRole.Domain_Member;

                if (hycDomain.ChildDomains == null)
                    hycDomain.ChildDomains = new List<HycDomain>();

                hycDomain.ChildDomains.Add(childDomain);

                GetHycDomains(defHycLink, childDomain, worker);
            }
        }

        /// <summary>
        /// DataSet.ReadXml turns the loc, calculationArc, calculationLink and roleRef elements into
        /// tables tied together by calculationLink_id. _mDtLoc and _mDtCalArc are overwritten here
        /// and then read by CreateCalculationArc.
        /// </summary>
        public CalculationLinkbaseBO ReadCalculationLinkbase(string calcLinPath, BackgroundWorker worker)
        {
            var calcLink = new CalculationLinkbaseBO();
            var path = calcLinPath.Split(Path.DirectorySeparatorChar);
            // Href is the last segment of the path split on the system separator, that is, the
            // file name.
            calcLink.Href = path[path.Length - 1];
            calcLink.CalculationLinks = new List<CalculationLinkBO>();

            DataSet dsCalLin = new DataSet();
            dsCalLin.ReadXml(calcLinPath);

            _mDtLoc = dsCalLin.Tables["loc"];
            _mDtCalArc = dsCalLin.Tables["calculationArc"];

            foreach (DataRow linkDr in dsCalLin.Tables["calculationLink"].Rows)
            {
                StopLoadingIfUserCanceled(worker);
                int calLinkId = Convert.ToInt32(linkDr["calculationLink_id"]);
                CalculationLinkBO cal = new CalculationLinkBO();

                cal.ExtendedLinkRole = linkDr["role"].ToString();
                // Href comes from the first roleRef whose roleURI equals the link's role. When
                // there is no such roleRef, indexing [0] throws.
                cal.Href = dsCalLin.Tables["roleRef"].Select("roleURI='" + cal.ExtendedLinkRole + "'")[0]["href"].ToString();

                _mDtCalArc.DefaultView.RowFilter = "calculationLink_id=" + calLinkId;
                // Roots are found as labels that appear as a from but never as a to in this link.
                // Example: arcs A→B and B→C give the to labels {B, C}, so the only root is A.
                List<string> aTos = new List<string>();
                foreach (DataRowView rwc in _mDtCalArc.DefaultView)
                {
                    aTos.Add(rwc["to"].ToString());
                }
                List<string> calcLabels = new List<string>();
                // A new DataView is built here, so neither the DefaultView filter set above nor
                // the filters that GetRowFromFilter sets on _mDtLoc affect it.
                foreach (DataRowView x in new DataView(_mDtCalArc, "from not in ('" + string.Join("','", aTos.Distinct().ToArray()) + "') and calculationLink_id=" + calLinkId, "", DataViewRowState.CurrentRows))
                    calcLabels.Add(x["from"].ToString());

                cal.Calculations = new List<CalculationBO>();
                // Distinct keeps one tree per root even when a root has several outgoing arcs.
                foreach (string calcLabel in calcLabels.Distinct())
                {
                    StopLoadingIfUserCanceled(worker);
                   
                    var calculation = new CalculationBO();
                    calculation.Element_Label = calcLabel;
                    DataRowView elemRow = GetRowFromFilter(_mDtLoc,
                        "calculationLink_id=" + calLinkId + " and label='" + calculation.Element_Label + "'", "label", calculation.Element_Label);
                    calculation.Element_Href = GetHref(elemRow["href"].ToString());
                    try { calculation.Element_Title = elemRow["title"].ToString(); }
                    catch { }

                    CreateCalculationArc(calculation, calLinkId);
                    cal.Calculations.Add(calculation);
                }

                calcLink.CalculationLinks.Add(cal);
            }

            return calcLink;
        }

        private void CreateCalculationArc(CalculationBO cal, int calLinkId)
        {
            // Children are the summation-item arcs from this element within the same link.
            // Prohibited arcs are skipped.
            foreach (DataRowView dv in new DataView(_mDtCalArc,
                "from='" + cal.Element_Label + "' and calculationLink_id=" + calLinkId + " and arcrole='http://www.xbrl.org/2003/arcrole/summation-item'", "", DataViewRowState.CurrentRows))
            {
                try
                {
                    if (dv["use"].ToString() == "prohibit") continue;
                }
                catch { }

                CalculationBO child = new CalculationBO();
                child.Element_Label = dv["to"].ToString();
                DataRowView elemRow = GetRowFromFilter(_mDtLoc, "calculationLink_id=" + calLinkId + " and label='" + child.Element_Label + "'", "label", child.Element_Label);
                child.Element_Href = GetHref(elemRow["href"].ToString());
                try { child.Element_Title = elemRow["title"].ToString(); }
                catch { }
                // weight and order are parsed with the invariant culture, so "-1" and "2.0" read
                // the same on any machine. A missing or non-numeric value throws.
                child.Weight = Convert.ToDouble(dv["weight"], System.Globalization.CultureInfo.InvariantCulture);
                child.Order = Convert.ToDouble(dv["order"], System.Globalization.CultureInfo.InvariantCulture);
                try { child.Title = dv["title"].ToString(); }
                catch { }

                if (cal.Children == null)
                    cal.Children = new List<CalculationBO>();

                // Keeps Children sorted by Order: a child goes before the first existing child
                // with a larger Order, so equal orders keep their arrival order. Example: with
                // existing orders 1 and 3, a new 2 lands between them, and a new 3 goes after the
                // existing 3.
                bool wasCalcInserted = false;
                for (int i = 0; i < cal.Children.Count; i++)
                {
                    if (child.Order < cal.Children[i].Order)
                    {
                        cal.Children.Insert(i, child);
                        wasCalcInserted = true;
                        break;
                    }
                }

                if (!wasCalcInserted)
                    cal.Children.Add(child);

                // Recurses into each child, building the whole summation tree below the root.
                CreateCalculationArc(child, calLinkId);
            }
        }

        /// <summary>
        /// Read Presentation linkbase element.
        /// </summary>
        /// <param name="presLinPath">File path of Presentation Linkbase</param>
        /// <returns>Returns Presentation linkbase BO element</returns>
        public PresentationLinkbaseBO ReadPresentationLinkbase(string presLinPath, BackgroundWorker worker)
        {
            // Same shape as the other Read*Linkbase methods: cancellation check, a disposed
            // reader, and exceptions wrapped together with the path.
            try
            {
                StopLoadingIfUserCanceled(worker);
                PresentationLinkbaseBO presentationLinkbase = null;

                using (PresentationLinkbaseXmlReader presentationLinkbaseXmlReader = new PresentationLinkbaseXmlReader(presLinPath))
                {
                    presentationLinkbase = presentationLinkbaseXmlReader.ReadPresentationLinkbase();
                }

                return presentationLinkbase;
            }
            catch (Exception ex)
            {
                throw new XbrlTaxonomyReaderException("Метод ReadPresentationLinkbase, сериализация файла " + presLinPath, ex);
            }
        }

        /// <summary>
        /// Builds the presentation tree below pres from parent-child arcs. It reaches them through
        /// every locator whose href ends with pres.Href, the same way GetHycElements does for
        /// definition links.
        /// </summary>
        private void CreatePresentationArc(PresentationBO pres, int presLinkId)
        {
            List<DataRowView> dvElList = GetRowsFromFilter_LikeEnd(_mDtLoc, "presentationLink_id=" + presLinkId + " and href LIKE '*" + pres.Href + "'", "href", pres.Href);

            var rowfilter = "";
            bool firstStep = true;
            var toLabels = new System.Collections.Generic.HashSet<string>();
            foreach (DataRowView dvEl in dvElList)
            {
                if (!firstStep)
                    rowfilter += " or ";

                rowfilter += "from='" + dvEl["label"] + "' ";
                toLabels.Add(dvEl["label"].ToString());
                firstStep = false;
            }

            rowfilter += " and arcrole='http://www.xbrl.org/2003/arcrole/parent-child' and presentationLink_id=" + presLinkId;

            // Collected into a list before the loop, so the recursive calls that refilter the same
            // views do not change what this loop visits.
            List<DataRowView> dvDefElFrom = GetRowsFromFilter(_mDtPresArc, rowfilter, "from", toLabels);
            foreach (DataRowView dv in dvDefElFrom)
            {
                try
                {
                    if (dv["use"].ToString() == "prohibit") continue;
                }
                catch { }

                PresentationBO child = new PresentationBO();
                child.Element_Label = dv["to"].ToString();
                DataRowView elemRow = GetRowFromFilter(_mDtLoc, "presentationLink_id=" + presLinkId + " and label='" + child.Element_Label + "'", "label", child.Element_Label);
                string href = elemRow["href"].ToString();
                child.Href = GetHref(href);
                // The schema path is the part of the locator href before '#', as written. An href
                // without '#' makes IndexOf return -1, and Substring then throws.
                child.Element_Href_Schema_Path = href.Substring(0, href.IndexOf("#"));
                try { child.Element_Title = elemRow["title"].ToString(); }
                catch { }
                // Unlike the calculation arcs, order is parsed with '.' replaced by ',' under the
                // current culture, so "1.5" reads as 1.5 only where ',' is the decimal separator.
                child.Order = Convert.ToDouble(dv["order"].ToString().Replace(".", ","));
                // Show receives the text of the arc's weight attribute.
                try { child.Show = dv["weight"].ToString(); }
                catch { }
                try { child.Title = dv["title"].ToString(); }
                catch { }
                // A missing preferredLabel column and an empty value both fall back to the
                // description string of LabelRole.label.
                try { child.PreferredLabelRole = dv["preferredLabel"].ToString(); }
                catch { child.PreferredLabelRole = ""; }
                if (child.PreferredLabelRole == "")
                    child.PreferredLabelRole = LabelRole.label.ToDescriptionString();

                if (pres.Children == null)
                    pres.Children = new List<PresentationBO>();

                // Same ordered insertion as in CreateCalculationArc: stable for equal Order
                // values, otherwise ascending.
                bool wasCalcInserted = false;
                for (int i = 0; i < pres.Children.Count; i++)
                {
                    if (child.Order < pres.Children[i].Order)
                    {
                        pres.Children.Insert(i, child);
                        wasCalcInserted = true;
                        break;
                    }
                }

                if (!wasCalcInserted)
                    pres.Children.Add(child);

                CreatePresentationArc(child, presLinkId);
            }
        }

        /// <summary>
        /// Replaces the table's DefaultView filter with rowFilter, then returns the first row whose
        /// nameField equals value exactly. DataView comparisons follow the table's CaseSensitive
        /// setting, which is false by default, so this string check is what makes the match
        /// case-sensitive. When nothing matches, it returns null.
        /// </summary>
        private DataRowView GetRowFromFilter(DataTable dt, String rowFilter, string nameField, string value)
        {
            DataRowView result = null;
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                foreach (DataRowView row in dt.DefaultView)
                {
                    if (!string.IsNullOrEmpty(nameField) && row[nameField].ToString() == value)
                        return row;
                }
            }
            catch
            {
                // An exception while scanning falls back to the first filtered row. On an empty
                // view this index throws in turn, and that exception escapes.
                return dt.DefaultView[0];
            }
            return result;
        }

        /// <summary>
        /// Same filtering, but every exact match is collected. An exception while scanning returns
        /// null rather than a partial list.
        /// </summary>
        private List<DataRowView> GetRowsFromFilter(DataTable dt, String rowFilter, string nameField, string value)
        {
            var list = new List<DataRowView>();
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                foreach (DataRowView row in dt.DefaultView)
                {
                    if (!string.IsNullOrEmpty(nameField) && row[nameField].ToString() == value)
                        list.Add(row);
                }
            }
            catch
            {
                return null;
            }
            return list;
        }

        ///Предназначен для получения строк, значение поля которых входит в заданный набор
        private List<DataRowView> GetRowsFromFilter(DataTable dt, String rowFilter, string nameField, System.Collections.Generic.HashSet<string> values)
        {
            // Set membership replaces the single-value check. It is used after a filter that ORs
            // several from labels together.
            var list = new List<DataRowView>();
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                foreach (DataRowView row in dt.DefaultView)
                {
                    if (!string.IsNullOrEmpty(nameField) && values.Contains(row[nameField].ToString()))
                        list.Add(row);
                }
            }
            catch
            {
                return null;
            }
            return list;
        }

        /// <summary>
        /// Suffix match: EndsWith is checked after the LIKE '*value' filter. Example: value
        /// "a.xsd#x" matches the href "../ep/a.xsd#x".
        /// </summary>
        private static List<DataRowView> GetRowsFromFilter_LikeEnd(DataTable dt, String rowFilter, string nameField, string value)
        {
            var list = new List<DataRowView>();
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                foreach (DataRowView row in dt.DefaultView)
                {
                    if (!string.IsNullOrEmpty(nameField) && row[nameField].ToString().EndsWith(value))
                        list.Add(row);
                }
            }
            catch
            {
                return null;
            }
            return list;
        }

        /// <summary>
        /// Reduces an href to file name plus fragment. Example: "../ep/a.xsd#el" gives "a.xsd#el".
        /// Text after a second '#' is dropped, and an href with no '#' throws
        /// IndexOutOfRangeException at hrefSplit[1].
        /// </summary>
        private string GetHref(string href)
        {
            string[] hrefSplit = href.Split('#');
            if (hrefSplit[0].Contains('/'))
            {
                string[] hrefParts = hrefSplit[0].Split('/');
                hrefSplit[0] = hrefParts[hrefParts.Length - 1];
            }
            return hrefSplit[0] + '#' + hrefSplit[1];
        }

        /// <summary>
        /// Stores obj under the main schema's resolved path plus "SearchTree", so
        /// LoadEntireTaxonomy must have run first.
        /// </summary>
        public void SerializeSearchTree(Object obj)
        {
            _mSrDr.Serialize(_mMainXsd.ActualSchemaPath + "SearchTree", obj, PartPathTaxonomies);
        }

        /// <summary>
        /// The "SearchTree" suffix is appended here, so callers pass a path without it. Passing the
        /// main schema's ActualSchemaPath reads back the entry that SerializeSearchTree wrote.
        /// </summary>
        public Object DeserializeSearchTree(string filename)
        {
            return _mSrDr.Deserialize(filename + "SearchTree", PartPathTaxonomies);
        }

        #endregion
    }
}
