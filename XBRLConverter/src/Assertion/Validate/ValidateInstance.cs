namespace XBRLConverter.Assertion.Validate
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;
    using System.Xml;
	using System.Xml.Linq;
	using System.Xml.Schema;
    using System.IO;
    using log4net;

    using XBRLConverter.Assertion.Instance;
    using XBRLConverter.Assertion.Taxonomy;
    using XBRLConverter.Assertion.Linkbase;
    using XBRLConverter.Assertion.Utilities;



    /// <summary>
    /// Given an Instance document (XML document), this class will validate the structure of 
    /// the document. The document must follow all the items of the XBRL Specification. 
    /// All the items are manually validated; not checked by the XML Schema Definition (XSD).
    /// </summary>
	public class ValidateInstance
	{
        public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private InstanceDocument xbrlInstance;
        private DTS Dts
        {
            get { return DTS.Instance; }
        }
        public IAddressChanger AddressChanger { get; set; }
        
        /// <summary>
        /// Constructor for the ValidateInstance Class. The XBRL Instance document is passed as the 
        /// first parameter.
        /// </summary>
        /// <param name="instance">Instance document to be validated</param>
        /// <param name="addressChanger">Mapping method for input files </param>
		public ValidateInstance(InstanceDocument instance, IAddressChanger addressChanger)
		{
            log.Info("Валидация по схеме");
            xbrlInstance = instance;
            AddressChanger = addressChanger;
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating instance..."));

            // The order matters. Context and unit references are resolved onto the facts here, and
            // later checks such as period type, nil items and essence-alias comparisons read
            // ContextRef and UnitRef.
            ValidateXbrlInstance();
            ValidateContextRefs();
            ValidateUnitRefs();
            ValidatePeriodTypeInConcept();
            ValidateItems();
            ValidateFootnoteArcs();
            ValidateFootnoteLocations();
            ValidateFootnoteResources();
            ValidateRoleRefAndArcRoleRef();
            
            // The empty message clears the status text raised at the start.
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs(""));
		}

        /// <summary>
        /// Run validation of the Instance document. Also, run validation for each schema 
        /// (linked from instance document) using the XML Schema Definition (XSD). This function uses the
        /// method "Validate" of XmlDocument (System.Xml package)
        /// </summary>
        private void ValidateXbrlInstance()
        {
            ValidationEventHandler eventHandler = new ValidationEventHandler(ValidationHandler);

            try
            {
                XmlSchemaSet xmlSchemaInstance = new XmlSchemaSet();

                foreach (TaxonomySchema taxonomySchema in Dts.TaxonomySchemas)
                {
                    try
                    {
                        // Matching schemas are taken out of the taxonomy's own set before it is
                        // merged, so a schema already in the combined set is not added a second
                        // time.
                        VerifySchemasDuplicates(xmlSchemaInstance, taxonomySchema.XmlSchemaSet);
                        xmlSchemaInstance.Add(taxonomySchema.XmlSchemaSet);
                    }
                    catch (Exception e)
                    {
                        log.Error("ValidateXbrlInstance: " + e.Message);
                    }
                }
                
                // A second pass keeps only the first schema for each target namespace, even when
                // the source locations differ. Validation then sees a single definition per
                // namespace.
                RemoveSchemaDuplicate(xmlSchemaInstance);
	            
                log.Debug("Parsing instance: \"" + xbrlInstance.FileName + "\"");
	            
                // The third argument asks for schema info to be added to the nodes. Every schema
                // error goes to ValidationHandler instead of being thrown, so one bad element does
                // not stop the rest of the document from being checked.
                xbrlInstance.ThisXDocument.Validate(xmlSchemaInstance, eventHandler, true);
            }
            catch (XmlSchemaValidationException e)
            {
                xbrlInstance.ValidatedInstance = false;
                log.Error("Validation error on instance", e);
            }
            log.Error("RemoveSchemaDuplicate");
        }

        /// <summary>
        /// Handler for ValidateXbrlInstance
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValidationHandler(object sender, ValidationEventArgs e)
        {
            // The sender is the XObject at fault. Its line info gives the position in the source
            // document.
            IXmlLineInfo info = sender as XObject;
            log.Error("Validation error on instance, line " + info.LineNumber + ", position " + info.LinePosition + "." + e.Message);
            xbrlInstance.ValidatedInstance = false;
        }

        /// <summary>
        /// Removes the duplicates schemas before raising a Validation exception.
        /// The method removes from the instance schemaset any schema that duplicates the same target namespace
        /// and root schema url - as schemas from the dts schemaset
        //NOTE: Only targetnamespace and rootdoc url of duplicate schema are compared, since they can be safely assumed not to have been modified
        //since they were first added. Comparing absolute numbers of elements and take attributes seems redundant and more likely to express false positives.
        /// </summary>
        /// <param name="xmlSchemaSetDTS">Schemaset instance schemas are to be compared to - the dts schemaset </param>
        /// <param name="xmlSchemaSet">Schemaset to be tested for duplicates and duplicates removed </param>
        private void VerifySchemasDuplicates(XmlSchemaSet xmlSchemaSetDTS, XmlSchemaSet xmlSchemaSet)
        {
            // Both lists are copied before the loops, so removing from xmlSchemaSet inside the
            // loops does not disturb the iteration.
            ArrayList dtsSchemaArrayList = new ArrayList(xmlSchemaSetDTS.Schemas());

            ArrayList xmlSchemaArrayList = new ArrayList(xmlSchemaSet.Schemas());

            for (int i = 0; i < dtsSchemaArrayList.Count;i++ )
            {
                for (int j = 0; j < xmlSchemaArrayList.Count; j++)
                {   
                    if (((XmlSchema)dtsSchemaArrayList[i]).TargetNamespace == ((XmlSchema)xmlSchemaArrayList[j]).TargetNamespace
                        && AddressChanger.ChangeHttpAddressToLocal(((XmlSchema)dtsSchemaArrayList[i]).SourceUri).Replace("file:///", "").Replace("/", @"\") == AddressChanger.ChangeHttpAddressToLocal(((XmlSchema)xmlSchemaArrayList[j]).SourceUri).Replace("file:///", "").Replace("/", @"\"))
                    {
                        xmlSchemaSet.Remove(((XmlSchema)xmlSchemaArrayList[j]));
                    }
                }
            }
        }

        /// <summary>
        /// Removes duplicates from xmlSchemaSet (if there are any), as described in VerifyShcemaDuplicates
        /// </summary>
        /// <param name="xmlSchemaSet">Schemaset to be tested for duplicates and duplicates removed </param>
        private static void RemoveSchemaDuplicate(XmlSchemaSet xmlSchemaSet)
        {
            ArrayList xmlSchemaArrayList = new ArrayList(xmlSchemaSet.Schemas());

            for (int i = 0; i < xmlSchemaArrayList.Count; i++)
            {
                // j starts at i + 1, so the earlier schema is always the one kept. For example,
                // with namespaces [A, B, A'] where A' shares A's namespace, A' is removed.
                for (int j = i+1; j < xmlSchemaArrayList.Count; j++)
                {
                    if (((XmlSchema)xmlSchemaArrayList[i]).TargetNamespace == ((XmlSchema)xmlSchemaArrayList[j]).TargetNamespace)
                    {
                        xmlSchemaSet.Remove(((XmlSchema)xmlSchemaArrayList[j]));
                    }
                }
            }
        }

        /// <summary>
        /// Validate the all contextRef values for all items in the Instance documents.
        /// </summary>
        private void ValidateContextRefs()
        {
            ValidateContextRefs(xbrlInstance.Facts);
        }

        /// <summary>
        /// Validate the all contextRef values for all items in the list of facts passed as a parameter.
        /// </summary>
        /// <param name="factList">list of facts to be validated </param>
        private void ValidateContextRefs(List<Fact> factList)
        {
            // Tuples carry no context of their own, so the method recurses into their children
            // until it reaches items.
            foreach (Fact fact in factList)
            {
                if (fact is FactItem)
                {
                    ValidateContextRef(fact as FactItem);
                }
                else if (fact is FactTuple)
                {
                    FactTuple factTuple = fact as FactTuple;
                    ValidateContextRefs(factTuple.Facts);
                }
            }
        }

        /// <summary>
        /// Validate the contextRef attribute for a particular item
        /// </summary>
        /// <param name="itemToValidate">fact item to validate</param>
        private void ValidateContextRef(FactItem itemToValidate)
        {
            string contextRefName = itemToValidate.ContextRefName;
            // An empty contextRef is skipped here and is left for schema validation to report. The
            // item's ContextRef stays unset.
            if (contextRefName.Length == 0)
            {
                return;
            }
            
            Context context = xbrlInstance.GetContext(contextRefName);
            // The result is stored even when it is null. Checks that run later test ContextRef for
            // null and skip items whose context was never found.
            itemToValidate.ContextRef = context;

            if(context == null)
            {
                string format = AssemblyResources.GetName("CannotFindContextForContextRef");
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendFormat(format, contextRefName);
                log.Error("Validation error on instance:" + errorMessage.ToString());
                xbrlInstance.ValidatedInstance = false;
            }
        }

        /// <summary>
        /// Validate all the unitRef values for all facts in xbrl instance.
        /// </summary>
        private void ValidateUnitRefs()
        {
            foreach (Fact fact in xbrlInstance.Facts)
            {
                if (fact is FactItem)
                {
                    ValidateUnitRef(fact as FactItem);
                    ValidateTypeUnitsRestrictions(fact as FactItem);
                }

                if (fact is FactTuple)
                {
                    ValidateUnitRefsInTuple(fact);
                }
            }
        }

        /// <summary>
        /// Validates all the unit references within a particular tuple. This function 
        /// checks the entire tuple (recursively) to validate all unitRefs within the tuple.
        /// </summary>
        /// <param name="tuple">tuple containing facts to validates </param>
        private void ValidateUnitRefsInTuple(Fact tuple)
        {
            List<Fact> tupleFactList = ((Fact)tuple as FactTuple).Facts;
            foreach (Fact fact in tupleFactList)
            {
                if (fact is FactItem)
                {
                    ValidateUnitRef(fact as FactItem);
                    ValidateTypeUnitsRestrictions(fact as FactItem);
                }
                else if (fact is FactTuple)
                {
                    ValidateUnitRefsInTuple(fact);
                }
            }
        }


        /// <summary>
        /// Validates a particular unitRef value inside the Instance XML document.
        /// </summary>
        /// <param name="itemToValidate">fact item to validate </param>
        private void ValidateUnitRef(FactItem itemToValidate)
        {
            string unitRef = itemToValidate.UnitRefName;

            // An item with no unitRef is accepted only when it is non-numeric or has no concept or
            // type. A numeric item without a unitRef falls through to the search below with an
            // empty id and is reported as having no unit.
            if (unitRef.Length == 0)
            {
                if(itemToValidate.Concept == null)
                {
                    return;
                }

                if(itemToValidate.Type == null)
                {
                    return;
                }

                if (!Normalization.IsNumeric(itemToValidate.Type))
                {
                    return;
                }
            }

            bool foundMatchingUnit = false;
            Unit matchingUnit = null;
            // The loop does not stop at the first match, so if two units share an id, the last one
            // is the one bound to the item.
            foreach (Unit unitInInstance in xbrlInstance.Units)
            {
                if (unitInInstance.Id == unitRef)
                {
                    foundMatchingUnit = true;
                    matchingUnit = unitInInstance;
                    itemToValidate.UnitRef = matchingUnit;
                }
            }

            if (!foundMatchingUnit)
            {
                string format = AssemblyResources.GetName("CannotFindUnitForUnitRef");
                StringBuilder errorMessage = new StringBuilder();
                errorMessage.AppendFormat(format, unitRef);
                log.Error("Validation error on instance:" + errorMessage.ToString());
                xbrlInstance.ValidatedInstance = false;
            }
        }

        /// <summary>
        /// Validates particular unit type restrictions inside the Instance XML document
        /// </summary>
        /// <param name="itemToValidate">fact item to validate </param>
        private void ValidateTypeUnitsRestrictions(FactItem itemToValidate)
        {
            string unitRef = itemToValidate.UnitRefName;

            // The unit is looked up by id again instead of using the UnitRef resolved earlier, so
            // this check does not depend on ValidateUnitRef having found the unit.
            foreach (Unit unitInInstance in xbrlInstance.Units)
            {
                if (unitInInstance.Id == unitRef)
                {
                    foreach (XName unitMeasure in unitInInstance.Measures)
                    {
                        // Share-type items must use measures in the XBRL instance namespace. Each
                        // measure of the unit is checked, so a unit with two bad measures logs two
                        // errors.
                        if (itemToValidate.IsShares() && !unitMeasure.NamespaceName.Equals("http://www.xbrl.org/2003/instance"))
                        {
                            log.Error("Validation error on instance:", new XbrlException("SharesItemType or derived from sharesItemType, the namespace MUST be http://www.xbrl.org/2003/instance."));
                            xbrlInstance.ValidatedInstance = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check to make sure that the period type specified for a particular item is valid.
        /// It makes sure that the item is not defined as instant, but used with a contextRef
        /// that specifies a non-instant period.
        /// </summary>
        private void ValidatePeriodTypeInConcept()
        {
            foreach (Fact fact in xbrlInstance.Facts)
            {
                if (fact is FactItem)
                {
                    FactItem factItem = fact as FactItem;

                    // This assumes every item has a concept. An item without one would fail here
                    // rather than being skipped.
                    Concept.EnumPeriodType pt = factItem.Concept.PeriodType;

                    switch (pt)
                    {
                        case Concept.EnumPeriodType.Instant:
                            // A fact whose context could not be resolved is skipped here, because
                            // the missing context has already been reported.
                            if (factItem.ContextRef != null && !factItem.ContextRef.IsInstantPeriod)
                            {
                                StringBuilder errorMessageInsId = new StringBuilder();
                                string formatInstantId = AssemblyResources.GetName("ElementSchemaDefinesInstantButUsedWithNonInstantContext");
                                errorMessageInsId.AppendFormat(formatInstantId, factItem.Concept.Schema.PathFile, factItem.Name, factItem.ContextRef.Id);
                                log.Error("Validation error on instance:" + errorMessageInsId.ToString());
                                xbrlInstance.ValidatedInstance = false;
                            }
                            break;
                        case Concept.EnumPeriodType.Duration:
                            if (factItem.ContextRef != null && !factItem.ContextRef.IsDurationPeriod)
                            {
                                StringBuilder errorMessageDurId = new StringBuilder();
                                string formatDurationId = AssemblyResources.GetName("ElementSchemaDefinesDurationButUsedWithNonDurationContext");
                                errorMessageDurId.AppendFormat(formatDurationId, factItem.Concept.Schema.PathFile, factItem.Name, factItem.ContextRef.Id);
                                log.Error("Validation error on instance:" + errorMessageDurId.ToString());
                                xbrlInstance.ValidatedInstance = false;
                            }
                            break;
                        default: break;
                    }
                }
            }
        }

        /// <summary>
        /// Validate each item separately for any items that have invalid nil or timestamp values.
        /// </summary>
        private void ValidateItems()
        {
            foreach (Fact fact in xbrlInstance.Facts)
            {
                if (fact is FactItem)
                {
                    FactItem factItem;
                    if ((factItem = fact as FactItem) != null)
                    {
                        factItem.Validate();
                        ValidateNilItem(factItem);
                    }
                }
                else
                {
                    FactTuple factTuple;
                    if ((factTuple = fact as FactTuple) != null)
                    {
                        factTuple.Validate();
                    }
                }
            }

            ValidateFactsReferencedInDefinitionArcRoles();
        }


        private void ValidateFactsReferencedInDefinitionArcRoles()
        {
            foreach (LinkbaseDocument linkbaseDocument in Dts.LinkbaseDocuments)
            {
                // Only linkbases referenced with the definition linkbase role are scanned, since
                // those hold the essence-alias and requires-element arcs.
                if (linkbaseDocument.RoleLinkbaseRef.Equals("http://www.xbrl.org/2003/role/definitionLinkbaseRef"))
                {
                    ValidateFactsReferencedInDefinitionArcRoles(linkbaseDocument);
                }
            }
        }

        private void ValidateFactsReferencedInDefinitionArcRoles(LinkbaseDocument currentLinkbaseDocument)
        {
            foreach (ExtendedLink extendedLink in currentLinkbaseDocument.ExtendedLinks)
            {
                ValidateFactsReferencedInDefinitionArcRoles(extendedLink);
            }
        }

        private void ValidateFactsReferencedInDefinitionArcRoles(ExtendedLink currentDefinitionLink)
        {
            foreach (Arc definitionArc in currentDefinitionLink.Arcs)
            {

                switch (definitionArc.RoleType)
                {
                    case ArcRole.arcRoleEssenceAlias:
                        ValidateEssenceAliasedFacts(definitionArc);
                        break;
                    case ArcRole.arcRoleRequiresElement:
                        ValidateRequiresElementFacts(definitionArc);
                        break;
                }
            }
        }

        private void ValidateRequiresElementFacts(Arc requiresElementDefinitionArc)
        {
            Locator fromLocator = requiresElementDefinitionArc.FromLocator;
            Locator toLocator = requiresElementDefinitionArc.ToLocator;

            // Occurrences are counted by name only among top-level facts, not inside tuples. If
            // the "from" concept appears 3 times and the "to" concept twice, this reports an
            // error. Equal counts pass.
            Concept fromConcept = Dts.GetConceptByID(fromLocator.HrefResourceId);
            Concept toConcept = Dts.GetConceptByID(toLocator.HrefResourceId);
            int fromConceptOccurances = CountFactInstances(fromConcept != null ? fromConcept.Name : fromLocator.HrefResourceId);
            int toConceptOccurances = CountFactInstances(toConcept != null ? toConcept.Name : toLocator.HrefResourceId);

            if (fromConceptOccurances > toConceptOccurances)
            {
                StringBuilder errorMessage = new StringBuilder();
                string format = AssemblyResources.GetName("NotEnoughToFactsInRequiresElementRelationship");
                errorMessage.AppendFormat(format, fromLocator.HrefResourceId, toLocator.HrefResourceId);
                log.Error("Validation error on instance:" + errorMessage.ToString());
                xbrlInstance.ValidatedInstance = false;
            }
        }

        private int CountFactInstances(string factName)
        {
            int instanceCount = 0;
            foreach (Fact fact in xbrlInstance.Facts)
            {
                if (fact.Name.Equals(factName))
                {
                    instanceCount++;
                }
            }
            return instanceCount;
        }


        /// <summary>
        /// Verifies that all items marked with nil="true" follow the XBRL Specification points.
        /// Points such as: the precision, decimals attributes must not be present, etc.
        /// </summary>
        /// <param name="itemToValidate">fact item to validate </param>
        private void ValidateNilItem(FactItem itemToValidate)
        {
            if(!Normalization.IsNumeric(itemToValidate.Type))
            {
                return;
            }

            // A numeric item with a unit but no nil, precision or decimals attribute is reported.
            // Items that are non-numeric return early above.
            if (itemToValidate.UnitRef != null && !itemToValidate.IsNilSpecified && !itemToValidate.IsPrecisionSpecified && !itemToValidate.IsDecimalsSpecified)
            {
                log.Error("Validation error on item: " + itemToValidate.Name, 
                    new XbrlException("nil items have no decimals or precision, with unitref, but the type specifies fixed values for decimals and precision."));
                xbrlInstance.ValidatedInstance = false;
            }
        }


        /// <summary>
        /// Make sure the footnoteArcs are valid and match the specification. 
        /// This method looks at each footnoteLink and all the footnoteLink locations and
        /// resources.
        /// </summary>
        private void ValidateFootnoteArcs()
        {
            foreach (ExtendedLink footnoteLink in xbrlInstance.FootnoteLinks)
            {
                foreach (Arc footnoteArc in footnoteLink.Arcs)
                {
                    ValidateFootnoteArc(footnoteLink, footnoteArc);
                }
            }
        }


        /// <summary>
        /// Verify and validate a particular footnote arc. This method looks into the "to" and "from"
        /// attributes for a particular arc and makes sure that the "to" and "from" references point
        /// to existing footnotes and facts (locators).
        /// </summary>
        /// <param name="currentFootnoteLink">extended link containing arc</param>
        /// <param name="currentArc">arc to validate</param>
        private void ValidateFootnoteArc(ExtendedLink currentFootnoteLink, Arc currentArc)
        {
            //First validate the "from" side of this arc, this can be a reference to a footnote (resource) 
            //or a reference to a fact (locator)
            if (currentArc.RoleType == ArcRole.arcRoleFactFootnote)
            {
                //This arc should point to a fact
                Locator fromLocator = null;
                {

                    // The arc's "from" label is looked up among locators first, then among
                    // footnote resources. A label that belongs to a resource is reported instead
                    // of being treated as a fact.
                    ExtendedLinkElement extElement = GetExtendedLinkElement(currentFootnoteLink, currentArc.FromId);

                    if (extElement != null && extElement.IsResource())
                    {
                        log.Error("Validation error on instance", 
                            new XbrlException("The element \"from\" can not be a resource"));
                        xbrlInstance.ValidatedInstance = false;
                    }
                    else if (extElement != null)
                    {
                        fromLocator = ((Locator)extElement);
                    }

                }

                ExtendedLinkElement toResource;
                if (fromLocator == null)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    string fromLocatorFormat = AssemblyResources.GetName("CannotFindFootnoteLocator");
                    errorMessage.AppendFormat(fromLocatorFormat, currentArc.Title, currentArc.FromId);
                    log.Error("Validation error on instance:" + errorMessage.ToString());
                    xbrlInstance.ValidatedInstance = false;
                }
                else
                {
                    //1. This is not really an error, since the href can point to an external document, but
                    //   there is no case where an arcrole="footnote" arc should point to an external fact
                    if (fromLocator.HrefDocumentUri.Length > 0 && !UrlReferencesFragmentDocument(fromLocator.HrefDocumentUri))
                    {
                        StringBuilder errorMessage = new StringBuilder();
                        string format = AssemblyResources.GetName("FootnoteReferencesFactInExternalDoc");
                        errorMessage.AppendFormat(format, fromLocator.HrefResourceId, fromLocator.HrefDocumentUri);
                        log.Error("Validation error on instance:" + errorMessage.ToString());
                        xbrlInstance.ValidatedInstance = false;
                    }

                    //2. The from also has to point to a fact
                    if (GetFact(fromLocator.HrefResourceId) == null)
                    {
                        StringBuilder errorMessage = new StringBuilder();
                        string format = AssemblyResources.GetName("CannotFindFactForFootnoteArc");
                        errorMessage.AppendFormat(format, currentArc.Title, fromLocator.Href);
                        log.Error("Validation error on instance:" + errorMessage.ToString());
                        xbrlInstance.ValidatedInstance = false;
                    }

                }
                ExtendedLinkElement extLinkElement = GetExtendedLinkElement(currentFootnoteLink, currentArc.ToId);

                // The "to" side must be a footnote resource. A locator found under that label is
                // reported, and it still counts as present for the null check below.
                if (extLinkElement != null && extLinkElement.IsLocator())
                {
                    log.Error("Validation error on instance", 
                        new XbrlException("The element \"to\" can not be a locator"));
                    xbrlInstance.ValidatedInstance = false;
                }

                toResource = extLinkElement;

                if (toResource == null)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    string fromResourceFormat = AssemblyResources.GetName("CannotFindFootnoteForFootnoteArc");
                    errorMessage.AppendFormat(fromResourceFormat, currentArc.Title, currentArc.ToId);
                    log.Error("Validation error on instance:" + errorMessage.ToString());
                    xbrlInstance.ValidatedInstance = false;
                }
            }
            else
            {
                // For arcs of other roles, only the existence of both labels in this link is
                // checked, not their kind.
                if (GetExtendedLinkElement(currentFootnoteLink, currentArc.FromId) == null)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    string fromResourceFormat = AssemblyResources.GetName("CannotFindFootnoteForFootnoteArc");
                    errorMessage.AppendFormat(fromResourceFormat, currentArc.Title, currentArc.ToId);
                    log.Error("Validation error on instance:" + errorMessage.ToString());
                    xbrlInstance.ValidatedInstance = false;
                }

                if (GetExtendedLinkElement(currentFootnoteLink, currentArc.ToId) == null)
                {
                    StringBuilder errorMessage = new StringBuilder();
                    string toResourceFormat = AssemblyResources.GetName("CannotFindFootnoteForFootnoteArc");
                    errorMessage.AppendFormat(toResourceFormat, currentArc.Title, currentArc.ToId);
                    log.Error("Validation error on instance:" + errorMessage.ToString());
                    xbrlInstance.ValidatedInstance = false;
                }


            }
        }

        /// <summary>
        /// Retrieves an extended link element (either a footnote or a locator) based on its label
        /// </summary>
        /// <param name="extendedLink">extended link containing element to search for</param>
        /// <param name="label">label of element to search for </param>
        /// <returns></returns>
        private ExtendedLinkElement GetExtendedLinkElement(ExtendedLink extendedLink, string label)
        {
            // Locators are searched before resources, so if a label is shared, the locator is
            // returned.
            foreach (Locator locator in extendedLink.Locators)
            {
                if (locator.Label.Equals(label))
                {
                    return locator;
                }
            }

            // This loop casts every resource to Footnote, so it expects footnote links to hold
            // only footnotes.
            foreach (Footnote footnote in extendedLink.Resources)
            {
                if (footnote.Label.Equals(label))
                {
                    return footnote;
                }
            }

            return null;
        }

        /// <summary>
        /// Verify whether a given URL references a document fragment
        /// </summary>
        /// <param name="hrefUri">string containing URI </param>
        /// <returns>true if URI is valid, false otherwise </returns>
        private bool UrlReferencesFragmentDocument(string hrefUri)
        {
            if (hrefUri.Length == 0)
            {
                return false;
            }

            // The folders are compared, and then the file names. A bare file name is first placed
            // under the instance's folder, so "a.xml" and the instance at "C:\x\inst.xml" both
            // give "C:\x\".
            string thisFileName = GetPath(xbrlInstance.PathFile);
            string uriSpecifiedInHref;
            if(hrefUri.IndexOf(Path.DirectorySeparatorChar) == -1)
            {
                uriSpecifiedInHref = xbrlInstance.Path + Path.DirectorySeparatorChar + hrefUri;
            }
            else
            {
                uriSpecifiedInHref = hrefUri;
            }
            string fileNameInHref = GetPath(uriSpecifiedInHref);

            if (thisFileName.Equals(fileNameInHref) && xbrlInstance.PathFile.Substring(thisFileName.Length).Equals(uriSpecifiedInHref.Substring(fileNameInHref.Length)))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validate footnote locations defined inside the particular footnote arcs
        /// </summary>
        private void ValidateFootnoteLocations()
        {
            foreach (ExtendedLink footnoteLink in xbrlInstance.FootnoteLinks)
            {
                foreach (Locator footnoteLocation in footnoteLink.Locators)
                {
                    ValidateFootnoteLocation(footnoteLocation.Href);
                }
            }
        }

        /// <summary>
        /// Validates a particular footnote location, such as confirming that valid facts are used,
        /// and that the location points to the correct URL.
        /// </summary>
        /// <param name="footnoteLocationReference">string containing footnote location reference </param>
        private void ValidateFootnoteLocation(string footnoteLocationReference)
        {
            HyperlinkReference hyperlink = new HyperlinkReference(footnoteLocationReference, AddressChanger);

            // The URL part of the href, after mapping through the address changer, must equal the
            // instance's file name. An href with no URL part points into this document and passes.
            if (hyperlink.UrlSpecified && hyperlink.Url != xbrlInstance.FileName)
            {
                StringBuilder errorMessage = new StringBuilder();
                string format = AssemblyResources.GetName("FootnoteReferencesFactInExternalDoc");
                errorMessage.AppendFormat(format, hyperlink.ElementId, hyperlink.Url);
                log.Error("Validation error on instance:" + errorMessage.ToString());
	            xbrlInstance.ValidatedInstance = false;
            }

            if (GetFact(hyperlink.ElementId) == null)
            {
                StringBuilder errorMessage = new StringBuilder();
                string format = AssemblyResources.GetName("NoFactForFootnoteReference");
                errorMessage.AppendFormat(format, footnoteLocationReference);
                log.Error("Validation error on instance:" + errorMessage.ToString());
                xbrlInstance.ValidatedInstance = false;
            }
        }


        /// <summary>
        /// Validates all footnote resources (xml:lang attributes)
        /// </summary>
        private void ValidateFootnoteResources()
        {
            foreach (ExtendedLink footnoteLink in xbrlInstance.FootnoteLinks)
            {
                foreach (Resource footnoteResource in footnoteLink.Resources)
                {
                    // Each footnote resource must carry xml:lang. A missing value is reported once
                    // per resource.
                    if (footnoteResource.Lang == null)
                    {
                        StringBuilder errorMessage = new StringBuilder();
                        string format = AssemblyResources.GetName("NoLangForFootnote");
                        errorMessage.AppendFormat(format, footnoteResource.Label);                                                
                        log.Error("Validation error on footnote", 
                            new XbrlException(errorMessage.ToString()));
                        xbrlInstance.ValidatedInstance = false;
                    }
                }
            }
        }


        public Fact GetFact(string factId)
        {
            foreach (Fact fact in xbrlInstance.Facts)
            {
                if (fact.Id == factId)
                {
                    return fact;
                }
            }

            return null;
        }

        /// <summary>
        /// Retrieves the path from a string containing a folder and a filename
        /// </summary>
        /// <param name="uriBase">string containing path and filename </param>
        /// <returns>string containing path (folder only) </returns>
        private string GetPath(string uriBase)
        {
            // Forward slashes are tried before backslashes. With no separator at all,
            // lastBackSlash stays -1 and the result is an empty string.
            int lastBackSlash = uriBase.LastIndexOf('/');
            if (lastBackSlash == -1)
            {

                lastBackSlash = uriBase.LastIndexOf('\\');
                if (lastBackSlash != -1)
                {
                    uriBase.Substring(0, lastBackSlash + 1);
                }
            }

            return uriBase.Substring(0, lastBackSlash + 1);
        }

        private void ValidateEssenceAliasedFacts(Arc essenceAliasDefinitionArc)
        {
            ValidateEssenceAliasedFacts(essenceAliasDefinitionArc, xbrlInstance.Facts);
        }

        private void ValidateEssenceAliasedFacts(Arc essenceAliasDefinitionArc, List<Fact> FactList)
        {
            // Without a "from" concept nothing can be matched, so this throws instead of logging.
            Concept fromConcept = Dts.GetConceptByID(essenceAliasDefinitionArc.FromLocator.HrefResourceId);
            if (fromConcept == null)
            {
                throw new NullReferenceException("fromConcept is NULL in ValidateEssenceAliasedFacts()");
            }
            Concept toConcept = Dts.GetConceptByID(essenceAliasDefinitionArc.ToLocator.HrefResourceId);
            for (int i = 0; i < FactList.Count; i++)
            {
                if (FactList[i] is FactItem)
                {
                    FactItem factItem = FactList[i] as FactItem;

                    // Facts are matched by name against the "from" concept. Candidate aliases are
                    // searched only in the same list, meaning the same tuple level.
                    if (FactList[i].Name.Equals(fromConcept.Name))
                    {
                        ValidateEssenceAliasedFacts(factItem, FactList, toConcept.Name);
                    }
                }
                else if (FactList[i] is FactTuple)
                {
                    FactTuple factTuple = FactList[i] as FactTuple;
                    // The recursion passes the arc, not the item, so nested tuples are searched
                    // for essence facts at every depth.
                    ValidateEssenceAliasedFacts(essenceAliasDefinitionArc, factTuple.Facts);
                }
            }
        }

        private void ValidateEssenceAliasedFacts(FactItem EssenceItem, List<Fact> factList, string aliasItemName)
        {
            foreach (Fact fact in factList)
            {
                FactItem aliasItem;
                if ((aliasItem = fact as FactItem) != null && fact.Name.Equals(aliasItemName))
                {
                    
                        ValidateEssenceAliasedFacts(EssenceItem, aliasItem);
                    
                }
             }
         }


        private void ValidateEssenceAliasedFacts(FactItem essenceItem, FactItem aliasItem)
        {
            // When the contexts differ, no further checks are made. An error is raised only if
            // both contexts resolved and the two concepts disagree on period type or balance.
            if (!essenceItem.ContextEquals(aliasItem))
            {
                if (essenceItem.ContextRef != null && aliasItem.ContextRef != null)
                {
                    if (!essenceItem.Concept.PeriodTypeString.Equals(aliasItem.Concept.PeriodTypeString) ||
                        !essenceItem.Concept.BalanceString.Equals(aliasItem.Concept.BalanceString))
                    {
                        StringBuilder errorMessage = new StringBuilder();
                        string format = AssemblyResources.GetName("EssenceAliasFactsNotContextEquals");
                        errorMessage.AppendFormat(format, essenceItem.Name, aliasItem.Name, essenceItem.Id, aliasItem.Id);
                        log.Error("Validation error on instance:" + errorMessage.ToString());
                        xbrlInstance.ValidatedInstance = false;
                    }
                }
                return;
            }

            if (!essenceItem.ParentEquals(aliasItem))
            {
                StringBuilder errorMessage = new StringBuilder();
                string format = AssemblyResources.GetName("EssenceAliasFactsNotParentEquals");
                errorMessage.AppendFormat(format, essenceItem.Name, aliasItem.Name, essenceItem.Id, aliasItem.Id);
                log.Error("Validation error on instance:" + errorMessage.ToString());
                xbrlInstance.ValidatedInstance = false;
            }

            if (!essenceItem.UnitEquals(aliasItem))
            {
                StringBuilder errorMessage = new StringBuilder();
                string format = AssemblyResources.GetName("EssenceAliasFactsNotUnitEquals");
                errorMessage.AppendFormat(format, essenceItem.Name, aliasItem.Name, essenceItem.Id, aliasItem.Id);
                log.Error("Validation error on instance:" + errorMessage.ToString());
                xbrlInstance.ValidatedInstance = false;
            }

            bool equalValues = true;
            // Only "stringItemType" is compared as text. Every other type is compared by rounded
            // value, so for example 1000.4 and 1000 are treated as equal if both round to 1000.
            if (essenceItem.Concept.TypeName.Name.Equals("stringItemType"))
            {
                equalValues = essenceItem.Value.Equals(aliasItem.Value);
            }
            else //All the other types are numeric, and must have the same rounded value - assuming the are not ranges here
            {
                if (essenceItem.RoundedValue != aliasItem.RoundedValue)
                {
                    equalValues = false;
                }
            }

            if (!equalValues) 
            {
                StringBuilder errorMessage = new StringBuilder();
                string format = AssemblyResources.GetName("EssenceAliasFactsHaveDifferentRoundedValues");
                errorMessage.AppendFormat(format, essenceItem.Name, aliasItem.Name, essenceItem.Id, essenceItem.RoundedValue, aliasItem.Id, aliasItem.RoundedValue);
                log.Error("Validation error on instance:" + errorMessage.ToString());
                xbrlInstance.ValidatedInstance = false;
            }
        }

        private void ValidateRoleRefAndArcRoleRef()
        {
            foreach (RoleRef roleRef in Dts.RoleRefs)
            {

                if (roleRef.ParentDocument is InstanceDocument)
                {
                    string roleUri = roleRef.roleUri;
                    foreach (RoleRef instanceRoleRef in Dts.RoleRefs)
                    {
                        // References are compared by identity, so a reference is never matched
                        // with itself. The inner loop stops at the first duplicate, so each
                        // duplicated URI is logged once for each reference that has it.
                        if (instanceRoleRef != roleRef && instanceRoleRef.ParentDocument == roleRef.ParentDocument)
                        {
                            if (instanceRoleRef.roleUri.Equals(roleUri))
                            {
                                log.Error("Validation error: Instance contains two role references to the same URI: " + roleUri);
                                xbrlInstance.ValidatedInstance = false;
                                break;
                            }
                        }
                    }
                }
            }

            foreach (ArcRoleRef arcroleRef in Dts.ArcRoleRefs)
            {
                if (arcroleRef.parentDocument is InstanceDocument)
                {
                    string arcroleUri = arcroleRef.arcroleURI;
                    foreach (ArcRoleRef instanceArcroleRef in Dts.ArcRoleRefs)
                    {
                        if (instanceArcroleRef != arcroleRef && instanceArcroleRef.parentDocument == arcroleRef.parentDocument)
                        {
                            if (instanceArcroleRef.arcroleURI.Equals(arcroleUri))
                            {
                                log.Error("Validation error: Instance contains two arcRole references to the same URI: " + arcroleUri);
                                xbrlInstance.ValidatedInstance = false;
                                // This returns after the first duplicate arcrole URI, so any later
                                // duplicates are not reported.
                                return;
                            }
                        }
                    }
                }
            }
        }
    }

    
}
