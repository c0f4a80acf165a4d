/*
 * Builds a taxonomy concept from an XSD top-level element and registers it with its parent when
 * one is given. The constructor copies the element's attributes. It turns any inline complex or
 * simple type restriction into a ConceptRestrictions list, and it adds a date-format check when
 * the resulting type is xs:date. FileName, href and TypedDomainRef are worked out on first read
 * from the enclosing TaxonomyFile found through GetParentOfType. Each result is then cached, so a
 * later read returns the first answer even if the file or Id changes.
 */
using System.IO;
using System.Xml;
using XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema;

namespace XbrlTaxonomyNet
{
    /// <summary>
    /// Concept extends GenericElement and implements IConcept and IHrefElement.
    /// </summary>
    public class Concept : GenericElement, IConcept, IHrefElement
    {
        /// <summary>
        /// Определенный XML
        /// </summary>
        public XmlQualifiedName Qname { get; set; }

        /// <summary>
        /// Идентификатор элемента
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Имя без префикса
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Флаг абстрактного/конкретного типа элемента
        ///Конкретные - показатели по таксономии (имеют даты и подлежат заполнению в финансовом отчете)
        ///Абстрактные - заголовки (YEAR или QUARTER) либо определители срезов отчетных элементов (NMACBCK,NMACBCL,NMACBEQ)
        /// </summary>
        public bool Abstract { get; set; }

        /// <summary>
        /// Наследуется из
        /// </summary>
        public XmlQualifiedName SubstitutionGroup { get; set; }

        /// <summary>
        /// Тип
        /// </summary>
        public XmlQualifiedName Type { get; set; }

        /// <summary>
        /// Тип периода
        /// </summary>
        public XbrlPeriodTypeEnum PeriodType { get; set; }

        /// <summary>
        /// Баланс
        /// </summary>
        public XbrlBalanceTypeEnum Balance { get; set; }

        public bool Nillable { get; set; }

        /// <summary>
        /// Элемент XSD
        /// </summary>
        public topLevelElement TopLevelElement { get; private set; }

        /// <summary>
        /// Целевое пространство имен
        /// </summary>
        public string TargetNamespace { get; private set; }

        /// <summary>
        /// Resolved once from the nearest TaxonomyFile ancestor and kept in _fileName; if FullName
        /// was null the lookup repeats on the next read.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_fileName == null)
                {
                    var taxonomyFile = this.GetParentOfType<TaxonomyFile>();
                    _fileName = taxonomyFile.FullName;
                }
                return _fileName;
            }
        }
        string _fileName;

        /// <summary>
        /// Joins the owning file's full name and the element id with '#', e.g. file "dir/a.xsd" and
        /// Id "c1" give "dir/a.xsd#c1"; cached after the first read, so Id changes afterwards are
        /// not reflected.
        /// </summary>
        public string href
        {
            get
            {
                if (_href == null)
                {
                    var taxonomyFile = this.GetParentOfType<TaxonomyFile>();
                    _href = taxonomyFile.FullName + "#" + Id;
                }
                return _href;
            }
        }
        string _href;

        /// <summary>
        /// The tip argument is the taxonomy handed to the base class; the parent, if not null,
        /// receives this concept only after every property below is filled in.
        /// </summary>
        public Concept(string targetNamespace, topLevelElement e, TaxonomyXBRL tip, IParentChild parent) : base(tip, e)
        {
            this.TargetNamespace = targetNamespace;
            this.Qname = new XmlQualifiedName(e.name, targetNamespace);
            this.TopLevelElement = e;
            this.Id = e.id;
            this.Name = e.name;
            this.Abstract = e.@abstract;
            this.SubstitutionGroup = e.substitutionGroup;
            this.Type = e.type;
            this.PeriodType = e.periodType;
            this.Balance = e.balanceType;
            this.Nillable = e.nillable;
            // Only the raw attribute text is kept here; it is turned into an absolute reference
            // lazily by TypedDomainRef, because that needs the parent file, which the base class
            // looks up.
            _typedDomainRefFromXsd = e.typedDomainRef;
            this.EnumDomain = e.enumDomain;
            this.EnumLinkrole = e.enumLinkrole;
            this.Enum2Domain = e.enum2Domain;
            this.Enum2Linkrole = e.enum2Linkrole;
            this.Enum2HeadUsable = e.enum2HeadUsable;
            // Matches an inline complex type whose first choice is simpleContent; only the first
            // item is examined, and nothing happens unless its content is a restrictionType.
            if (e.Item != null && e.Item is localComplexType && ((localComplexType)e.Item).Items != null && ((localComplexType)e.Item).ItemsElementName != null && ((localComplexType)e.Item).Items.Length > 0 && ((localComplexType)e.Item).ItemsElementName.Length > 0 && ((localComplexType)e.Item).ItemsElementName[0] == ItemsChoiceType2.simpleContent && (((localComplexType)e.Item).Items[0] as simpleContent) != null)
            {
                if ((((simpleContent)((localComplexType)e.Item).Items[0]).Item) is restrictionType)
                {
                    this.Restrictions = new ConceptRestrictions((restrictionType)((simpleContent)((localComplexType)e.Item).Items[0]).Item);
                    // An explicit type attribute wins; the restriction base fills Type only when
                    // the element declared none, so the date check below can still see xs:date.
                    if (Type == null) Type = (((restrictionType)((simpleContent)((localComplexType)e.Item).Items[0]).Item).@base);
                }
            }
            // Same idea for an inline simple type: its restriction facets become the list, and its
            // base supplies Type when the attribute is absent.
            if (e.Item != null && e.Item as localSimpleType != null && ((localSimpleType)e.Item).Item != null && ((localSimpleType)e.Item).Item as restriction != null)
            {
                this.Restrictions = new ConceptRestrictions((restriction)((localSimpleType)e.Item).Item);
                if (Type == null) Type = ((restriction)((localSimpleType)e.Item).Item).@base;
            }
            ConceptRestrictionDataType crdt;
            // Runs after Type may have been filled from a restriction base; the factory returns
            // null for every type except xs:date, so most concepts skip this block.
            if ((crdt = ConceptRestrictionDataType.CreateConceptRestrictionDataType(Type)) != null)
            {
                // A date-typed concept with no facets still gets a list, created empty, so the
                // date check has somewhere to live; existing facets are kept and the date check is
                // appended after them.
                if (this.Restrictions == null) this.Restrictions = new ConceptRestrictions();
                this.Restrictions.RestrictionList.Add(crdt);
            }
            if (parent != null) parent.AddChild(this);
        }
        /// <summary>
        /// Типированное измерение
        /// </summary>
        public string TypedDomainRef
        {
            get
            {
                // Resolution happens only while _typedDomainRef is still null and the raw value is
                // non-empty; an empty or missing attribute leaves the property null.
                if (_typedDomainRefFromXsd != null && !_typedDomainRefFromXsd.Equals(string.Empty) && _typedDomainRef == null)
                {
                    // Splits "types.xsd#dom" into s[0] = "types.xsd" and s[1] = "dom"; a value
                    // such as "#dom" gives an empty s[0].
                    var s = _typedDomainRefFromXsd.Split('#');
                    var taxonomyFile = this.GetParentOfType<TaxonomyFile>();
                    // An empty file part means the domain lives in this concept's own file, so the
                    // file's full name is used directly.
                    if (s[0] == string.Empty || s[0] == null)
                    {
                        _typedDomainRef = taxonomyFile.FullName + "#" + s[1];
                    }
                    else
                    {
                        var taxonomyFileDirectory = taxonomyFile.DirectoryName;
                        // Before combining, web addresses are mapped to local paths by the
                        // taxonomy's AddressChanger; GetFullPath then collapses segments, e.g.
                        // directory "/tax/a" with "../b/d.xsd" gives "/tax/b/d.xsd".
                        var xsdPathChenged = Taxonomy.AddressChanger.ChangeHttpAddressesToLocal(s[0]);
                        _typedDomainRef = Path.GetFullPath(Path.Combine(taxonomyFileDirectory, xsdPathChenged)) + "#" + s[1];
                    }
                }
                return _typedDomainRef;
            }
        }
        string _typedDomainRefFromXsd;
        string _typedDomainRef;

        public ConceptRestrictions Restrictions { get; private set; }

        /// <summary>
        /// Copied as-is from the element's enumeration attributes in the constructor; nothing in
        /// this class reads them.
        /// </summary>
        public XmlQualifiedName EnumDomain { get; set; }

        public string EnumLinkrole { get; set; }

        public XmlQualifiedName Enum2Domain { get; set; }

        public string Enum2Linkrole { get; set; }

        public bool Enum2HeadUsable { get; set; }
    }
}
