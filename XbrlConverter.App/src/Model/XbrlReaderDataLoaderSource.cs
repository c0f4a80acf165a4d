using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Report data read from another XBRL instance file: its schemaRef, contexts, units, facts and
    /// footnote links, each remembered with its line in the file.
    /// </summary>
    public class XbrlReaderDataLoaderSource : XbrlDataLoaderSourceBase
    {
        private const string XbrliNs = "http://www.xbrl.org/2003/instance";
        private const string LinkNs = "http://www.xbrl.org/2003/linkbase";
        private const string XlinkNs = "http://www.w3.org/1999/xlink";
        private const string XbrldiNs = "http://xbrl.org/2006/xbrldi";

        public XbrlReaderDataLoaderSource(IXbrlDataLoaderInformationProvider ip) : base(ip)
        {
        }

        public void OpenFile(string fileName)
        {
            Clear();
            SourceXbrlFileName = fileName;
            XElement root = XDocument.Load(fileName, LoadOptions.SetLineInfo | LoadOptions.SetBaseUri).Root;

            instance = new XbrlInstance { XmlBase = (string)root.Attribute(XNamespace.Xml + "base") };
            foreach (var ns in root.Attributes().Where(a => a.IsNamespaceDeclaration && a.Name.Namespace == XNamespace.Xmlns))
                instance.Namespaces.AddNamespace(ns.Name.LocalName, ns.Value);
            foreach (var schemaRef in root.Elements(XName.Get("schemaRef", LinkNs)))
            {
                instance.SchemaRef.Add(new SimpleType { Type = (string)schemaRef.Attribute(XName.Get("type", XlinkNs)), Href = (string)schemaRef.Attribute(XName.Get("href", XlinkNs)) });
                relations.TryAdd(new XbrlSourceObjectInstance("schemaRef"), Relation(schemaRef));
            }

            foreach (var element in root.Elements())
            {
                ip.CheckIfUserCancelled();
                if (element.Name == XName.Get("context", XbrliNs))
                {
                    var context = ReadContext(element);
                    contexts.Add(context);
                    relations.TryAdd(new XbrlSourceObjectContext(context), Relation(element));
                }
                else if (element.Name == XName.Get("unit", XbrliNs))
                {
                    var unit = new Load.Instance.Unit { Id = (string)element.Attribute("id"), Measure = ReadMeasure(element) };
                    units.Add(unit);
                    relations.TryAdd(new XbrlSourceObjectUnit(unit), Relation(element));
                }
                else if (element.Name == XName.Get("footnoteLink", LinkNs))
                {
                    footnotes.Add(ReadFootnoteLink(element));
                }
                else if (element.Attribute("contextRef") != null)
                {
                    var fact = new Fact
                    {
                        Id = (string)element.Attribute("id"),
                        ElementName = element.Name.LocalName,
                        ElementUri = element.Name.NamespaceName,
                        ContextRef = (string)element.Attribute("contextRef"),
                        UnitRef = (string)element.Attribute("unitRef"),
                        Decimals = (string)element.Attribute("decimals"),
                        Value = element.Value
                    };
                    facts.Add(fact);
                    relations.TryAdd(new XbrlSourceObjectFact(fact), Relation(element));
                }
            }
        }

        private Load.Instance.Context ReadContext(XElement element)
        {
            var entity = element.Element(XName.Get("entity", XbrliNs));
            var identifier = entity?.Element(XName.Get("identifier", XbrliNs));
            var context = new Load.Instance.Context
            {
                Id = (string)element.Attribute("id"),
                Entity = new Entity
                {
                    Identifier = new Identifier { Scheme = (string)identifier?.Attribute("scheme"), Value = identifier?.Value.Trim() },
                    Segment = ReadMembers<Segment>(entity?.Element(XName.Get("segment", XbrliNs)))
                },
                Scenario = ReadMembers<Load.Instance.Scenario>(element.Element(XName.Get("scenario", XbrliNs)))
            };
            var period = element.Element(XName.Get("period", XbrliNs));
            var instant = period?.Element(XName.Get("instant", XbrliNs));
            if (instant != null)
            {
                context.Period.Instant = ReadDate(instant.Value);
            }
            else if (period?.Element(XName.Get("startDate", XbrliNs)) != null)
            {
                context.Period.StartDate = ReadDate(period.Element(XName.Get("startDate", XbrliNs)).Value);
                context.Period.EndDate = ReadDate(period.Element(XName.Get("endDate", XbrliNs))?.Value);
            }
            return context;
        }

        private static DateTime ReadDate(string value)
        {
            return string.IsNullOrWhiteSpace(value) ? DateTime.MinValue : XmlConvert.ToDateTime(value.Trim(), XmlDateTimeSerializationMode.Unspecified);
        }

        /// <summary>
        /// The explicit and typed dimension members of a segment or scenario; null when it is absent.
        /// </summary>
        internal static T ReadMembers<T>(XElement container) where T : Load.Instance.Scenario, new()
        {
            if (container == null)
            {
                return null;
            }
            var result = new T();
            foreach (var member in container.Elements())
            {
                var dimension = ResolveQName(member, (string)member.Attribute("dimension"));
                if (member.Name == XName.Get("explicitMember", XbrldiNs))
                {
                    result.AddDimensionMember(new Load.Instance.ExplicitMember(dimension, ResolveQName(member, member.Value)));
                }
                else if (member.Name == XName.Get("typedMember", XbrldiNs))
                {
                    var domain = member.Elements().FirstOrDefault();
                    result.AddDimensionMember(new Load.Instance.TypedMember(dimension,
                        domain == null ? null : new XmlQualifiedName(domain.Name.LocalName, domain.Name.NamespaceName), domain?.Value));
                }
            }
            return result;
        }

        private static XmlQualifiedName ResolveQName(XElement scope, string qname)
        {
            qname = qname?.Trim() ?? "";
            int colon = qname.IndexOf(':');
            string prefix = colon < 0 ? "" : qname.Substring(0, colon);
            var ns = scope.GetNamespaceOfPrefix(prefix) ?? (colon < 0 ? scope.GetDefaultNamespace() : null);
            return new XmlQualifiedName(qname.Substring(colon + 1), ns?.NamespaceName ?? "");
        }

        /// <summary>
        /// The measure as written ("iso4217:RUB"); a divide is written numerator/denominator.
        /// </summary>
        private static string ReadMeasure(XElement unit)
        {
            var divide = unit.Element(XName.Get("divide", XbrliNs));
            if (divide != null)
            {
                return divide.Element(XName.Get("unitNumerator", XbrliNs))?.Element(XName.Get("measure", XbrliNs))?.Value.Trim() + "/" +
                       divide.Element(XName.Get("unitDenominator", XbrliNs))?.Element(XName.Get("measure", XbrliNs))?.Value.Trim();
            }
            return unit.Element(XName.Get("measure", XbrliNs))?.Value.Trim();
        }

        private FootnoteLinkType ReadFootnoteLink(XElement link)
        {
            var result = new FootnoteLinkType();
            foreach (var element in link.Elements())
            {
                if (element.Name == XName.Get("footnote", LinkNs))
                {
                    var footnote = new FootnoteType
                    {
                        Label = (string)element.Attribute(XName.Get("label", XlinkNs)),
                        Lang = (string)element.Attribute(XNamespace.Xml + "lang"),
                        Role = (string)element.Attribute(XName.Get("role", XlinkNs)),
                        Value = element.Value
                    };
                    result.Footnotes.Add(footnote);
                    relations.TryAdd(new XbrlSourceObjectFootnote(footnote), Relation(element));
                }
                else if (element.Name == XName.Get("footnoteArc", LinkNs))
                {
                    var arc = new FootnoteArcType
                    {
                        From = (string)element.Attribute(XName.Get("from", XlinkNs)),
                        To = (string)element.Attribute(XName.Get("to", XlinkNs)),
                        Arcrole = (string)element.Attribute(XName.Get("arcrole", XlinkNs))
                    };
                    result.FootnoteArcs.Add(arc);
                    relations.TryAdd(new XbrlSourceObjectFootnoteArc(arc), Relation(element));
                }
                else if (element.Name == XName.Get("loc", LinkNs))
                {
                    var locator = new FootnoteLocatorType
                    {
                        Href = (string)element.Attribute(XName.Get("href", XlinkNs)),
                        Label = (string)element.Attribute(XName.Get("label", XlinkNs))
                    };
                    result.FootnoteLocators.Add(locator);
                    relations.TryAdd(new XbrlSourceObjectFootnoteLocator(locator), Relation(element));
                }
            }
            return result;
        }

        private IXbrlDataLoaderSourceFileRelation Relation(XElement element)
        {
            var line = element as IXmlLineInfo;
            return new XbrlDataLoaderSourceFileRelation(SourceXbrlFileName, "xbrl", line.HasLineInfo() ? line.LineNumber : null);
        }
    }
}
