/*
 * Loads a taxonomy made of XML schemas and their linkbases from a local folder tree and builds an
 * in-memory model of it. The constructor reads a catalog's rewriteURI entries into a prefix map,
 * so that every http reference can later be turned into a local path. LoadEntireTaxonomy loads the
 * entry schema through LoadTaxonomy, which resolves each file with GetActualPath, reuses a
 * serialized cached copy when one exists and otherwise parses the file and caches it.
 * HandleImports then walks imports recursively, reusing any schema already in the tree rooted at
 * _mMainXsd. Progress and status text go out through the ProgressChanged and ActionDelegate
 * callbacks. The DataTable-based helpers build calculation, presentation and hypercube trees by
 * filtering the shared _mDtLoc and arc tables, so they must not run concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.IO;
using System.Net;
using System.Xml.Linq;
using System.ComponentModel;
using TaxonomyReader.Controller;

namespace TaxonomyReader
{
    /// <summary>
    /// Taxonomy loader model
    /// </summary>
    public class TaxonomyLoader
    {
        /// <summary>
        /// ProgressChanged is invoked with a file path or linkbase name, a status and a fixed
        /// percentage: LoadTaxonomy passes 0 for a schema, 20 for a presentation linkbase and 80
        /// for a label linkbase, and GetActualPath passes 0 and 100 around a download.
        /// </summary>
        public delegate void ProgressChangeDelegate(string file, FileStatus status, int percentComplete);

        /// <summary>
        /// Backing field for CurrentLoadTaxonomiesProgress. Its only writer is that property's
        /// setter, so the stored value is always rounded to five decimals.
        /// </summary>
        private double _currentLoadTaxonomiesProgress;

        /// <summary>
        /// Root folder that GetActualPath rebuilds every resolved path against. A file counts as
        /// found only if it exists under this folder.
        /// </summary>
        internal string _pathToTaxonomiesFolder;

        /// <summary>
        /// Progress changed
        /// </summary>
        public ProgressChangeDelegate ProgressChanged;

        /// <summary>
        /// Receives status text with "*" as its first argument. The constructor clears it before
        /// SetMetaInfoList runs, so the catalog notification sent during construction reaches no
        /// handler. A handler attached afterwards receives all later messages.
        /// </summary>
        public UpdateActionTextDelegate ActionDelegate { get; set; }

        /// <summary>
        /// These static properties are shared by every instance, so constructing a second loader
        /// overwrites the paths used by the first.
        /// </summary>
        internal static string DownloadFilesPath { get; set; }
        /// <summary>
        /// Folder passed to nothing in the shown code except through the constructor. The
        /// serializer receives PartPathTaxonomies instead.
        /// </summary>
        internal static string SerializedFilesPath { get; set; }
        /// <summary>
        /// Built as "\\" + folder + "\\" + version + "\\". For folder "tax" and version "1.0" it
        /// becomes "\\tax\\1.0\\". GetActualPath uses it to find where the taxonomy part of a path
        /// begins, and the serializer receives it with every cache key.
        /// </summary>
        internal static string PartPathTaxonomies { get; set; }

        /// <summary>
        /// Taxonomy Version
        /// </summary>
        internal static string Version { get; set; }

        /// <summary>
        /// Hash-table to store schema href vs local path
        /// </summary>
        private readonly Dictionary<string, string> _metaInfoList = new Dictionary<string, string>();
        /// <summary>
        /// Locator table consulted by every label and href lookup. ReadCalculationLinkbase replaces
        /// it, so the tree builders only see locators from the linkbase loaded most recently.
        /// </summary>
        private DataTable _mDtLoc;
        /// <summary>
        /// Cache store. Deserialize returns null when no cached object exists for a path, and
        /// LoadTaxonomy then parses the file and calls Serialize.
        /// </summary>
        private readonly SerializeDeserialize _mSrDr;
        /// <summary>
        /// Definition arc table whose DefaultView RowFilter is rewritten by GetHycPrimaryElement,
        /// GetDomainsForDimension, GetHycDomains and GetRowsFromFilter. Any enumeration of that
        /// view sees the filter set last.
        /// </summary>
        private DataTable _mDtDefArc;
        /// <summary>
        /// Calculation arc table assigned by ReadCalculationLinkbase and filtered by it and by
        /// CreateCalculationArc.
        /// </summary>
        private DataTable _mDtCalArc;
        private DataTable _mDtPresArc;
        /// <summary>
        /// Optional explicit proxy. When it is null, downloads use the system default proxy with
        /// default credentials.
        /// </summary>
        private ProxySettings _mProxyObj;
        /// <summary>
        /// Root of the loaded tree, set by LoadEntireTaxonomy. CheckTaxonomyLoaded searches from it
        /// and SerializeSearchTree keys its file by its path, so both depend on LoadEntireTaxonomy
        /// having run.
        /// </summary>
        private XsdBO _mMainXsd;

        /// <summary>
        /// Current load taxonomies progress
        /// </summary>
        public double CurrentLoadTaxonomiesProgress
        {
            // Accumulated progress. LoadEntireTaxonomy and HandleImports add step shares to it and
            // report the total through ActionDelegate.
            get { return _currentLoadTaxonomiesProgress; }
            // Rounding happens on every assignment, so `+=` accumulates already-rounded values. A
            // share of 1/3 is stored as 0.33333.
            set { _currentLoadTaxonomiesProgress = Math.Round(value, 5); }
        }

        /// <summary>
        /// Taxonomy Loader constructor
        /// </summary>
        /// <param name="downloadFilesPath">Taxonomy Download path</param>
        /// <param name="serializedFilesPath">Serialized Files Path</param>
        /// <param name="proxObj"></param>
        /// <param name="version">Version</param>
        /// <param name="taxonomiesNameFolder">The taxonomies name folder.</param>
        /// <param name="catalogPath">The catalog path.</param>
        /// <param name="pathToTaxonomiesFolder">The path to taxonomies folder.</param>
        public TaxonomyLoader(string downloadFilesPath, string serializedFilesPath, ProxySettings proxObj, string version, string taxonomiesNameFolder, string catalogPath, string pathToTaxonomiesFolder)
        {
            // Cleared here, before SetMetaInfoList runs, so nothing is notified during
            // construction.
            ActionDelegate = null;
            // Writes the static, shared path for every loader instance.
            DownloadFilesPath = downloadFilesPath;
            SerializedFilesPath = serializedFilesPath;
            _mSrDr = new SerializeDeserialize();
            // Must be set before any load, because GetActualPath and every Serialize or
            // Deserialize call depend on it.
            PartPathTaxonomies = "\\" + taxonomiesNameFolder + "\\" + version + "\\";
            Version = version;
            _mProxyObj = proxObj;
            _pathToTaxonomiesFolder = pathToTaxonomiesFolder;
            // Runs last, so the prefix map is complete before any load can ask
            // ChangeHttpAddressesToLocalFromMetaInfo to translate an http address.
            SetMetaInfoList(version, taxonomiesNameFolder, catalogPath, pathToTaxonomiesFolder);
        }

        /// <summary>
        /// Executes the Action delegate.
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="progress">Progress</param>
        private void OnActionDelegate(string msg, double? progress = null)
        {
            // Shorthand for the common case where lCancel is false.
            OnActionDelegate(msg, false, progress);
        }

        /// <summary>
        /// Executes the Action delegate.
        /// </summary>
        /// <param name="msg">Message</param>
        /// <param name="lCancel">Is cancel</param>
        /// <param name="progress">Progress</param>
        private void OnActionDelegate(string msg, bool lCancel, double? progress = null)
        {
            // With no handler attached, messages are dropped silently rather than raising an
            // error.
            if (ActionDelegate != null)
                ActionDelegate("*", msg, lCancel, progress);
        }

        /// <summary>
        /// Set meta info from catalog file
        /// </summary>
        /// <param name="version">Version</param>
        /// <param name="taxonomiesNameFolder">The taxonomies name folder.</param>
        /// <param name="catalogPath">The catalog path.</param>
        /// <param name="pathToTaxonomiesFolder">The path to taxonomies folder.</param>
        private void SetMetaInfoList(string version, string taxonomiesNameFolder, string catalogPath, string pathToTaxonomiesFolder)
        {
            // Announces catalog processing. During construction ActionDelegate is still null, so
            // this message goes nowhere.
            OnActionDelegate("Генерируются метассылки " + catalogPath);
            //Метаинформация лежит в каталоге, формируемом для выбранной версии
            string catalogFilePath = pathToTaxonomiesFolder + "\\" + taxonomiesNameFolder + "\\" + version + catalogPath;
            // A missing catalog leaves the map empty. Every later http reference will then fail in
            // ChangeHttpAddressesToLocalFromMetaInfo.
            if (!File.Exists(catalogFilePath)) return;
            var xdoc = XDocument.Load(catalogFilePath);
            var root = xdoc.Root;
            // XDocument.Load already throws on malformed XML, so this guard only covers a document
            // with no root.
            if (root == null) return;
            // Only direct children of the root are read. They are matched by local name, so any
            // namespace prefix is accepted.
            var rewriteURIList = root.Elements().Where(xele => xele.Name.LocalName == "rewriteURI").ToList();
            foreach (XElement url in rewriteURIList)
            {
                // Any failure in one entry is swallowed and that entry is skipped: a missing
                // attribute makes .Value throw, and a repeated uriStartString makes Add throw,
                // which leaves the first mapping in place.
                try
                {
                    // The prefix is resolved relative to the catalog's own folder, which is the
                    // starting point for the climb below.
                    string rewritePrefix = url.Attributes().FirstOrDefault(a => a.Name.LocalName == "rewritePrefix").Value;
                    string filePath = Path.GetDirectoryName(catalogFilePath);
                    // Each pass climbs one directory and drops the first three characters, so the
                    // loop treats every "../" as a leading segment. For a catalog in
                    // C:\\T\\tax\\1.0\\META-INF and prefix "../../www/", the folder becomes
                    // C:\\T\\tax and the prefix becomes "www/".
                    while (rewritePrefix.Contains("../"))
                    {
                        filePath = Directory.GetParent(filePath).FullName;
                        rewritePrefix = rewritePrefix.Substring(3, rewritePrefix.Length - 3);
                    }
                    // Path.Combine joins the climbed folder and the remaining prefix, and forward
                    // slashes are turned into backslashes, so map values are Windows-style paths.
                    filePath = Path.Combine(filePath, rewritePrefix).Replace("/", "\\");
                    // Maps the remote URI start string to the local folder.
                    // ChangeHttpAddressesToLocalFromMetaInfo later substitutes one for the other.
                    _metaInfoList.Add(url.Attributes().FirstOrDefault(a => a.Name.LocalName == "uriStartString").Value, filePath);
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Loads the entire taxonomy.
        /// </summary>
        /// <param name="entryXSdPath">Entry XSD Path</param>
        /// <param name="loadImportComplete">if set to <c>true</c> [load import complete].</param>
        /// <param name="worker">Background worker</param>
        /// <param name="progressStepLen"></param>
        /// <returns></returns>
        public XsdBO LoadEntireTaxonomy(string entryXSdPath, bool loadImportComplete, BackgroundWorker worker, double? progressStepLen = null)
        {
            // The test is Contains, not StartsWith, so any path containing "http" is sent through
            // the catalog map. That call throws if the result still starts with "http".
            if (entryXSdPath.Contains("http"))
            {
                entryXSdPath = ChangeHttpAddressesToLocalFromMetaInfo(entryXSdPath);
            }
            if (progressStepLen != null)
            {
                // Half of the step is credited after the entry schema loads, and HandleImports
                // spreads the other half over the direct imports. A step of 10 adds 5 here, and
                // with 4 imports each one adds 1.25.
                progressStepLen /= 2;
            }
            // loadAllLinkBases is true for the entry schema, so its presentation and definition
            // linkbases are always loaded. Imports load them only when loadImportComplete is set.
            _mMainXsd = LoadTaxonomy(entryXSdPath, true, worker);
            if (progressStepLen != null)
            {
                CurrentLoadTaxonomiesProgress += progressStepLen.Value;
                OnActionDelegate("*", CurrentLoadTaxonomiesProgress);
            }
            // With no imports, the result is the entry schema alone, and the second half of the
            // progress step is never added.
            if (_mMainXsd.Imports != null)
            {
                // _mMainXsd must be assigned before this call, because HandleImports searches it
                // to avoid loading a schema twice.
                HandleImports(_mMainXsd, loadImportComplete, worker, progressStepLen);
            }
            return _mMainXsd;
        }

        /// <summary>
        /// To check if the passed schema is already loaded or not
        /// </summary>
        /// <param name="xsdName">schema name</param>
        /// <param name="xsd">Xsd object</param>
        /// <returns>XSD object</returns>
        private XsdBO CheckTaxonomyLoaded(string xsdName, XsdBO xsd)
        {
            // A fresh visited set is created for each lookup, so every search walks the whole tree
            // again.
            return CheckTaxonomyLoaded(xsdName, xsd, new HashSet<XsdBO>());
        }

        /// <summary>
        /// Searches the schema tree, visiting each schema once so that import cycles end.
        /// </summary>
        private XsdBO CheckTaxonomyLoaded(string xsdName, XsdBO xsd, HashSet<XsdBO> visited)
        {
            // A schema already seen in this search returns null. This ends the walk on import
            // cycles instead of recursing forever.
            if (!visited.Add(xsd))
                return null;
            // The match is on file name only, so two schemas with the same file name in different
            // folders count as the same schema.
            if (xsd.XsdName == xsdName)
                return xsd;
            if (xsd.ImportedXsds != null)
            {
                // The search is depth-first in ImportedXsds order, and the first match wins.
                foreach (XsdBO xsdTemp in xsd.ImportedXsds)
                {
                    var tempXsd = CheckTaxonomyLoaded(xsdName, xsdTemp, visited);
                    if (tempXsd != null)
                        return tempXsd;
                }
            }
            return null;
        }

        /// <summary>
        /// Handle XSD Imports
        /// </summary>
        /// <param name="xsd">XSD Object</param>
        /// <param name="loadImportComplete">if set to <c>true</c> [load import complete].</param>
        /// <param name="worker">Background worker</param>
        /// <param name="stepLen"></param>
        public void HandleImports(XsdBO xsd, bool loadImportComplete, BackgroundWorker worker, double? stepLen = null)
        {
            // Both LoadEntireTaxonomy and the recursive calls can reach here with an empty import
            // set, so this returns at once.
            if (xsd.Imports == null)
            {
                return;
            }
            // The count includes imports that are skipped below, so the skipped ones are credited
            // after the loop.
            int iCountOfIterations = xsd.Imports.Count;
            int iCountOfPasses = 0;
            double progressStep = 0;
            if (stepLen != null)
            {
                // With zero imports this divides by zero and gives Infinity or NaN. The loop and
                // the top-up then both do nothing, so that value is never added.
                progressStep = stepLen.Value / iCountOfIterations;
            }
            foreach (ImportBO import in xsd.Imports)
            {
                // Cancellation is checked before each import and ends the whole load with an
                // exception.
                StopLoadingIfUserCanceled(worker);
                //For Schemas which are already read as part of the base taxonomy
                if (import.Namespace.ToLower() == "http://www.xbrl.org/2003/linkbase"
                    || import.Namespace.ToLower() == "http://www.xbrl.org/2003/instance"
                    || import.Namespace.ToLower() == "http://xbrl.org/2005/xbrldt"
                    || import.Namespace.ToLower() == "http://www.xbrl.org/2003/xlink"
                    || import.Namespace.ToLower() == "http://www.w3.org/1999/xlink"
                    || import.Namespace.ToLower() == "http://www.xbrl.org/2006/ref")
                {
                    continue;
                }

                // Backslashes are normalized before splitting, so "a\\b/c.xsd" yields "c.xsd".
                // That name is used both for the duplicate check and for the status message.
                string[] xsdNameArray = import.SchemaLocation.Replace('\\', '/').Split('/');
                string xsdName = xsdNameArray[xsdNameArray.Length - 1];
                OnActionDelegate(xsdName);
                XsdBO importXsd = null;
                // The search runs over the whole tree from the root, not only this schema's
                // subtree, so a schema imported from two places is loaded once and shared.
                var loadedXsd = CheckTaxonomyLoaded(xsdName, _mMainXsd);
                var handled = false;
                if (loadedXsd == null)
                {
                    try
                    {
                        // SchemaLocation is resolved against the import's ActualPath. Any failure
                        // propagates, so a single broken import aborts the whole load.
                        importXsd = LoadTaxonomy(GetPathForFile(import.ActualPath, import.SchemaLocation), loadImportComplete, worker);
                    }
                    catch
                    {
                        throw;
                    }
                }
                else
                {
                    // Marks a reused schema so that its imports, which were already walked when it
                    // was first loaded, are not walked again.
                    handled = true;
                    importXsd = loadedXsd;
                }

                if (xsd.ImportedXsds == null)
                    xsd.ImportedXsds = new List<XsdBO>();

                // Errors travel upward one level for each recursion step, so the root's HasError
                // is set when any schema below it reports an error.
                if (importXsd != null && importXsd.HasError)
                {
                    xsd.HasError = true;
                }
                if (importXsd != null)
                {
                    xsd.ImportedXsds.Add(importXsd);
                    // The recursive call passes no step length, so nested imports never move the
                    // progress bar. Only the direct imports of the entry schema do.
                    if (!handled)
                        HandleImports(importXsd, loadImportComplete, worker);
                }
                if (stepLen != null)
                {
                    iCountOfPasses += 1;
                    // Adds one share for each import that was processed or reused. Skipped
                    // namespaces are not counted here.
                    CurrentLoadTaxonomiesProgress += progressStep;
                    OnActionDelegate("*", CurrentLoadTaxonomiesProgress);
                }
            }
            // Credits the skipped imports so that the full step length is always added. With a
            // step of 5 and 4 imports of which 1 is skipped, 3 × 1.25 is added in the loop and
            // 1.25 here.
            if (stepLen != null && iCountOfPasses < iCountOfIterations)
            {
                CurrentLoadTaxonomiesProgress += (progressStep * (iCountOfIterations - iCountOfPasses));
                OnActionDelegate("*", CurrentLoadTaxonomiesProgress);
            }
        }

        /// <summary>
        /// Stops the loading if the user has canceled the request.
        /// </summary>
        /// <param name="worker">The background worker.</param>
        private static void StopLoadingIfUserCanceled(BackgroundWorker worker)
        {
            // A null worker disables cancellation checks. Cancelling raises a plain Exception with
            // a fixed message, which callers see like any other failure.
            if ((worker != null && worker.CancellationPending))
            {
                throw new Exception("Загрузка была прервана");
            }
        }


        /// <summary>
        /// Loads Elements and Label links, and attaches Presentation and Definition linkbases
        /// </summary>
        /// <param name="actualPath">Local/Online Path of the Schema</param>
        /// <param name="loadAllLinkBases">if set to <c>true</c> [load all link bases].</param>
        /// <param name="worker">The background worker.</param>
        /// <returns></returns>
        public XsdBO LoadTaxonomy(string actualPath, bool loadAllLinkBases, BackgroundWorker worker)
        {
            // Created before the try block so that the catch handlers can record an error on it
            // before rethrowing.
            var xsdBo = new XsdBO();
            try
            {
                var xsdNameArray = actualPath.Split('\\');
                if (xsdNameArray.Length == 1)
                {
                    xsdNameArray = actualPath.Split('/');
                }
                if (actualPath.StartsWith("http"))
                    xsdNameArray = actualPath.Split('/');

                var xsdName = xsdNameArray[xsdNameArray.Length - 1];
                OnActionDelegate(xsdName);
                ProgressChanged?.Invoke(actualPath, FileStatus.Reading, 0);

                // Maps the path to a file under the taxonomies folder, or throws when it cannot be
                // mapped or the file does not exist.
                var sActualSchemaPath = GetActualPath(actualPath);
                // The cache is keyed by the resolved local path and PartPathTaxonomies. A null
                // result means no cached copy exists.
                object temp = _mSrDr.Deserialize(sActualSchemaPath, PartPathTaxonomies);
                StopLoadingIfUserCanceled(worker);
                if (temp == null)//temp doesn't exist, need to create it and serialize for next time
                {
                    // On a cache miss, the parsed schema gets its path and name before being
                    // serialized, so the cached copy carries them.
                    xsdBo = ReadTaxonomySchema(sActualSchemaPath, actualPath, worker);
                    xsdBo.ActualSchemaPath = sActualSchemaPath;
                    xsdBo.XsdName = xsdName;
                    _mSrDr.Serialize(sActualSchemaPath, xsdBo, PartPathTaxonomies);
                }
                else
                {
                    xsdBo = (XsdBO)temp;
                    // A cached schema keeps the name it was saved with, while the path is
                    // recomputed for the current folder layout.
                    xsdBo.ActualSchemaPath = GetActualPath(actualPath);
                }
                var lstLabs = new List<string>();
                var lstCals = new List<string>();
                var lstDefs = new List<string>();
                var lstPres = new List<string>();
                var lstRefLis = new List<string>();

                // Each linkbase href is resolved against the original actualPath. Remote schemas
                // therefore resolve hrefs as URLs, which GetActualPath then maps to local files.
                foreach (LinkBaseRefBO lrbTemp in xsdBo.LinkbaseRefs)
                {
                    StopLoadingIfUserCanceled(worker);
                    var linkbasePath = GetPathForFile(actualPath, lrbTemp.Href);

                    if (lrbTemp.LinkBaseType == LinkBaseType.calculationLink)
                    {
                        lstCals.Add(GetActualPath(linkbasePath));
                    }
                    else if (lrbTemp.LinkBaseType == LinkBaseType.definitionLink)
                    {
                        lstDefs.Add(GetActualPath(linkbasePath));
                    }
                    else if (lrbTemp.LinkBaseType == LinkBaseType.labelLink)
                    {
                        lstLabs.Add(GetActualPath(linkbasePath));
                    }
                    else if (lrbTemp.LinkBaseType == LinkBaseType.presentationLink)
                    {
                        lstPres.Add(GetActualPath(linkbasePath));
                    }
                    else if (lrbTemp.LinkBaseType == LinkBaseType.referenceLink)
                    {
                        lstRefLis.Add(GetActualPath(linkbasePath));
                    }
                }
                // The linkbase lists are replaced on every load, so a cached schema never carries
                // linkbases from an earlier run. Each linkbase is cached separately under its own
                // path.
                xsdBo.PresLink = new List<PresentationLinkbaseBO>();
                xsdBo.DefLink = new List<DefinitonLinkbaseBO>();
                xsdBo.LabLink = new List<LabelLinkbaseBO>();
                xsdBo.CalcLink = new List<CalculationLinkbaseBO>();

                string linkBaseName = "";
                string[] localArr = null;

                // The flag controls only presentation and definition linkbases. Label linkbases
                // below are loaded in every case.
                if (loadAllLinkBases)
                {
                    if (lstPres.Count > 0)
                    {
                        foreach (string presPath in lstPres)
                        {
                            StopLoadingIfUserCanceled(worker);
                            if (string.IsNullOrEmpty(presPath))
                                continue;
                            // Presentation names get their parent folder as a prefix to tell apart
                            // files with the same name. "C:\\tax\\pres\\a-pre.xml" becomes
                            // "pres_a-pre.xml". Definition and label names use the file name only.
                            localArr = presPath.Split('\\');
                            linkBaseName = localArr[localArr.Length - 1];
                            if (localArr.Length > 2)
                            {
                                linkBaseName = localArr[localArr.Length - 2] + "_" + linkBaseName;
                            }
                            //Report the presentation linkbase to be loaded
                            OnActionDelegate(linkBaseName);
                            ProgressChanged?.Invoke(linkBaseName, FileStatus.Reading, 20);

                            // Each linkbase file has its own cache entry, independent of the
                            // schema's entry.
                            temp = _mSrDr.Deserialize(presPath, PartPathTaxonomies);
                            if (temp == null)
                            {
                                //temp doesn't exist, need to create it and serialize for next time
                                var pres = ReadPresentationLinkbase(presPath, worker);
                                // The name is assigned before serialization, so a cached copy
                                // keeps it and the cache-hit branch needs no renaming.
                                pres.LinkBaseName = linkBaseName;
                                // Additions to the schema's linkbase lists are made while holding
                                // a lock on the schema object.
                                lock (xsdBo)
                                {
                                    xsdBo.PresLink.Add(pres);
                                }
                                _mSrDr.Serialize(presPath, pres, PartPathTaxonomies);
                            }
                            else
                            {
                                lock (xsdBo)
                                {
                                    xsdBo.PresLink.Add((PresentationLinkbaseBO)temp);
                                }
                            }
                        }
                    }

                    if (lstDefs.Count > 0)
                    {
                        foreach (string defLinPath in lstDefs)
                        {
                            StopLoadingIfUserCanceled(worker);
                            if (string.IsNullOrEmpty(defLinPath))
                                continue;
                            localArr = defLinPath.Split('\\');
                            linkBaseName = localArr[localArr.Length - 1];
                            //Report the definition linkbase to be loaded
                            OnActionDelegate(linkBaseName);

                            // Same cache pattern as the presentation loop: reuse the cached copy,
                            // or parse and then serialize.
                            temp = _mSrDr.Deserialize(defLinPath, PartPathTaxonomies);
                            if (temp == null)
                            {
                                //temp doesn't exist, need to create it and serialize for next time
                                var defLin = ReadDefinitionLinkbase(defLinPath, worker);
                                defLin.LinkBaseName = linkBaseName;
                                lock (xsdBo)
                                {
                                    xsdBo.DefLink.Add(defLin);
                                }
                                _mSrDr.Serialize(defLinPath, defLin, PartPathTaxonomies);
                            }
                            else
                            {
                                lock (xsdBo)
                                {
                                    xsdBo.DefLink.Add((DefinitonLinkbaseBO)temp);
                                }
                            }
                        }
                    }
                }

                if (lstLabs.Count > 0)
                {
                    foreach (string labLinPath in lstLabs)
                    {
                        StopLoadingIfUserCanceled(worker);
                        if (string.IsNullOrEmpty(labLinPath))
                            continue;
                        localArr = labLinPath.Split('\\');
                        linkBaseName = localArr[localArr.Length - 1];
                        //Report the label linkbase to be loaded
                        OnActionDelegate(linkBaseName);
                        ProgressChanged?.Invoke(linkBaseName, FileStatus.Reading, 80);
                        // Label linkbases are reported at 80 percent, after presentation linkbases
                        // at 20.
                        temp = _mSrDr.Deserialize(labLinPath, PartPathTaxonomies);
                        if (temp == null)
                        {
                            //temp doesn't exist, need to create it and serialize for next time
                            var ll = ReadLabelLinkbase(labLinPath, worker);
                            ll.LinkBaseName = linkBaseName;
                            lock (xsdBo)
                            {
                                xsdBo.LabLink.Add(ll);
                            }
                            _mSrDr.Serialize(labLinPath, ll, PartPathTaxonomies);
                        }
                        else
                        {
                            lock (xsdBo)
                            {
                                xsdBo.LabLink.Add((LabelLinkbaseBO)temp);
                            }
                        }
                    }
                }
            }
            catch (FileNotFoundException e)
            {
                // The error kind is recognized by the exception's Message text.
                // "FileDownloadFailed" is the message GetActualPath uses when a download fails,
                // and the file name is recorded as the failed item.
                if (xsdBo != null)
                {
                    if (e.Message == "FileDownloadFailed")
                    {
                        xsdBo.HasError = true;
                        xsdBo.XsdErrors = new XsdError { FileDownloadFailed = e.FileName };
                    }
                    else if (e.Message == "FileNotFound")
                    {
                        xsdBo.HasError = true;
                        xsdBo.XsdErrors = new XsdError { FileNotFound = e.FileName };
                    }
                }
                // Rethrows with the original stack, so the caller of LoadTaxonomy receives the
                // exception, not the marked schema.
                throw;
            }
            catch (Exception e)
            {
                // Any other failure is recorded as an invalid file. Reader errors arrive wrapped
                // by the Read* methods, so FileInvalid holds the wrapper's message, which names
                // the method and the file.
                if (xsdBo != null)
                {
                    xsdBo.HasError = true;
                    xsdBo.XsdErrors = new XsdError { FileInvalid = e.Message };
                }
                throw;
            }
            return xsdBo;
        }

        /// <summary>
        /// Downloads Online File to a temporary location or validates the same,does the same for Local Paths as well, and return the local path
        /// </summary>
        /// <param name="xsdPath">XSD Path</param>
        /// <returns>Actual Path</returns>
        private string GetActualPath(string xsdPath)
        {
            // Percent-escapes are decoded first, so "a%20b.xsd" becomes "a b.xsd". UrlDecode also
            // turns "+" into a space.
            xsdPath = HttpUtility.UrlDecode(xsdPath);
            if (xsdPath.StartsWith("http"))
            {
                // Translates the address through the catalog prefixes. When no prefix matches,
                // this call throws.
                xsdPath = ChangeHttpAddressesToLocalFromMetaInfo(xsdPath);
            }
            if (xsdPath.StartsWith("http"))
            {
                // Downloads go into the static DownloadFilesPath, which is created on demand.
                var path = DownloadFilesPath;
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }

                var temp = xsdPath.Split('/');
                var docname = temp[temp.Length - 1];
                // The file is stored under the last URL segment, and an existing file with that
                // name is reused. Two URLs that end in the same file name therefore share one
                // download.
                if (!File.Exists(Path.Combine(path, docname)))
                {
                    try
                    {
                        IWebProxy defaultWebProxy = WebRequest.DefaultWebProxy;
                        defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;
                        var wb = new WebClient { Proxy = defaultWebProxy };
                        // Explicit proxy settings replace the default proxy. The `true` argument
                        // makes local addresses bypass the proxy.
                        if (_mProxyObj != null)
                        {
                            var px = new WebProxy(_mProxyObj.Server + ":" + _mProxyObj.Port, true) { Credentials = new NetworkCredential(_mProxyObj.Username, _mProxyObj.Password, _mProxyObj.Domain) };
                            wb.Proxy = px;
                        }
                        ProgressChanged?.Invoke(xsdPath, FileStatus.Downloading, 0);
                        wb.DownloadFile(xsdPath, Path.Combine(path, docname));
                        ProgressChanged?.Invoke(xsdPath, FileStatus.Downloadcompleted, 100);
                        xsdPath = Path.Combine(path, docname);
                    }
                    catch
                    {
                        // Every download error becomes a FileNotFoundException with the message
                        // "FileDownloadFailed" and the URL as FileName, the form LoadTaxonomy
                        // checks for.
                        throw new FileNotFoundException("FileDownloadFailed", xsdPath);
                    }
                }
                else
                {
                    xsdPath = Path.Combine(path, docname);
                }
            }

            // Normalizes to backslashes so that the search for PartPathTaxonomies, which uses
            // backslashes, can match.
            xsdPath = xsdPath.Replace('/', '\\');


            // Locates the "\\folder\\version\\" segment. Everything before it is discarded, so
            // files are always taken from the configured taxonomies folder, whatever root the
            // input path had.
            var partIndexInPath = xsdPath.IndexOf(PartPathTaxonomies);
            if (partIndexInPath < 0)
            {
                throw new Exception("Невозможно найти файл в загружаемой таксономии" + xsdPath);
            }
            // For "D:\\x\\tax\\1.0\\a\\b.xsd", with part "\\tax\\1.0\\" and root "C:\\T\\", the
            // result is "C:\\T\\tax\\1.0\\a\\b.xsd". The trims prevent doubled backslashes at the
            // join.
            string sLink = _pathToTaxonomiesFolder.TrimEnd('\\') + "\\" + xsdPath.Substring(partIndexInPath).TrimStart('\\');

            // Existence is checked only after rebasing, so the file must be present under the
            // taxonomies folder.
            if (!File.Exists(sLink))
                throw new FileNotFoundException("Не найден файл схемы:" + sLink, sLink);
            return sLink;
        }

        /// <summary>
        /// Changes Http Addresses To Local From Meta Info
        /// </summary>
        /// <param name="xsdPath">Xsd path</param>
        /// <returns>XSD Path</returns>
        public string ChangeHttpAddressesToLocalFromMetaInfo(string xsdPath)
        {
            // The first key in enumeration order that is a prefix of the path wins. Keys are not
            // ranked by length.
            foreach (var metaInfo in _metaInfoList)
            {
                if (xsdPath.StartsWith(metaInfo.Key))
                {
                    // Replace substitutes every occurrence of the key, not only the leading one,
                    // and then converts slashes to backslashes.
                    xsdPath = xsdPath.Replace(metaInfo.Key, metaInfo.Value).Replace("/", "\\");
                    break;
                }
            }
            // Any address still remote after mapping is rejected, so the catalog must cover every
            // external reference the taxonomy uses.
            if (xsdPath.StartsWith("http"))
            {
                throw new Exception("Файл " + xsdPath + " ссылается на внешний ресурс. Таксономия не укомплектована полностью или не правильно сконфигурирована, имеются ссылки на внешние ресурсы.");
            }
            return xsdPath;
        }

        /// <summary>
        /// Gets the path for file.
        /// </summary>
        /// <param name="taxonomyPath">Taxonomy Path</param>
        /// <param name="relativePath">Relative Path</param>
        /// <returns></returns>
        private string GetPathForFile(string taxonomyPath, string relativePath)
        {
            // An absolute http reference is returned unchanged, whatever the base path is.
            if (relativePath.StartsWith("http")) return relativePath;
            // With no base path, the reference is returned as given.
            if (taxonomyPath == null) return relativePath;
            if (taxonomyPath.StartsWith("http"))
            {
                var uri = new Uri(new Uri(taxonomyPath), relativePath);
                return uri.AbsoluteUri;
            }
            // The base must be an absolute local path, because a relative one makes the Uri
            // constructor throw UriFormatException. "C:\\t\\a\\b.xsd" with "c.xml" gives
            // "C:\\t\\a\\c.xml".
            var uriA = new Uri(new Uri(taxonomyPath), relativePath);
            return uriA.LocalPath;
        }

        /// <summary>
        /// Reads the Taxonomy Schema
        /// </summary>
        /// <param name="schemaPath">The schema path.</param>
        /// <param name="actualPath">actualPath</param>
        /// <param name="worker">Background worker</param>
        public XsdBO ReadTaxonomySchema(string schemaPath, string actualPath, BackgroundWorker worker)
        {
            try
            {
                // The cancellation exception is raised inside the try block, so it also reaches
                // the caller wrapped.
                StopLoadingIfUserCanceled(worker);
                var xsdReader = new Controller.XsdReader();
                return xsdReader.ReadSchema(schemaPath, actualPath);
            }
            catch (Exception e)
            {
                // Wraps every failure with the method name and schema path and keeps the original
                // as InnerException.
                throw new Exception("Метод ReadTaxonomySchema, сериализация файла " + schemaPath, e);
            }
        }

        /// <summary>
        /// Get Type Attributes For Element
        /// </summary>
        /// <param name="temp">ElementBO</param>
        /// <param name="elements">XElement</param>
        private void GetTypeAttributesForElement(ElementBO temp, IEnumerable<XElement> elements)
        {
            // Walks all descendants depth-first, so a later restriction, pattern or length element
            // overwrites an earlier one.
            foreach (XElement element in elements)
            {
                switch (element.Name.LocalName)
                {
                    case "restriction":
                        // The "xbrli:" prefix is stripped before parsing the name as an XsdType. A
                        // missing attribute or an unknown type leaves Type unchanged.
                        try { temp.Type = (XsdType)Enum.Parse(typeof(XsdType), element.Attribute("base").Value.Replace("xbrli:", "")); }
                        catch { }
                        break;
                    case "pattern":
                        try { temp.Pattern = element.Attribute("value").Value; }
                        catch { }
                        break;
                    case "length":
                        // A non-numeric or missing value leaves Length unchanged.
                        try { temp.Length = Int32.Parse(element.Attribute("value").Value); }
                        catch { }
                        break;
                }
                GetTypeAttributesForElement(temp, element.Elements());
            }
        }

        /// <summary>
        /// Reads the Label Linkbase
        /// </summary>
        /// <param name="labLinPath">The lab lin path.</param>
        /// <param name="worker">Background worker</param>
        /// <returns>Label Link Base</returns>
        public LabelLinkbaseBO ReadLabelLinkbase(string labLinPath, BackgroundWorker worker)
        {
            try
            {
                // Checking here means a pending cancellation stops the load before the file is
                // opened.
                StopLoadingIfUserCanceled(worker);
                LabelLinkbaseBO labLinkBase;
                // The using block disposes the reader even when reading throws.
                using (var mLbLlxr = new Controller.LabelLinkbaseXmlReader(labLinPath))
                {
                    labLinkBase = mLbLlxr.ReadLabelLinkbase();
                }
                return labLinkBase;
            }
            catch (Exception e)
            {
                // Wraps failures with the method name and the linkbase path, keeping the cause as
                // InnerException.
                throw new Exception("Метод ReadLabelLinkbase, сериализация файла " + labLinPath, e);
            }
        }

        /// <summary>
        /// Read Definition Linkbase
        /// </summary>
        /// <param name="defLinPath">Def Lin Path</param>
        /// <param name="worker">Background worker</param>
        /// <returns></returns>
        public DefinitonLinkbaseBO ReadDefinitionLinkbase(string defLinPath, BackgroundWorker worker)
        {
            try
            {
                StopLoadingIfUserCanceled(worker);
                DefinitonLinkbaseBO definitonLinkBase;
                // Disposed by the using block, as with the label reader.
                using (var definitonLinkbaseReader = new DefinitonLinkbaseXmlReader(defLinPath))
                {
                    definitonLinkBase = definitonLinkbaseReader.ReadDefinitionLinkbase();
                }
                return definitonLinkBase;
            }
            catch (Exception e)
            {
                throw new Exception("Метод ReadDefinitionLinkbase, сериализация файла " + defLinPath, e);
            }
        }

        /// <summary>
        /// Defines the cube.
        /// </summary>
        /// <param name="dsDefLin">The dataset of deflink's.</param>
        /// <param name="defLinkId">Definition Link id.</param>
        /// <param name="hypercubes">The List of hypercube's.</param>
        /// <param name="temp">The hypercube list for temporary saving</param>
        /// <param name="worker">The background worker.</param>
        /// <param name="mDtDefArcLocalDefaultView">Def Arc DefaultView as IList</param>
        private void DefineCube(DataSet dsDefLin, int defLinkId, List<HyperCubeBO> hypercubes, HyperCubeBO temp, BackgroundWorker worker, System.Collections.IList mDtDefArcLocalDefaultView)
        {
            //получаем ключевые измерения гиперкуба в дейтасет
            temp.Dimensions = GetDimensions(dsDefLin, worker, mDtDefArcLocalDefaultView);
            // Dimensions are built first. The list passed in is enumerated while
            // GetDomainsForDimension rewrites _mDtDefArc's DefaultView filter, so it must be a
            // separate list of rows, not that live view.
            GetHycPrimaryElement(defLinkId, temp, worker);
            hypercubes.Add(temp);
        }

        private void GetHycPrimaryElement(int defLinkId, HyperCubeBO temp, BackgroundWorker worker)
        {
            // Clears the definition-arc filter left by earlier steps before the primary-element
            // walk.
            _mDtDefArc.DefaultView.RowFilter = "";
            temp.HycPrimElement = new HycElement { Id_Label = temp.HypercubeDefinedOn };
            // Finds the locator in this definition link whose label equals the hypercube's anchor.
            // GetRowFromFilter returns null when none matches, and the element is then left
            // without an href or children.
            var dr4 = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + defLinkId + " and label='" + temp.HycPrimElement.Id_Label + "'", "label", temp.HycPrimElement.Id_Label);
            if (dr4 != null)
            {
                // GetHref strips directories, so the href becomes "file.xsd#id". GetHycElements
                // matches locators by this suffix.
                temp.HycPrimElement.Href = GetHref(dr4["href"].ToString());

                try { temp.HycPrimElement.Id_Title = dr4["title"].ToString(); }
                catch (Exception) { }
                // Builds the domain-member tree below the primary element recursively.
                GetHycElements(temp.HycPrimElement, defLinkId, worker);
            }
        }

        private List<HycDimension> GetDimensions(DataSet dsDefLin, BackgroundWorker worker, System.Collections.IList mDtDefArcLocalDefaultView)
        {
            var hycDimensions = new List<HycDimension>();

            // Arcs marked use="prohibit" are skipped. When the table has no "use" column, the
            // lookup throws and the arc is kept.
            foreach (DataRowView drvDefArc in mDtDefArcLocalDefaultView)
            {
                //игнорируем измерения которые нельзя использовать
                try { if (drvDefArc["use"].ToString() == "prohibit") continue; } catch (Exception) { }
                // Each arc's own link id scopes its locator and domain lookups.
                var hypercubeDefLinkId = Convert.ToInt32(drvDefArc["definitionLink_id"]);
                var tempDim = new HycDimension();
                try
                {
                    if (drvDefArc.Row.Table.Columns.Contains("targetRole"))
                    {
                        tempDim.TargetRoleRef = drvDefArc["targetRole"].ToString();
                    }
                }
                catch { }
                tempDim.Dimension_Label = drvDefArc["to"].ToString();
                // A locator with this label must exist in the same link, because its href is read
                // at once.
                var drvHref = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + hypercubeDefLinkId + " and label='" + tempDim.Dimension_Label + "'", "label", tempDim.Dimension_Label);
                tempDim.Href = GetHref(drvHref["href"].ToString());
                // Keeps the unmodified href next to the shortened one.
                tempDim.Initial_Dimension_Href = drvHref["href"].ToString();
                try { tempDim.Dimension_Title = drvHref["title"].ToString(); }
                catch (Exception) { }
                tempDim.ArcRole = ArcRole.Hypercube_Dimension;
                // Attaches the dimension's domain tree before adding the dimension.
                hycDimensions.Add(GetDomainsForDimension(dsDefLin, hypercubeDefLinkId, tempDim, worker));
            }
            return hycDimensions;
        }

        private HycDimension GetDomainsForDimension(DataSet dsDefLin, int hycDefLink, HycDimension hycDim, BackgroundWorker worker)
        {
            // The filter is set on _mDtDefArc but the loop reads dsDefLin's definitionArc view, so
            // the two must be the same table for the filter to apply.
            _mDtDefArc.DefaultView.RowFilter = "from='" + hycDim.Dimension_Label + "' and arcrole='http://xbrl.org/int/dim/arcrole/dimension-domain' and definitionLink_id=" + hycDefLink;
            foreach (DataRowView drv in dsDefLin.Tables["definitionArc"].DefaultView)
            {
                StopLoadingIfUserCanceled(worker);
                //игнорируем домены которые нельзя использовать
                try { if (drv["use"].ToString() == "prohibit") continue; } catch (Exception) { }

                var tempHycDomain = new HycDomain { ArcRole = ArcRole.Dimension_Domain, Domain_Label = drv["to"].ToString() };
                // The domain's locator is looked up by label within the same definition link.
                var drvHref = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + hycDefLink + " and label='" + tempHycDomain.Domain_Label + "'", "label", tempHycDomain.Domain_Label);
                tempHycDomain.Initial_Domain_Href = drvHref["href"].ToString();
                tempHycDomain.Href = GetHref(drvHref["href"].ToString());

                try { tempHycDomain.Domain_Title = drvHref["title"].ToString(); }
                catch (Exception) { }

                if (hycDim.Domains == null) hycDim.Domains = new List<HycDomain>();
                hycDim.Domains.Add(tempHycDomain);

                // Each domain's members are added recursively through domain-member arcs.
                GetHycDomains(hycDefLink, tempHycDomain, worker);
            }
            return hycDim;
        }

        private void GetHycElements(HycElement primEl, int defLinkId, BackgroundWorker worker)
        {
            // Finds every locator whose href ends with the element's shortened href. This
            // reconnects "file.xsd#id" to full hrefs that still carry a directory.
            var rows = GetRowsFromFilter_LikeEnd(_mDtLoc, "definitionLink_id=" + defLinkId + " and href LIKE '*" + primEl.Href + "'", "href", primEl.Href);
            var rowLabelFilter = "";
            bool firstRow = true;
            var labels = new HashSet<string>();
            foreach (var row in rows)
            {
                if (!firstRow)
                {
                    rowLabelFilter += " or ";
                }
                // For locators "A" and "B" the filter becomes "from='A'  or from='B' ", which is
                // then wrapped in parentheses and combined with the arcrole and link id.
                rowLabelFilter += "from='" + row["label"] + "' ";
                labels.Add(row["label"].ToString());
                firstRow = false;
            }
            // When no locator matches, the filter starts with empty parentheses, and the invalid
            // expression throws from the RowFilter setter.
            var rowsDefArc = GetRowsFromFilter(_mDtDefArc, "(" + rowLabelFilter + ") and arcrole='http://xbrl.org/int/dim/arcrole/domain-member' and definitionLink_id=" + defLinkId, "from", labels);
            foreach (DataRowView drv in rowsDefArc)
            {
                StopLoadingIfUserCanceled(worker);

                //игнорируем
                try { if (drv["use"].ToString() == "prohibit") continue; } catch (Exception) { }

                if (primEl.Children == null) primEl.Children = new List<HycElement>();

                var tempHycElement = new HycElement { Id_Label = drv["to"].ToString() };

                // Each child's own locator gives its href and title.
                var drvHref = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + defLinkId + " and label='" + tempHycElement.Id_Label + "'", "label", tempHycElement.Id_Label);
                tempHycElement.Href = GetHref(drvHref["href"].ToString());

                try { tempHycElement.Id_Title = drvHref["title"].ToString(); }
                catch (Exception) { }

                try { tempHycElement.Use = drv["use"].ToString(); }
                catch (Exception) { }

                // The order is converted with the current culture first. If that fails, dots are
                // replaced with commas and the conversion is retried, and a second failure leaves
                // Order unchanged.
                try { tempHycElement.Order = Convert.ToDouble(drv["order"]); }
                catch (Exception)
                {
                    try { tempHycElement.Order = Convert.ToDouble((drv["order"].ToString()).Replace(".", ",")); } catch (Exception) { }
                }

                primEl.Children.Add(tempHycElement);
                // Recurses depth-first, so each child's subtree is complete before the next
                // sibling is processed.
                GetHycElements(tempHycElement, defLinkId, worker);
            }
        }

        private void GetHycDomains(int defHycLink, HycDomain hycDomain, BackgroundWorker worker)
        {
            // Selects the domain-member arcs that start at this domain within the given definition
            // link.
            _mDtDefArc.DefaultView.RowFilter = "from='" + hycDomain.Domain_Label + "' and definitionLink_id=" + defHycLink + " and  arcrole='http://xbrl.org/int/dim/arcrole/domain-member'";
            foreach (DataRowView drv in _mDtDefArc.DefaultView)
            {
                StopLoadingIfUserCanceled(worker);

                //игнорируем
                try { if (drv["use"].ToString() == "prohibit") continue; } catch (Exception) { }

                var tempHycDomain = new HycDomain { Domain_Label = drv["to"].ToString() };

                var drvHref = GetRowFromFilter(_mDtLoc, "definitionLink_id=" + defHycLink + " and label='" + tempHycDomain.Domain_Label + "'", "label", tempHycDomain.Domain_Label);
                tempHycDomain.Initial_Domain_Href = drvHref["href"].ToString();
                tempHycDomain.Href = GetHref(drvHref["href"].ToString());

                try { tempHycDomain.Domain_Title = drvHref["title"].ToString(); }
                catch (Exception) { }

                // Marks nested domains as domain members. The top-level domains built by
                // GetDomainsForDimension carry Dimension_Domain.
                tempHycDomain.ArcRole = ArcRole.Domain_Member;

                if (hycDomain.ChildDomains == null) hycDomain.ChildDomains = new List<HycDomain>();
                hycDomain.ChildDomains.Add(tempHycDomain);

                GetHycDomains(defHycLink, tempHycDomain, worker);
            }
        }

        /// <summary>
        /// Read Calculation Linkbase
        /// </summary>
        /// <param name="calcLinPath">Calculation Linkbase Path</param>
        /// <param name="worker">Background worker</param>
        /// <returns>Calculation Linkbase</returns>
        public CalculationLinkbaseBO ReadCalculationLinkbase(string calcLinPath, BackgroundWorker worker)
        {
            // Loads the whole file into a DataSet whose tables are inferred from the XML, giving
            // tables such as loc, calculationArc, calculationLink and roleRef, linked by "_id"
            // columns.
            var calcLinkbase = new CalculationLinkbaseBO();
            var fileNameArray = calcLinPath.Split('\\');
            calcLinkbase.Href = fileNameArray[fileNameArray.Length - 1];
            calcLinkbase.CalculationLinks = new List<CalculationLinkBO>();

            var ds = new DataSet();
            ds.ReadXml(calcLinPath);
            // Replaces the shared locator and arc tables, so calls like this one must not overlap
            // with other tree builders.
            _mDtLoc = ds.Tables["loc"];
            _mDtCalArc = ds.Tables["calculationArc"];

            foreach (DataRow row in ds.Tables["calculationLink"].Rows)
            {
                StopLoadingIfUserCanceled(worker);

                var extendedLinkLinkId = Convert.ToInt32(row["calculationLink_id"]);
                var tempCalculationLink = new CalculationLinkBO { ExtendedLinkRole = row["role"].ToString() };
                // The link's role must have a matching roleRef, because index 0 is read without a
                // check.
                var drvRoleRef = ds.Tables["roleRef"].Select("roleURI='" + tempCalculationLink.ExtendedLinkRole + "'");
                tempCalculationLink.Href = drvRoleRef[0]["href"].ToString();

                // Every "to" label in this link is collected in order to find its roots.
                _mDtCalArc.DefaultView.RowFilter = "calculationLink_id=" + extendedLinkLinkId;
                var lstCalcArcs = new List<string>();
                foreach (DataRowView drvCalculationArc in _mDtCalArc.DefaultView)
                {
                    lstCalcArcs.Add(drvCalculationArc["to"].ToString());
                }

                var lstFrom = new List<string>();
                // The roots are the "from" labels that never appear as a "to". For arcs A→B and
                // B→C, the "to" set is {B, C}, so only A is a root.
                var dvView = new DataView(_mDtCalArc, "from not in ('" + string.Join("','", lstCalcArcs.Distinct<string>().ToArray()) + "') and calculationLink_id=" + extendedLinkLinkId, null, DataViewRowState.CurrentRows);
                foreach (DataRowView drv in dvView)
                {
                    lstFrom.Add(drv["from"].ToString());
                }

                tempCalculationLink.Calculations = new List<CalculationBO>();
                // Distinct removes repeated roots, because a parent with several arcs appears once
                // per arc.
                foreach (string calcArcs in lstFrom.Distinct())
                {
                    StopLoadingIfUserCanceled(worker);

                    var tempCalculation = new CalculationBO { Element_Label = calcArcs };
                    var drvHref = GetRowFromFilter(_mDtLoc, "calculationLink_id=" + extendedLinkLinkId + " and label='" + tempCalculation.Element_Label + "'", "label", tempCalculation.Element_Label);
                    tempCalculation.Element_Href = GetHref(drvHref["href"].ToString());

                    try { tempCalculation.Element_Title = drvHref["title"].ToString(); }
                    catch (Exception) { }

                    // Builds the whole summation tree below each root before the root is added.
                    CreateCalculationArc(tempCalculation, extendedLinkLinkId);

                    tempCalculationLink.Calculations.Add(tempCalculation);
                }
                calcLinkbase.CalculationLinks.Add(tempCalculationLink);
            }
            return calcLinkbase;
        }

        /// <summary>
        /// Creates the calculation arc.
        /// </summary>
        /// <param name="cal">The Calculation.</param>
        /// <param name="calLinkId">The Calculation link id.</param>
        private void CreateCalculationArc(CalculationBO cal, int calLinkId)
        {
            // Reads only summation-item arcs that start at this label within the same calculation
            // link.
            var dvView = new DataView(_mDtCalArc, "from='" + cal.Element_Label + "' and calculationLink_id=" + calLinkId + " and arcrole='http://www.xbrl.org/2003/arcrole/summation-item'", null, DataViewRowState.CurrentRows);
            foreach (DataRowView drv in dvView)
            {
                try { if (drv["use"].ToString() == "prohibit") continue; } catch (Exception) { }

                var tempChildCalculation = new CalculationBO { Element_Label = drv["to"].ToString() };
                var drvHref = GetRowFromFilter(_mDtLoc, "calculationLink_id=" + calLinkId + " and label='" + tempChildCalculation.Element_Label + "'", "label", tempChildCalculation.Element_Label);
                tempChildCalculation.Element_Href = GetHref(drvHref["href"].ToString());

                try { tempChildCalculation.Element_Title = drvHref["title"].ToString(); }
                catch (Exception) { }

                // Weight and order are parsed with the invariant culture, so "0.5" reads as one
                // half whatever the machine locale.
                tempChildCalculation.Weight = Convert.ToDouble(drv["weight"], System.Globalization.CultureInfo.InvariantCulture);
                tempChildCalculation.Order = Convert.ToDouble(drv["order"], System.Globalization.CultureInfo.InvariantCulture);

                try { tempChildCalculation.Title = drv["title"].ToString(); }
                catch (Exception) { }

                if (cal.Children == null) cal.Children = new List<CalculationBO>();

                // Inserts the child before the first sibling with a larger Order, keeping children
                // sorted. With orders [1, 3], a new 2 goes to index 1, and a new 3 goes after the
                // existing 3, so equal orders keep their arrival order.
                var isOrderSet = false;
                for (int i = 0; i < cal.Children.Count; i++)
                {
                    if (tempChildCalculation.Order < cal.Children[i].Order)
                    {
                        cal.Children.Insert(i, tempChildCalculation);
                        isOrderSet = true;
                        break;
                    }
                }
                if (!isOrderSet)
                {
                    cal.Children.Add(tempChildCalculation);
                }

                // Recurses depth-first into the new child.
                CreateCalculationArc(tempChildCalculation, calLinkId);
            }
        }

        /// <summary>
        /// Read the Presentation Linkbase
        /// </summary>
        /// <param name="presLinPath">Pres Lin Path</param>
        /// <param name="worker">Background worker</param>
        /// <returns>PresentationLinkbaseBO</returns>
        public PresentationLinkbaseBO ReadPresentationLinkbase(string presLinPath, BackgroundWorker worker)
        {
            try
            {
                // Checking here stops a cancelled load before the file is opened.
                StopLoadingIfUserCanceled(worker);
                PresentationLinkbaseBO presLinkBase;
                using (var mPbLlxr = new Controller.PresentationLinkbaseXmlReader(presLinPath))
                {
                    presLinkBase = mPbLlxr.ReadPresentationLinkbase();
                }
                return presLinkBase;
            }
            catch (Exception e)
            {
                // Wraps failures with the method name and path and keeps the cause as
                // InnerException.
                throw new Exception("Метод ReadPresentationLinkbase, сериализация файла " + presLinPath, e);
            }
        }

        /// <summary>
        /// Creates the presentation arc.
        /// </summary>
        /// <param name="pres">The pres.</param>
        /// <param name="presLinkId">The pres link id.</param>
        private void CreatePresentationArc(PresentationBO pres, int presLinkId)
        {
            // Locators are matched by href suffix, as in GetHycElements, so a shortened href finds
            // every locator for the same element.
            var rows = GetRowsFromFilter_LikeEnd(_mDtLoc, "presentationLink_id=" + presLinkId + " and href LIKE '*" + pres.Href + "'", "href", pres.Href);
            var rowLabelFilter = "";
            var firstRow = true;
            var labels = new HashSet<string>();
            foreach (var row in rows)
            {
                if (!firstRow)
                {
                    rowLabelFilter += " or ";
                }
                rowLabelFilter += "from='" + row["label"] + "' ";
                labels.Add(row["label"].ToString());
                firstRow = false;
            }
            var dvView = GetRowsFromFilter(_mDtPresArc, rowLabelFilter + " and arcrole='http://www.xbrl.org/2003/arcrole/parent-child' and presentationLink_id=" + presLinkId, "from", labels);
            foreach (DataRowView drv in dvView)
            {
                //игнорируем
                try { if (drv["use"].ToString() == "prohibit") continue; } catch (Exception) { }

                var tempChildPres = new PresentationBO { Element_Label = drv["to"].ToString() };
                var drvHref = GetRowFromFilter(_mDtLoc, "presentationLink_id=" + presLinkId + " and label='" + tempChildPres.Element_Label + "'", "label", tempChildPres.Element_Label);
                string originalHref = drvHref["href"].ToString();
                tempChildPres.Href = GetHref(originalHref);
                // The href must contain "#", or IndexOf returns -1 and Substring throws. The part
                // before it is the schema path.
                tempChildPres.Element_Href_Schema_Path = originalHref.Substring(0, originalHref.IndexOf("#"));

                try { tempChildPres.Element_Title = drvHref["title"].ToString(); }
                catch (Exception) { }

                tempChildPres.Order = Convert.ToDouble((drv["order"].ToString()).Replace(".", ","));
                try { tempChildPres.Show = drv["weight"].ToString(); }
                catch (Exception) { }
                try { tempChildPres.Title = drv["title"].ToString(); }
                catch (Exception) { }
                // A missing preferredLabel column, or an empty value, falls back to the
                // description string of the standard label role.
                try { tempChildPres.PreferredLabelRole = drv["preferredLabel"].ToString(); }
                catch { tempChildPres.PreferredLabelRole = ""; }
                if (tempChildPres.PreferredLabelRole == "") { tempChildPres.PreferredLabelRole = EnumExtensions.ToDescriptionString(LabelRole.label); }

                if (pres.Children == null) pres.Children = new List<PresentationBO>();

                // Keeps children sorted by Order with the same insertion rule as
                // CreateCalculationArc.
                bool isOrderSet = false;
                for (int i = 0; i < pres.Children.Count; i++)
                {
                    if (tempChildPres.Order < pres.Children[i].Order)
                    {
                        pres.Children.Insert(i, tempChildPres);
                        isOrderSet = true;
                        break;
                    }
                }
                if (!isOrderSet)
                {
                    pres.Children.Add(tempChildPres);
                }

                // Recurses into the child to build its own children.
                CreatePresentationArc(tempChildPres, presLinkId);
            }
        }

        /// <summary>
        /// Queries the table with the filter and returns the required values
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="rowFilter">RowFilter</param>
        /// <param name="nameField">The name field.</param>
        /// <param name="value">Value to look for.</param>
        /// <returns>DataRowView</returns>
        private DataRowView GetRowFromFilter(DataTable dt, string rowFilter, string nameField, string value)
        {
            DataRowView drvRow = null;
            // The filter stays set on the table's DefaultView after return, which affects any
            // later enumeration of that view.
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                // The exact string comparison re-checks the filter's match, since DataView filters
                // follow the table's CaseSensitive setting. The first row whose value matches
                // exactly is returned, and null is returned when none does.
                foreach (DataRowView drv in dt.DefaultView)
                {
                    if (!String.IsNullOrEmpty(nameField) && drv[nameField].ToString() == value)
                        return drv;
                }
            }
            catch (Exception)
            {
                // On an enumeration error, the first row of the filtered view is returned without
                // the exact-match check.
                return dt.DefaultView[0];
            }
            return drvRow;
        }

        /// <summary>
        /// Queries the table with the filter and returns the required values
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="rowFilter">RowFilter</param>
        /// <param name="nameField">The name field.</param>
        /// <param name="value">Value to look for.</param>
        /// <returns>List of DataRowView</returns>
        private List<DataRowView> GetRowsFromFilter(DataTable dt, string rowFilter, string nameField, string value)
        {
            List<DataRowView> dataRowList = new List<DataRowView>();
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                // Collects every row whose field equals value exactly. Any exception returns null
                // instead of a partial list.
                foreach (DataRowView drv in dt.DefaultView)
                {
                    if (!String.IsNullOrEmpty(nameField) && drv[nameField].ToString() == value)
                        dataRowList.Add(drv);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return dataRowList;
        }

        /// <summary>
        /// Queries the table with the filter and returns the required values
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="rowFilter">RowFilter</param>
        /// <param name="nameField">The name field.</param>
        /// <param name="values">Values to look for.</param>
        /// <returns>List of DataRowView</returns>
        private List<DataRowView> GetRowsFromFilter(DataTable dt, string rowFilter, string nameField, HashSet<string> values)
        {
            List<DataRowView> dataRowList = new List<DataRowView>();
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                // Same as the single-value overload, but a row is kept when its field is any
                // member of the set.
                foreach (DataRowView drv in dt.DefaultView)
                {
                    if (!String.IsNullOrEmpty(nameField) && values.Contains(drv[nameField].ToString()))
                        dataRowList.Add(drv);
                }
            }
            catch (Exception)
            {
                // Null signals a failed filter or read, as distinct from an empty list, which
                // means nothing matched.
                return null;
            }
            return dataRowList;
        }

        /// <summary>
        /// Queries the table with the filter and returns the required rows
        /// </summary>
        /// <param name="dt">DataTable</param>
        /// <param name="rowFilter">RowFilter</param>
        /// <param name="nameField">The name field.</param>
        /// <param name="value">The value to look for.</param>
        /// <returns>List of DataRowView</returns>
        private static List<DataRowView> GetRowsFromFilter_LikeEnd(DataTable dt, string rowFilter, string nameField, string value)
        {
            var dataRowList = new List<DataRowView>();
            dt.DefaultView.RowFilter = rowFilter;
            try
            {
                // The LIKE '*…' filter is re-checked with EndsWith, so only rows whose field
                // really ends with value are kept.
                foreach (DataRowView drv in dt.DefaultView)
                {
                    if (!String.IsNullOrEmpty(nameField) && drv[nameField].ToString().EndsWith(value))
                        dataRowList.Add(drv);
                }
            }
            catch (Exception)
            {
                return null;
            }
            return dataRowList;
        }

        /// <summary>
        /// Gets the href.
        /// </summary>
        /// <param name="href">HTTP Href/Local Path</param>
        /// <returns>Beautified XSD Path</returns>
        private string GetHref(string href)
        {
            var s = href.Split('#');
            // Only forward slashes are treated as separators, so a backslash path keeps its
            // directories.
            if (s[0].Contains('/'))
            {
                var parts = s[0].Split('/');
                s[0] = parts[parts.Length - 1];
            }
            return s[0] + "#" + s[1];
        }

        /// <summary>
        /// Serialize Search Tree object
        /// </summary>
        /// <param name="obj">Model object to be serialized.</param>
        public void SerializeSearchTree(object obj)
        {
            // The key is the root schema's resolved path with "SearchTree" appended, so
            // LoadEntireTaxonomy must run first.
            _mSrDr.Serialize(_mMainXsd.ActualSchemaPath + "SearchTree", obj, PartPathTaxonomies);
        }

        /// <summary>
        /// Deserialize Search Tree object
        /// </summary>
        /// <param name="filename">File path to deserialize</param>
        /// <returns></returns>
        public object DeserializeSearchTree(string filename)
        {
            // filename must be the same resolved schema path used when saving, since the suffix is
            // appended here in the same way.
            return _mSrDr.Deserialize(filename + "SearchTree", PartPathTaxonomies);
        }
    }
}
