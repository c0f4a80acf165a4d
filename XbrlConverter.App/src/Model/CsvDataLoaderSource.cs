using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using XbrlConverter.Model.Load.Instance;

namespace XbrlConverter.Model
{
    /// <summary>
    /// Report data read from the CSV set: the contexts, units, values (elements) and footnotes
    /// files as CsvReader reads them, each row remembered with its file and line.
    /// </summary>
    public class CsvDataLoaderSource : XbrlDataLoaderSourceBase
    {
        private const string XbrldiNs = "http://xbrl.org/2006/xbrldi";

        public CsvDataLoaderSource(IXbrlDataLoaderInformationProvider ip) : base(ip)
        {
        }

        /// <summary>
        /// The values file stands as the source file (the CSV set has no XBRL file of its own).
        /// The footnotes file is optional.
        /// </summary>
        public void OpenFiles(string contextsFileName, string unitsFileName, string valuesFileName, string footnotesFileName)
        {
            Clear();
            SourceXbrlFileName = valuesFileName;
            var log = new CsvReaderLogAdapter(ip);

            // The CSV set carries no schemaRef: it is written for the package's own schema.
            instance = new XbrlInstance();
            instance.SchemaRef.Add(new SimpleType { Type = "simple", Href = ip.TargetSchemaReferenceHref });

            var contextReader = Read<XbrlCsvContext>(contextsFileName, log);
            foreach (var row in contextReader.LoadedValues)
            {
                var context = new Load.Instance.Context
                {
                    Id = row.ContextID,
                    Entity = new Entity
                    {
                        Identifier = new Identifier { Scheme = row.Scheme, Value = row.Identifier },
                        Segment = ReadMembers<Segment>(row.Segment)
                    },
                    Scenario = ReadMembers<Load.Instance.Scenario>(row.Scenario)
                };
                // "date" is an instant, "start,end" a duration.
                var dates = row.Period.Split(',');
                if (dates.Length > 1)
                {
                    context.Period.StartDate = ReadDate(dates[0]);
                    context.Period.EndDate = ReadDate(dates[1]);
                }
                else
                {
                    context.Period.Instant = ReadDate(dates[0]);
                }
                contexts.Add(context);
                relations.TryAdd(new XbrlSourceObjectContext(context), Relation(contextReader.SourceRelations[row]));
            }

            var unitReader = Read<XbrlCsvUnit>(unitsFileName, log);
            foreach (var row in unitReader.LoadedValues)
            {
                var unit = new Load.Instance.Unit { Id = row.UnitID, Measure = row.Content };
                units.Add(unit);
                relations.TryAdd(new XbrlSourceObjectUnit(unit), Relation(unitReader.SourceRelations[row]));
            }

            var valueReader = Read<XbrlCsvValue>(valuesFileName, log);
            foreach (var row in valueReader.LoadedValues)
            {
                var fact = new Fact
                {
                    ElementName = LocalName(row.ElementName),
                    ElementUri = row.ElementURI,
                    ContextRef = row.Context,
                    UnitRef = string.IsNullOrEmpty(row.Unit) ? null : row.Unit,
                    Decimals = string.IsNullOrEmpty(row.Decimals) ? null : row.Decimals,
                    Value = row.Value
                };
                facts.Add(fact);
                relations.TryAdd(new XbrlSourceObjectFact(fact), Relation(valueReader.SourceRelations[row]));
            }

            if (!string.IsNullOrEmpty(footnotesFileName))
            {
                var footnoteReader = Read<XbrlCsvFootnote>(footnotesFileName, log);
                var link = new FootnoteLinkType();
                int n = 0;
                foreach (var row in footnoteReader.LoadedValues)
                {
                    n++;
                    var relation = Relation(footnoteReader.SourceRelations[row]);
                    // The row names its fact by element, context and unit; the fact gets an id for the locator.
                    var fact = facts.FirstOrDefault(f => f.ElementUri == row.ElementURI && f.ElementName == LocalName(row.ElementName)
                                                         && f.ContextRef == row.Context && (f.UnitRef ?? "") == (row.Unit ?? ""));
                    var footnote = new FootnoteType { Label = "footnote" + n, Lang = row.Language, Role = "http://www.xbrl.org/2003/role/footnote", Value = row.Content };
                    link.Footnotes.Add(footnote);
                    relations.TryAdd(new XbrlSourceObjectFootnote(footnote), relation);
                    if (fact != null)
                    {
                        fact.Id ??= "fact" + (facts.IndexOf(fact) + 1);
                        var locator = new FootnoteLocatorType { Href = "#" + fact.Id, Label = "fact" + n };
                        var arc = new FootnoteArcType { From = locator.Label, To = footnote.Label, Arcrole = "http://www.xbrl.org/2003/arcrole/fact-footnote" };
                        link.FootnoteLocators.Add(locator);
                        link.FootnoteArcs.Add(arc);
                        relations.TryAdd(new XbrlSourceObjectFootnoteLocator(locator), relation);
                        relations.TryAdd(new XbrlSourceObjectFootnoteArc(arc), relation);
                    }
                }
                footnotes.Add(link);
            }
        }

        private CsvReader<T> Read<T>(string fileName, ICsvReaderLog log) where T : new()
        {
            ip.CheckIfUserCancelled();
            return CsvReader<T>.FromFile<T>(fileName, log);
        }

        private static string LocalName(string name)
        {
            return name?.Substring(name.IndexOf(':') + 1);
        }

        private static DateTime ReadDate(string value)
        {
            return DateTime.Parse(value.Trim(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The segment or scenario column holds its members as XML; their prefixes are the
        /// taxonomy's.
        /// </summary>
        private T ReadMembers<T>(string xml) where T : Load.Instance.Scenario, new()
        {
            if (string.IsNullOrWhiteSpace(xml))
            {
                return null;
            }
            var declarations = new StringBuilder($" xmlns:xbrldi=\"{XbrldiNs}\"");
            var namespaces = ip.Taxonomy.NamespaceManager;
            foreach (string prefix in namespaces)
            {
                if (!string.IsNullOrEmpty(prefix) && prefix != "xbrldi" && prefix != "xml" && prefix != "xmlns")
                    declarations.Append($" xmlns:{prefix}=\"{namespaces.LookupNamespace(prefix)}\"");
            }
            var root = XElement.Parse($"<members{declarations}>{xml}</members>");
            // The column may hold the segment or scenario element itself or only its members.
            var container = root.Elements().Count() == 1 && (root.Elements().First().Name.LocalName == "segment" || root.Elements().First().Name.LocalName == "scenario")
                ? root.Elements().First()
                : root;
            return XbrlReaderDataLoaderSource.ReadMembers<T>(container);
        }

        private static IXbrlDataLoaderSourceFileRelation Relation(CsvReaderSourceRelation relation)
        {
            return new XbrlDataLoaderSourceFileRelation(relation.FileName, relation.FileDescription, relation.LineNumber);
        }
    }
}
