/*
 * Read/write view of a taxonomy concept: its qualified name, schema attributes such as balance and
 * period type, restrictions and enumeration domain settings.
 */
using System;
using System.Xml;
using XbrlTaxonomyNet.XML.www_w3_org_2001_XMLSchema;

namespace XbrlTaxonomyNet
{
	public interface IConcept
	{
		XmlQualifiedName Qname { get; set; }

		string Id { get; set; }

		string Name { get; set; }

		bool Abstract { get; set; }

		XbrlBalanceTypeEnum Balance { get; set; }

		bool Nillable { get; set; }

		XbrlPeriodTypeEnum PeriodType { get; set; }

		XmlQualifiedName SubstitutionGroup { get; set; }

		XmlQualifiedName Type { get; set; }

		string FileName { get; }

		/// <summary>
		/// Aspect label lookups pass this value to GetConceptLabelByHref and
		/// GetConceptLabelByHrefForRole.
		/// </summary>
		string href { get; }

		string TypedDomainRef { get; }

		ConceptRestrictions Restrictions { get; }

		XmlQualifiedName EnumDomain { get; }

		string EnumLinkrole { get; }

		XmlQualifiedName Enum2Domain { get; }

		string Enum2Linkrole { get; }

		bool Enum2HeadUsable { get; }

		topLevelElement TopLevelElement { get; }

		string TargetNamespace { get; }
	}
}
