using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace XbrlConverter.Instance
{
    /// <summary>
    /// Reading and writing the instance document (XBRL 2.1, dimensions as XBRL Dimensions 1.0).
    /// </summary>
    public partial class Instance
    {
        private const string FootnoteLinkRole = "http://www.xbrl.org/2003/role/link";
        private const string FootnoteRole = "http://www.xbrl.org/2003/role/footnote";
        private const string FactFootnoteArcrole = "http://www.xbrl.org/2003/arcrole/fact-footnote";

        private void Read(XDocument doc, bool validate)
        {
            XElement root = doc.Root;
            if (root.Name != Xbrli + "xbrl")
                throw new XmlException("The root element " + root.Name + " is not xbrli:xbrl.");
            if (validate)
                InstanceValidator.Validate(root);

            foreach (XAttribute a in doc.Descendants().Attributes().Where(a => a.IsNamespaceDeclaration))
            {
                string prefix = a.Name.Namespace == XNamespace.None ? "" : a.Name.LocalName;
                if (!Namespaces.HasNamespace(prefix))
                    Namespaces.AddNamespace(prefix, a.Value);
            }

            XElement schemaRef = root.Element(Link + "schemaRef");
            if (schemaRef != null)
                SchemaReference = new SchemaReference((string)schemaRef.Attribute(Xlink + "type"), (string)schemaRef.Attribute(Xlink + "href"));

            // Contexts equal in content are kept once; the id map sends every id to the kept one.
            Dictionary<string, Context> contextsById = new Dictionary<string, Context>();
            foreach (XElement c in root.Elements(Xbrli + "context"))
            {
                XElement entity = c.Element(Xbrli + "entity");
                XElement identifier = entity?.Element(Xbrli + "identifier");
                Context context = new Context
                {
                    Id = (string)c.Attribute("id"),
                    Entity = new Entity((string)identifier?.Attribute("scheme"), identifier?.Value.Trim()),
                    Period = ReadPeriod(c.Element(Xbrli + "period"))
                };
                XElement segment = entity?.Element(Xbrli + "segment");
                if (segment != null)
                {
                    context.Entity.Segment = new Segment(this);
                    context.Entity.Segment.Read(segment);
                }
                XElement scenario = c.Element(Xbrli + "scenario");
                if (scenario != null)
                {
                    context.Scenario = new Scenario(this);
                    context.Scenario.Read(scenario);
                }
                contextsById[context.Id ?? ""] = Contexts.Add(context);
            }
            Entity = Contexts.FirstOrDefault()?.Entity;

            foreach (XElement u in root.Elements(Xbrli + "unit"))
            {
                XElement divide = u.Element(Xbrli + "divide");
                string measure = divide == null ? ReadMeasures(u)
                    : ReadMeasures(divide.Element(Xbrli + "unitNumerator")) + "/" + ReadMeasures(divide.Element(Xbrli + "unitDenominator"));
                Units.Add(new Unit((string)u.Attribute("id"), measure));
            }

            foreach (XElement e in root.Elements().Where(e => e.Attribute("contextRef") != null))
            {
                string prefix = e.GetPrefixOfNamespace(e.Name.Namespace);
                string unitRef = (string)e.Attribute("unitRef");
                Facts.Add(new Fact
                {
                    Metric = new XmlQualifiedName(string.IsNullOrEmpty(prefix) ? e.Name.LocalName : prefix + ":" + e.Name.LocalName, e.Name.NamespaceName),
                    Context = contextsById.GetValueOrDefault((string)e.Attribute("contextRef")),
                    Unit = unitRef == null ? null : Units.FirstOrDefault(u => u.Id == unitRef),
                    Decimals = (string)e.Attribute("decimals"),
                    Precision = (string)e.Attribute("precision"),
                    Id = (string)e.Attribute("id"),
                    Value = e.Value
                });
            }

            foreach (XElement link in root.Elements(Link + "footnoteLink"))
            {
                foreach (XElement loc in link.Elements(Link + "loc"))
                    FootNoteLink.Locators.Add(new FootNoteFactLoc { Id = ((string)loc.Attribute(Xlink + "href"))?.Split('#').Last(), Label = (string)loc.Attribute(Xlink + "label") });
                foreach (XElement note in link.Elements(Link + "footnote"))
                    FootNoteLink.FootNotes.Add(new FootNote { Label = (string)note.Attribute(Xlink + "label"), Lang = (string)note.Attribute(XNamespace.Xml + "lang"), Value = note.Value });
                foreach (XElement arc in link.Elements(Link + "footnoteArc"))
                    FootNoteLink.FootNoteArcs.Add(new FootNoteArc { FromLabel = (string)arc.Attribute(Xlink + "from"), ToLabel = (string)arc.Attribute(Xlink + "to") });
            }
            foreach (Fact fact in Facts.Where(f => f.Id != null))
                fact.Locator = FootNoteLink.Locators.FirstOrDefault(l => l.Id == fact.Id);
        }

        private static Period ReadPeriod(XElement element)
        {
            Period period = new Period();
            if (element?.Element(Xbrli + "instant") is XElement instant)
                period.Instant = ReadDate(instant);
            if (element?.Element(Xbrli + "startDate") is XElement start)
                period.StartDate = ReadDate(start);
            if (element?.Element(Xbrli + "endDate") is XElement end)
                period.EndDate = ReadDate(end);
            return period;
        }

        private static DateTime ReadDate(XElement element)
        {
            return XmlConvert.ToDateTime(element.Value.Trim(), XmlDateTimeSerializationMode.Unspecified);
        }

        /// <summary>
        /// Several measures of one unit are joined with "*".
        /// </summary>
        private static string ReadMeasures(XElement element)
        {
            return string.Join("*", element.Elements(Xbrli + "measure").Select(m => m.Value.Trim()));
        }

        private XDocument ToXml()
        {
            // Member names are written as "prefix:local" text, so their prefixes must be declared.
            foreach (Context c in Contexts)
                foreach (ScenarioSegment s in new ScenarioSegment[] { c.Entity?.Segment, c.Scenario }.Where(s => s != null))
                    foreach (XmlQualifiedName name in s.ExplicitMembers.SelectMany(m => new[] { m.Dimension, m.Value }).Concat(s.TypedMembers.Select(m => m.Dimension)))
                        if (PrefixOf(name.Name).Length > 0 && !Namespaces.HasNamespace(PrefixOf(name.Name)))
                            Namespaces.AddNamespace(PrefixOf(name.Name), name.Namespace);

            XElement root = new XElement(Xbrli + "xbrl");
            foreach (KeyValuePair<string, string> ns in Namespaces.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml))
                root.Add(new XAttribute(ns.Key.Length == 0 ? (XName)"xmlns" : XNamespace.Xmlns + ns.Key, ns.Value));

            if (SchemaReference != null)
                root.Add(new XElement(Link + "schemaRef", new XAttribute(Xlink + "type", SchemaReference.Type ?? "simple"), new XAttribute(Xlink + "href", SchemaReference.Value ?? "")));

            foreach (Context c in Contexts)
                root.Add(new XElement(Xbrli + "context", new XAttribute("id", c.Id),
                    new XElement(Xbrli + "entity",
                        new XElement(Xbrli + "identifier", new XAttribute("scheme", c.Entity.Identifier.Scheme), c.Entity.Identifier.Value),
                        c.Entity.Segment == null || c.Entity.Segment.IsEmpty ? null : new XElement(Xbrli + "segment", c.Entity.Segment.ToXml())),
                    WritePeriod(c.Period),
                    c.Scenario == null || c.Scenario.IsEmpty ? null : new XElement(Xbrli + "scenario", c.Scenario.ToXml())));

            foreach (Unit u in Units)
            {
                string[] parts = u.Measure.Split('/');
                root.Add(new XElement(Xbrli + "unit", new XAttribute("id", u.Id),
                    parts.Length == 1 ? WriteMeasures(parts[0])
                    : new XElement(Xbrli + "divide", new XElement(Xbrli + "unitNumerator", WriteMeasures(parts[0])), new XElement(Xbrli + "unitDenominator", WriteMeasures(parts[1])))));
            }

            foreach (Fact f in Facts)
            {
                string id = f.Id ?? f.Locator?.Id;
                root.Add(new XElement(XNamespace.Get(f.Metric.Namespace) + LocalOf(f.Metric.Name),
                    new XAttribute("contextRef", f.Context.Id),
                    f.Unit == null ? null : new XAttribute("unitRef", f.Unit.Id),
                    string.IsNullOrEmpty(f.Decimals) ? null : new XAttribute("decimals", f.Decimals),
                    string.IsNullOrEmpty(f.Precision) ? null : new XAttribute("precision", f.Precision),
                    id == null ? null : new XAttribute("id", id),
                    f.Value));
            }

            if (FootNoteLink != null && (FootNoteLink.FootNotes.Count > 0 || FootNoteLink.Locators.Count > 0))
                root.Add(new XElement(Link + "footnoteLink", new XAttribute(Xlink + "type", "extended"), new XAttribute(Xlink + "role", FootnoteLinkRole),
                    FootNoteLink.Locators.Select(l => new XElement(Link + "loc", new XAttribute(Xlink + "type", "locator"), new XAttribute(Xlink + "href", "#" + l.Id), new XAttribute(Xlink + "label", l.Label))),
                    FootNoteLink.FootNotes.Select(n => new XElement(Link + "footnote", new XAttribute(Xlink + "type", "resource"), new XAttribute(Xlink + "label", n.Label),
                        new XAttribute(Xlink + "role", FootnoteRole), n.Lang == null ? null : new XAttribute(XNamespace.Xml + "lang", n.Lang), n.Value)),
                    FootNoteLink.FootNoteArcs.Select(a => new XElement(Link + "footnoteArc", new XAttribute(Xlink + "type", "arc"), new XAttribute(Xlink + "arcrole", FactFootnoteArcrole),
                        new XAttribute(Xlink + "from", a.FromLabel), new XAttribute(Xlink + "to", a.ToLabel)))));

            return new XDocument(root);
        }

        private static XElement WritePeriod(Period p)
        {
            XElement element = new XElement(Xbrli + "period");
            if (p.Instant != DateTime.MinValue)
                element.Add(new XElement(Xbrli + "instant", WriteDate(p.Instant)));
            else if (p.StartDate != DateTime.MinValue || p.EndDate != DateTime.MinValue)
                element.Add(new XElement(Xbrli + "startDate", WriteDate(p.StartDate)), new XElement(Xbrli + "endDate", WriteDate(p.EndDate)));
            else
                element.Add(new XElement(Xbrli + "forever"));
            return element;
        }

        private static string WriteDate(DateTime date)
        {
            return date.ToString(date.TimeOfDay == TimeSpan.Zero ? "yyyy-MM-dd" : "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
        }

        private static IEnumerable<XElement> WriteMeasures(string measures)
        {
            return measures.Split('*').Select(m => new XElement(Xbrli + "measure", m));
        }
    }
}
