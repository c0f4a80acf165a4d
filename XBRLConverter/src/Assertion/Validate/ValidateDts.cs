/*
 * Checks a loaded XBRL taxonomy set (the DTS) against structural rules and records any failure by
 * setting dts.ValidatedSchema to false and logging an error. The constructor does all the work in
 * a fixed order: it gathers every taxonomy schema into one shared XmlSchemaSet, validates each
 * non-standard schema document against that set, and then checks concept declarations, duplicate
 * roleRef and arcroleRef entries in linkbases, and roleType and arcroleType declarations. No check
 * stops the run, so one pass reports every problem found. This class never sets ValidatedSchema
 * back to true, so its starting value is left to the DTS.
 */
namespace XBRLConverter.Assertion.Validate
{
    using log4net;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Xml;
    using System.Xml.Linq;
    using System.Xml.Schema;
    using XBRLConverter.Assertion.Linkbase;
    using XBRLConverter.Assertion.Taxonomy;
    using XBRLConverter.Assertion.Utilities;

    public class ValidateDts
    {
        /// <summary>
        /// Logger named after this class; every rule violation goes through log.Error.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// The DTS under check; it is both the source of schemas, linkbases and role types and the
        /// holder of the shared ValidatedSchema result flag.
        /// </summary>
        private DTS dts;

        /// <summary>
        /// Shared set that receives every taxonomy schema in ValidateSchemas; each schema document
        /// is later validated against this whole set, and RemoveSchemaDuplicate prunes it before
        /// each validation.
        /// </summary>
        private XmlSchemaSet xmlSchemaSet = new XmlSchemaSet();

        /// <summary>
        /// All validation runs here, so the object is usable only through its side effects on
        /// dtsXbrl. ValidateSchemas must run first because it fills xmlSchemaSet, which the schema
        /// document checks need.
        /// </summary>
        public ValidateDts(DTS dtsXbrl)
        {
            log.Info("Validating Schemas, count:" + dtsXbrl.TaxonomySchemas.Count);
            Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Validating Schemas, count:" + dtsXbrl.TaxonomySchemas.Count));
            this.dts = dtsXbrl;
            this.ValidateSchemas();
            this.ValidateConcepts();
            this.ValidateRoleRefAndArcRefInLinkbase();
            this.ValidateRoleTypeAndArcRoleType();
        }

        /// <summary>
        /// Two passes: the first loop adds every schema to the shared set, and only then does the
        /// second loop validate documents. If the loops were merged, early documents would be
        /// checked against a set still missing schemas added later.
        /// </summary>
        private void ValidateSchemas()
        {
            foreach (TaxonomySchema taxonomySchema in this.dts.TaxonomySchemas)
            {
                this.dts.VerifySchemasDuplicates(this.xmlSchemaSet, taxonomySchema.XmlSchemaSet);
                this.xmlSchemaSet.Add(taxonomySchema.XmlSchema);
            }

            // Schemas whose target namespace IsNamespaceDefault accepts (the XBRL, XLink and XML
            // Schema standard namespaces) are not validated here.
            foreach (TaxonomySchema taxonomySchema in this.dts.TaxonomySchemas)
            {
                if (!this.IsNamespaceDefault(taxonomySchema.TargetNamespace))
                {
                    this.Validate(taxonomySchema);
                }
            }
        }

        /// <summary>
        /// Scans only the direct children of the schema root and matches on local name alone, so a
        /// redefine in any namespace is reported. Reporting one does not stop the full instance
        /// validation that follows.
        /// </summary>
        private void Validate(TaxonomySchema currentSchema)
        {
            foreach (XElement childElement in currentSchema.ThisXDocument.Root.Elements())
            {
                if (childElement.Name.LocalName.Equals("redefine"))
                {
                    log.Error("Validation error on schema: Redefine element MUST NOT be used.");
                    this.dts.ValidatedSchema = false;
                }
            }

            this.ValidateSchemaInstance(currentSchema);
        }

        /// <summary>
        /// Errors reported during validation go to ValidationHandler; an exception thrown by
        /// Validate is caught, logged with the schema file name and also marks the DTS invalid, so
        /// one bad schema does not stop the others.
        /// </summary>
        private void ValidateSchemaInstance(TaxonomySchema currentSchema)
        {
            ValidationEventHandler validationHandler = new ValidationEventHandler(this.ValidationHandler);

            try
            {
                // Pruned again before each document, so the set holds at most one schema per
                // target namespace when Validate runs.
                ValidateDts.RemoveSchemaDuplicate(this.xmlSchemaSet);
                log.Debug("Parsing schema: " + currentSchema.FileName + " targetNamespace:" + currentSchema.TargetNamespace);
                Controller.Instance.RaiseModelChange(this, new ModelChangeEventArgs("Parsing schema: " + currentSchema.FileName + " targetNamespace:" + currentSchema.TargetNamespace));
                // The third argument asks Validate to add post-schema-validation info to the
                // document's nodes.
                currentSchema.ThisXDocument.Validate(this.xmlSchemaSet, validationHandler, true);                
            }
            catch (Exception ex)
            {
                log.Error("Validation error on schema: " + currentSchema.FileName + "." + ex.Message);
                this.dts.ValidatedSchema = false;
            }
        }

        /// <summary>
        /// Gets every validation event for the document being checked. The severity is not checked,
        /// so warnings mark the DTS invalid just as errors do.
        /// </summary>
        private void ValidationHandler(object sender, ValidationEventArgs e)
        {

            // XObject implements IXmlLineInfo, so the line and position come from the node that
            // raised the event.
            IXmlLineInfo lineInfo = sender as XObject;
            string sFileName = this.dts.GetFileName((sender as XObject).BaseUri);
            log.Error("Validation error on schema \"" + sFileName + "\", line " + lineInfo.LineNumber
                    + ", position " + lineInfo.LinePosition + ". " + e.Message);
            this.dts.ValidatedSchema = false;
        }

        /// <summary>
        /// Works on a snapshot of Schemas() so the set can be changed inside the loops. For each
        /// pair with the same target namespace, the later entry is removed. The earliest schema for
        /// each namespace is never at index j for an earlier index with the same namespace, so it
        /// is the one kept. Example: schemas [A:ns1, B:ns2, C:ns1] leave A and B.
        /// </summary>
        private static void RemoveSchemaDuplicate(XmlSchemaSet xmlSchemaSet)
        {
            ArrayList tempSchemaList = new ArrayList(xmlSchemaSet.Schemas());

            for (int i = 0; i < tempSchemaList.Count; i++)
            {
                for (int j = i + 1; j < tempSchemaList.Count; j++)
                {
                    if (((XmlSchema)tempSchemaList[i]).TargetNamespace == ((XmlSchema)tempSchemaList[j]).TargetNamespace)
                    {
                        xmlSchemaSet.Remove((XmlSchema)tempSchemaList[j]);
                    }
                }
            }
        }

        /// <summary>
        /// Runs the per-concept rules on the concepts of every taxonomy schema, one schema at a
        /// time.
        /// </summary>
        private void ValidateConcepts()
        {
            foreach (TaxonomySchema taxonomySchema in this.dts.TaxonomySchemas)
            {
                this.ValidateConcepts(taxonomySchema.Concepts);
            }
        }

        /// <summary>
        /// Runs the role checks in order: missing URIs first, then usedOn rules for roleType, then
        /// duplicate usedOn entries for arcroleType.
        /// </summary>
        private void ValidateRoleTypeAndArcRoleType()
        {
            this.ValidateRoleURIAnfArcRoleURI();
            this.ValidateUsedOnElementInRoleType();
            this.ValidateUsedOnElementInArcRoleType();
        }

        /// <summary>
        /// Only reports null URIs; it does not look at the URI's content.
        /// </summary>
        private void ValidateRoleURIAnfArcRoleURI()
        {
            foreach (RoleType roleType in this.dts.RoleTypes)
            {
                if (roleType.RoleUri == null)
                {
                    log.Error("Validation error on schema: RoleType RoleURI is missing. RoleType: " + roleType.Definition);
                    this.dts.ValidatedSchema = false;
                }
            }

            foreach (ArcRoleType arcRoleType in this.dts.ArcRoleTypes)
            {
                if (arcRoleType.ArcRoleUri == null)
                {
                    log.Error("Validation error on schema: ArcRoleURI is missing. ArcRoleType: " + arcRoleType.Definition);
                    this.dts.ValidatedSchema = false;
                }
            }
        }

        /// <summary>
        /// First part: for each roleType referenced by a roleRef in a linkbase, every extended link
        /// in that linkbase with that role, and every label resource with that role, must appear in
        /// the roleType's usedOn list. Second part: within one roleType, usedOn entries must not
        /// repeat.
        /// </summary>
        private void ValidateUsedOnElementInRoleType()
        {
            foreach (RoleType roleType in this.dts.RoleTypes)
            {
                List<XName> usedOnReferences = roleType.UsedOnReferences;
                foreach (LinkbaseDocument linkbase in this.dts.LinkbaseDocuments)
                {
                    // HasRoleRefInLinkbase returns false when RoleUri is null, so the
                    // RoleUri.ToString() calls below are reached only with a non-null URI.
                    if (HasRoleRefInLinkbase(roleType, linkbase))
                    {
                        foreach (ExtendedLink extendedLink in linkbase.ExtendedLinks)
                        {
                            if (extendedLink.ExtendedLinkRole.Equals(roleType.RoleUri.ToString()))
                            {
                                // An extended link matches usedOn only if both its local name and
                                // namespace are listed.
                                if (!usedOnReferences.Contains(XName.Get(extendedLink.LocalName, extendedLink.NamespaceUri)))
                                {
                                    log.Error(linkbase.FileName + ": A new roleType definition contains a usedOn element pointing it in a different element. RoleType: " + roleType.Definition);
                                    this.dts.ValidatedSchema = false;
                                }                                
                            }

                            foreach (Resource res in extendedLink.Resources)
                            {
                                // Only Label resources are checked; other resource kinds with this
                                // role are not tested against usedOn.
                                if (res is Label && res.Role.Equals(roleType.RoleUri.ToString()))
                                {
                                    // The usedOn name is built as local name "label" in the
                                    // resource's own namespace.
                                    if (!usedOnReferences.Contains(XName.Get("label", res.NamespaceUri)))
                                    {
                                        log.Error(linkbase.FileName + ": A new roleType definition contains a usedOn element pointing it in a different element. RoleType: " + roleType.Definition);
                                        this.dts.ValidatedSchema = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Every ordered pair (i, j) is compared, so each repeated entry is logged twice.
            // Example: usedOn [A, B, A] reports at i=0,j=2 and again at i=2,j=0.
            foreach (RoleType roleType in this.dts.RoleTypes)
            {
                for (int i = 0; i < roleType.UsedOnReferences.Count; i++)
                {
                    for (int j = 0; j < roleType.UsedOnReferences.Count; j++)
                    {
                        if (i != j && roleType.UsedOnReferences[i].LocalName.Equals(roleType.UsedOnReferences[j].LocalName) && (roleType.UsedOnReferences[i].Namespace.Equals(roleType.UsedOnReferences[j].Namespace)))
                        {
                            log.Error("Validation error: Within a roleType element there MUST NOT be s-equal usedOn elements. UsedOn: " + roleType.UsedOnReferences[i]);
                            this.dts.ValidatedSchema = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pairwise duplicate test as the roleType one, with the same double reporting per
        /// repeated pair.
        /// </summary>
        private void ValidateUsedOnElementInArcRoleType()
        {
            foreach (ArcRoleType arcRoleType in this.dts.ArcRoleTypes)
            {
                for (int i = 0; i < arcRoleType.UsedOnReferences.Count; i++)
                {
                    for (int j = 0; j < arcRoleType.UsedOnReferences.Count; j++)
                    {
                        if (i != j && arcRoleType.UsedOnReferences[i].LocalName.Equals(arcRoleType.UsedOnReferences[j].LocalName) && (arcRoleType.UsedOnReferences[i].Namespace.Equals(arcRoleType.UsedOnReferences[j].Namespace)))
                        {
                            log.Error("Validation error: Within a arcRoleType element there MUST NOT be s-equal usedOn elements. UsedOn: " + arcRoleType.UsedOnReferences[i]);
                            this.dts.ValidatedSchema = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks only at roleRef elements that are direct children of the linkbase root, matched by
        /// local name, and compares their roleURI text with the role's URI string.
        /// </summary>
        private static bool HasRoleRefInLinkbase(RoleType roleType, LinkbaseDocument linkbase)
        {
            foreach (XElement item in linkbase.ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("roleRef")))
            {
                string roleURI = (string)item.Attribute("roleURI") ?? string.Empty;
                if (roleType.RoleUri != null && roleURI.Equals(roleType.RoleUri.ToString()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For each linkbase, any two roleRef elements, or any two arcroleRef elements, among the
        /// root's direct children that carry the same URI are reported. Duplicates are looked for
        /// only within one linkbase, not across linkbases.
        /// </summary>
        private void ValidateRoleRefAndArcRefInLinkbase()
        {
            foreach (LinkbaseDocument linkbase in this.dts.LinkbaseDocuments)
            {
                // This is a deferred LINQ query, so it is evaluated again on each pass of the
                // inner loop; the elements it yields are the same objects each time, which lets
                // item != item2 tell them apart by reference.
                IEnumerable<XElement> roleRefs = linkbase.ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("roleRef"));
                foreach (XElement item in roleRefs)
                {
                    string strComparable = (string)item.Attribute("roleURI") ?? string.Empty;
                    foreach (XElement item2 in roleRefs)
                    {
                        // Skips comparing an element with itself; each duplicate pair is still met
                        // once from each side, so it is logged twice.
                        if (item != item2)
                        {
                            string comparable = (string)item2.Attribute("roleURI") ?? string.Empty;
                            if (strComparable.Equals(comparable))
                            {
                                log.Error("Validation error on schema: Schema contains two role references to the same URI in the same linkbase. RoleURI: " + strComparable);
                                this.dts.ValidatedSchema = false;
                            }
                        }
                    }
                }

                IEnumerable<XElement> arcRoleRefTypes = linkbase.ThisXDocument.Root.Elements().Where(c => c.Name.LocalName.Equals("arcroleRef"));
                foreach (XElement item in arcRoleRefTypes)
                {
                    string strComparable = (string)item.Attribute("arcroleURI") ?? string.Empty;
                    foreach (XElement item2 in arcRoleRefTypes)
                    {
                        if (item != item2)
                        {
                            string comparable = (string)item2.Attribute("arcroleURI") ?? string.Empty;
                            if (strComparable.Equals(comparable))
                            {
                                log.Error("Validation error on schema: Schema contains two arcRole references to the same URI in the same linkbase. ArcRoleURI: " + strComparable);
                                this.dts.ValidatedSchema = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies every concept rule in turn without stopping early, so one concept can raise
        /// several errors.
        /// </summary>
        private void ValidateConcepts(IndexedList<Concept> concepts)
        {
            foreach (Concept concept in concepts)
            {
                if (concept.SubstitutionGroup == Concept.EnumSubstitutionGroup.Item)
                {
                    if (concept.PeriodTypeString == null)
                    {
                        log.Error("Validation error on schema: The periodType attribute is required for both numeric and non-numeric item types. Concept: " + concept.Name);
                        this.dts.ValidatedSchema = false;
                    }
                }

                if (concept.SubstitutionGroup == Concept.EnumSubstitutionGroup.Tuple)
                {
                    this.ValidateTuples(concept);
                }


                // Concepts whose own type name is fractionItemType skip this check. For other
                // items with a complex type, no content model is an error; a complex content model
                // is allowed only if the type chain reaches fractionItemType. Simple content
                // passes.
                if (concept.SubstitutionGroup == Concept.EnumSubstitutionGroup.Item && !concept.TypeName.Name.Equals("fractionItemType"))
                {
                    if (concept.SchemaElement.ElementSchemaType is XmlSchemaComplexType)
                    {
                        XmlSchemaComplexType complexType = concept.SchemaElement.ElementSchemaType as XmlSchemaComplexType;

                        if (complexType.ContentModel == null)
                        {
                            log.Error("Validation error on schema: An item type in a taxonomy can never have complex content unless it is derived by restriction from fractionItemType. Concept: " + concept.Name);
                            this.dts.ValidatedSchema = false;
                        }

                        if (complexType.ContentModel != null)
                        {
                            if (complexType.ContentModel is XmlSchemaComplexContent)
                            {
                                // Any other complex content is accepted only when the element's
                                // resolved schema type or one of its base types has the local name
                                // fractionItemType. The namespace is not checked.
                                if (!IsDerivedFromFractionItemType(concept.SchemaElement.ElementSchemaType))
                                {
                                    log.Error("Validation error on schema: An item type in a taxonomy can never have complex content unless it is derived by restriction from fractionItemType. Concept: " + concept.Name);
                                    this.dts.ValidatedSchema = false;
                                }
                            }
                        }
                    }
                }

                // This test applies to every concept, whatever its substitution group: a
                // non-numeric type with a balance set is an error.
                if (!Normalization.IsNumeric(concept.Type) && !String.IsNullOrEmpty(concept.BalanceString))
                {
                    log.Error("Validation error on schema: Derived element with non numeric datatype with Balance defined. Concept: " + concept.Name);
                    this.dts.ValidatedSchema = false;
                }
            }
        }

        /// <summary>
        /// Rules for tuple declarations: no periodType, no attributes in the XBRL, XLink or
        /// linkbase namespaces, no mixed content, and element children must be references to global
        /// declarations.
        /// </summary>
        private void ValidateTuples(Concept concept)
        {
            if (concept.PeriodTypeString != null)
            {
                log.Error("Validation error on schema: The periodTyope attribute is not allowed on tuples. Concept: " + concept.Name);
                this.dts.ValidatedSchema = false;
            }

            if (concept.SchemaElement.ElementSchemaType is XmlSchemaComplexType)
            {
                XmlSchemaComplexType complexType = concept.SchemaElement.ElementSchemaType as XmlSchemaComplexType;
                // AttributeUses holds the type's compiled attribute uses, so attributes from base
                // types are included too.
                if (complexType.AttributeUses.Count > 0)
                {
                    IDictionaryEnumerator enumerator = complexType.AttributeUses.GetEnumerator();
                    while (enumerator.MoveNext())
                    {
                        XmlSchemaAttribute schemaAttribute = (XmlSchemaAttribute)enumerator.Value;
                        if (schemaAttribute.QualifiedName.Namespace.Equals("http://www.xbrl.org/2003/instance") || schemaAttribute.QualifiedName.Namespace.Equals("http://www.w3.org/1999/xlink") || schemaAttribute.QualifiedName.Namespace.Equals("http://www.xbrl.org/2003/linkbase") || schemaAttribute.QualifiedName.Namespace.Equals("http://www.xbrl.org/2003/XLink"))
                        {
                            log.Error("Validation error on schema: Tuples should not have attributes in XBRL spec defined namespaces. Concept: " + concept.Name);
                            this.dts.ValidatedSchema = false;
                        }
                    }
                }

                if (complexType.IsMixed)
                {
                    log.Error("Validation error on schema: Tuples must not use the mixed content, or simple content. Concept: " + concept.Name);
                    this.dts.ValidatedSchema = false;
                }


                // Only a top-level sequence is examined, with choices one level inside it; other
                // content particles are not walked by this check.
                XmlSchemaSequence elementContentSequence = complexType.ContentTypeParticle as XmlSchemaSequence;
                if (elementContentSequence != null)
                {
                    foreach (XmlSchemaObject xmlSchemaObject in elementContentSequence.Items)
                    {
                        if (xmlSchemaObject is XmlSchemaElement)
                        {
                            this.VerifyIfElementIsGlobal(concept, xmlSchemaObject);
                        }

                        if (xmlSchemaObject is XmlSchemaChoice)
                        {
                            foreach (XmlSchemaObject xmlSchemaObjectChoice in ((XmlSchemaChoice)xmlSchemaObject).Items)
                            {
                                if (xmlSchemaObjectChoice is XmlSchemaElement)
                                {
                                    this.VerifyIfElementIsGlobal(concept, xmlSchemaObjectChoice);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Only checks that the particle carries a ref; the substitution group of the referenced
        /// element is not checked here.
        /// </summary>
        private void VerifyIfElementIsGlobal(Concept concept, XmlSchemaObject childElement)
        {
            if ((childElement as XmlSchemaElement).RefName.IsEmpty)
            {
                log.Error("Validation error on schema: In the declaration of any tuple in a taxonomy schema,declarations of child elements of that tuple MUST be references to global element declarations that are in a substitution group that has either item or tuple as its head. Concept: " + concept.Name);
                this.dts.ValidatedSchema = false;
            }
        }

        /// <summary>
        /// Walks from the type itself up through BaseXmlSchemaType until the chain ends in null,
        /// returning true at the first type whose local name is fractionItemType.
        /// </summary>
        private static bool IsDerivedFromFractionItemType(XmlSchemaType schemaType)
        {
            for (XmlSchemaType type = schemaType; type != null; type = type.BaseXmlSchemaType)
            {
                if (type.QualifiedName.Name.Equals("fractionItemType"))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The known namespaces are joined into one string and tested with Contains, so a namespace
        /// matches when it is any substring of that joined text, not only a whole entry.
        /// </summary>
        private bool IsNamespaceDefault(string targetNamespace)
        {
            if (("http://www.xbrl.org/2003/linkbase" + "http://www.xbrl.org/2003/instance" + "http://www.xbrl.org/2003/XLink" + "http://www.w3.org/1999/xlink" + "http://www.w3.org/XML/1998/namespace" + "http://www.w3.org/2001/XMLSchema-instance" + "http://www.w3.org/2001/XMLSchema" + "http://xbrl.org/2008/generic" + "http://xbrl.org/2008/formula" + "http://xbrl.org/2008/assertion/consistency" + "http://xbrl.org/2008/assertion/existence" + "http://xbrl.org/2008/assertion/value" + "http://xbrl.org/2008/filter/concept" + "http://xbrl.org/2008/label" + "http://xbrl.org/2010/message" + "http://xbrl.org/2010/message/validation" + "http://xbrl.org/2008/formula").Contains(targetNamespace))
            {
                return true;
            }

            return false;
        }
    }
}
