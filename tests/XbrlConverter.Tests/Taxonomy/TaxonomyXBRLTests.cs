using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using XbrlTaxonomyNet;
using XbrlTaxonomyNet.Dimension;
using XbrlTaxonomyNet.Table;
using XbrlTaxonomyNet.XML.www_xbrl_org_2003_linkbase;
using XbrlTaxonomyNet.XML.xbrl_org_2014_table;
using XPath2ExpressionNet;
using Xunit;
using headerstype = XbrlTaxonomyNet.XML.xbrl_org_2014_table_model.headerstype;

namespace XbrlConverter.Tests.Taxonomy
{
    public class TaxonomyXBRLTests
    {
        private const string Ns = "http://www.example.com/xbrl/test";
        private const string LoansRole = "http://www.example.com/xbrl/test/role/Loans";

        private static TaxonomyXBRL Load(string package = "taxonomy")
        {
            var taxonomy = new TaxonomyXBRL();
            taxonomy.LoadEP(TestData.Path(package), "http://www.example.com/xbrl/test/ep.xsd");
            return taxonomy;
        }

        private static IConcept Concept(ITaxonomyXBRL taxonomy, string name) =>
            taxonomy.GetConceptByQname(new XmlQualifiedName(name, Ns));

        /// <summary>Loads a copy of the test taxonomy after edit has changed the files in its folder www.example.com/xbrl/test.</summary>
        internal static TaxonomyXBRL LoadEdited(Action<string> edit)
        {
            string dir = Directory.CreateTempSubdirectory("taxonomy-").FullName;
            try
            {
                foreach (string file in Directory.GetFiles(TestData.Path("taxonomy"), "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(dir, Path.GetRelativePath(TestData.Path("taxonomy"), file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                edit(Path.Combine(dir, "www.example.com", "xbrl", "test"));
                return Load(dir);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        /// <summary>Loads a copy of the test taxonomy with the given resources and arcs added to its table link.</summary>
        private static TaxonomyXBRL LoadWithTableLinkAdding(string added) => LoadEdited(test =>
            Replace(Path.Combine(test, "ep-tab.xml"), "</table:dimensionRelationshipNode>\n", "</table:dimensionRelationshipNode>\n" + added));

        internal static void Replace(string file, string text, string with)
        {
            string content = File.ReadAllText(file);
            Assert.Contains(text, content);
            File.WriteAllText(file, content.Replace(text, with));
        }

        [Theory]
        [InlineData("taxonomy")]
        [InlineData("taxonomy.zip")]
        public void LoadEP_GivesConceptsLabelsAndLinksByRole(string package)
        {
            var taxonomy = Load(package);

            var assets = Concept(taxonomy, "Assets");
            Assert.Equal(XbrlPeriodTypeEnum.instant, assets.PeriodType);
            Assert.Equal(XbrlBalanceTypeEnum.debit, assets.Balance);
            Assert.Contains(taxonomy.Concepts, c => c.Name == "CounterpartyAxis" && c.TypedDomainRef != null);
            Assert.Equal(new[] { "Активы" }, taxonomy.GetConceptLabelByHref(assets.href));
            Assert.Equal(new[] { "Assets" }, taxonomy.GetConceptLabelByHref(assets.href, "en"));

            var loans = taxonomy.GetTaxonomyLinkByRole(LoansRole);
            Assert.Contains(loans, l => l.link is presentationLink);
            Assert.Contains(loans, l => l.link is definitionLink);
            Assert.Equal(LoansRole, loans[0].Role);
            Assert.Empty(taxonomy.GetTaxonomyLinkByRole("http://www.example.com/xbrl/test/role/None"));
            // The parameter's as="xs:decimal" resolves through the prefixes the loader collected.
            Assert.Equal(new[] { "minRatio", "refPeriodEnd", "refPeriodStart" }, taxonomy.Parameters.Select(p => p.Name.Name).OrderBy(n => n));
        }

        [Fact]
        public void LoadEP_ReadsEveryElementOfALinkbaseWrittenWithoutWhitespace()
        {
            string dir = Directory.CreateTempSubdirectory("taxonomy-").FullName;
            try
            {
                foreach (string file in Directory.GetFiles(TestData.Path("taxonomy"), "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(dir, Path.GetRelativePath(TestData.Path("taxonomy"), file));
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    File.Copy(file, target);
                }
                string labels = Path.Combine(dir, "www.example.com", "xbrl", "test", "ep-lab-en.xml");
                File.WriteAllText(labels, Regex.Replace(File.ReadAllText(labels), @">\s+<", "><"));

                var expected = Load();
                var taxonomy = Load(dir);
                Assert.Equal(expected.Concepts.Select(c => string.Join("|", expected.GetConceptLabelByHref(c.href, "en"))).Order(),
                    taxonomy.Concepts.Select(c => string.Join("|", taxonomy.GetConceptLabelByHref(c.href, "en"))).Order());
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void Dimensions_GiveHypercubeDimensionsMembersAndDefaults()
        {
            var taxonomy = Load();
            var dimensions = taxonomy.Dimensions;

            var primaryItem = dimensions.PrimaryItems.FindPI(Concept(taxonomy, "LoansLineItems")).Single();
            var hypercube = primaryItem.Hypercubes.Single();
            Assert.Equal("LoansHypercube", hypercube.HCConcept.Name);

            var branch = Assert.IsType<HypercubeExplicitDimension>(hypercube.HypercubeDimensions[new XmlQualifiedName("BranchAxis", Ns)]);
            Assert.Equal(new[] { "Branch1", "BranchDomain", "HeadOffice" }, branch.EffectiveMembers.Keys.Select(q => q.Name).Order());
            Assert.Equal(new XmlQualifiedName("BranchDomain", Ns), branch.DefaultMemberQname);
            Assert.IsType<HypercubeTypedDimension>(hypercube.HypercubeDimensions[new XmlQualifiedName("CounterpartyAxis", Ns)]);
        }

        [Fact]
        public void LoadEP_ReadsAnIncludedSchemaAndATypedDomainDeclaredInIt()
        {
            const string counterpartyId = "  <xsd:element name=\"CounterpartyId\" id=\"ex_CounterpartyId\" type=\"xsd:string\"/>\n";
            var taxonomy = LoadEdited(test =>
            {
                File.WriteAllText(Path.Combine(test, "ep-dom.xsd"), "<xsd:schema xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"" + Ns + "\">\n" + counterpartyId + "</xsd:schema>");
                string ep = Path.Combine(test, "ep.xsd");
                Replace(ep, counterpartyId, "");
                Replace(ep, "xbrldt:typedDomainRef=\"#ex_CounterpartyId\"", "xbrldt:typedDomainRef=\"ep-dom.xsd#ex_CounterpartyId\"");
                Replace(ep, "  <xsd:import namespace=\"http://www.xbrl.org/2003/instance\"", "  <xsd:include schemaLocation=\"ep-dom.xsd\"/>\n  <xsd:import namespace=\"http://www.xbrl.org/2003/instance\"");
            });

            var domain = taxonomy.GetElementByHref(Concept(taxonomy, "CounterpartyAxis").TypedDomainRef);
            Assert.Equal("CounterpartyId", Assert.IsAssignableFrom<IConcept>(Assert.Single(domain)).Name);
        }

        [Fact]
        public void Dimensions_TakeAMemberReachedTwiceAndTheClosedValueOfANotAllCube()
        {
            var taxonomy = LoadEdited(test =>
            {
                Replace(Path.Combine(test, "ep.xsd"), "</xsd:schema>",
                    "  <xsd:element name=\"Branch2\" id=\"ex_Branch2\" type=\"nonnum:domainItemType\" substitutionGroup=\"xbrli:item\" abstract=\"true\" nillable=\"true\" xbrli:periodType=\"duration\"/>\n" +
                    "  <xsd:element name=\"BranchHypercube\" id=\"ex_BranchHypercube\" type=\"xbrli:stringItemType\" substitutionGroup=\"xbrldt:hypercubeItem\" abstract=\"true\" nillable=\"true\" xbrli:periodType=\"duration\"/>\n</xsd:schema>");
                string def = Path.Combine(test, "ep-def.xml");
                // Branch1 also under HeadOffice; BranchDomain once more from the Purposes role, where it
                // has Branch2; and a closed notAll cube with the branch axis only.
                Replace(def, "xlink:to=\"LoanPurposes\" order=\"3\"/>", "xlink:to=\"LoanPurposes\" order=\"3\"/>\n" +
                    "<link:loc xlink:type=\"locator\" xlink:href=\"ep.xsd#ex_BranchHypercube\" xlink:label=\"BranchHypercube\"/>\n" +
                    "<link:definitionArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/int/dim/arcrole/domain-member\" xlink:from=\"HeadOffice\" xlink:to=\"Branch1\" order=\"1\"/>\n" +
                    "<link:definitionArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/int/dim/arcrole/dimension-domain\" xlink:from=\"BranchAxis\" xlink:to=\"BranchDomain\" order=\"2\" xbrldt:targetRole=\"http://www.example.com/xbrl/test/role/Purposes\"/>\n" +
                    "<link:definitionArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/int/dim/arcrole/notAll\" xlink:from=\"LoansLineItems\" xlink:to=\"BranchHypercube\" order=\"2\" xbrldt:closed=\"true\" xbrldt:contextElement=\"scenario\"/>\n" +
                    "<link:definitionArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/int/dim/arcrole/hypercube-dimension\" xlink:from=\"BranchHypercube\" xlink:to=\"BranchAxis\" order=\"1\"/>");
                Replace(def, "xlink:to=\"Refinancing\" order=\"3\"/>", "xlink:to=\"Refinancing\" order=\"3\"/>\n" +
                    "<link:loc xlink:type=\"locator\" xlink:href=\"ep.xsd#ex_BranchDomain\" xlink:label=\"BranchDomain\"/>\n" +
                    "<link:loc xlink:type=\"locator\" xlink:href=\"ep.xsd#ex_Branch2\" xlink:label=\"Branch2\"/>\n" +
                    "<link:definitionArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/int/dim/arcrole/domain-member\" xlink:from=\"BranchDomain\" xlink:to=\"Branch2\" order=\"1\"/>");
            });
            var dimensions = taxonomy.Dimensions;

            var hypercube = dimensions.PrimaryItems.FindPI(Concept(taxonomy, "LoansLineItems")).Single().Hypercubes.Single(h => h.HCConcept.Name == "LoansHypercube");
            var branch = Assert.IsType<HypercubeExplicitDimension>(hypercube.HypercubeDimensions[new XmlQualifiedName("BranchAxis", Ns)]);
            Assert.Equal(new[] { "Branch1", "Branch2", "BranchDomain", "HeadOffice" }, branch.EffectiveMembers.Keys.Select(q => q.Name).Order());
            // The closed notAll cube is not satisfied by a fact with a dimension outside it, so it
            // does not exclude the fact.
            var members = new List<DimensionMember>
            {
                new DimensionExplicitMember(new XmlQualifiedName("BranchAxis", Ns), new XmlQualifiedName("Branch1", Ns)),
                new DimensionTypedMember(new XmlQualifiedName("CounterpartyAxis", Ns), "7707083893"),
            };
            Assert.True(dimensions.PrimaryItems.CheckDimensionalyValid(Concept(taxonomy, "LoanAmount"), members));
        }

        private static string[] Labels(headerstype headers, int row) =>
            headers.group[0].header[row].cell.Select(c => c.label[0].Value).ToArray();

        [Fact]
        public void ListTables_AndSModel_GiveTheTableModel()
        {
            var ip = new InformationProvider { Taxonomy = Load() };
            var table = Assert.Single(ip.ListTables);
            Assert.Equal(LoansRole, table.Item1);
            Assert.Equal("Сведения о кредитах", table.Item2);

            var model = new SModel(ip, table.Item1);
            var headers = model.GetTM().tableSet.Single().table.Single().Items.Cast<headerstype>().ToDictionary(h => h.axis);
            // x: the rule node over the concepts of the concept relationship node
            Assert.Equal(new[] { "Кредиты" }, Labels(headers[axistype.x], 0));
            Assert.Equal(new[] { "Сумма кредита", "Валюта кредита", "Цели финансирования" }, Labels(headers[axistype.x], 1));
            Assert.Equal("concept", headers[axistype.x].group[0].header[1].cell[0].constraint.Single().aspect);
            // y: the open typed dimension, with the value the provider offers
            Assert.Equal(Ns + ":CounterpartyAxis", headers[axistype.y].childNodeOpenAspectName);
            Assert.Equal(Ns + ":CounterpartyAxis", model.GetListOpenAspectNodes(Axis.YAxis).Keys.Single().AspectName);
            // z: the dimension relationship node, the domain and its members side by side, one slice each
            Assert.Equal(new[] { "Все подразделения", "Головной офис", "Филиал 1" }, Labels(headers[axistype.z], 0));
            Assert.Equal(Ns + ":HeadOffice", headers[axistype.z].group[0].header[0].cell[1].constraint.Single().value.Any[0].Value);

            Assert.Equal(new[] { axistype.y }, model.GetTM(p => p == Axis.y).tableSet[0].table[0].Items.Cast<headerstype>().Select(h => h.axis).Order());
        }

        [Fact]
        public void SModel_GivesEveryRowOfAnAxisWithThreeBreakdownsTheSameWidth()
        {
            string breakdowns = "";
            foreach (string n in new[] { "2", "3" })
            {
                breakdowns += $"<table:tableBreakdownArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/arcrole/2014/table-breakdown\" xlink:from=\"tab_Loans\" xlink:to=\"brk_x{n}\" axis=\"x\" order=\"{n}\"/>\n" +
                    $"<table:breakdown xlink:type=\"resource\" xlink:label=\"brk_x{n}\" id=\"brk_x{n}\" parentChildOrder=\"parent-first\"/>\n" +
                    $"<table:breakdownTreeArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/arcrole/2014/breakdown-tree\" xlink:from=\"brk_x{n}\" xlink:to=\"x{n}_branches\" order=\"1\"/>\n" +
                    $"<table:dimensionRelationshipNode xlink:type=\"resource\" xlink:label=\"x{n}_branches\" id=\"x{n}_branches\"><table:relationshipSource>ex:BranchDomain</table:relationshipSource>" +
                    "<table:linkrole>http://www.example.com/xbrl/test/role/Loans</table:linkrole><table:formulaAxis>child</table:formulaAxis><table:dimension>ex:BranchAxis</table:dimension></table:dimensionRelationshipNode>\n";
            }
            var taxonomy = LoadWithTableLinkAdding(breakdowns);
            var ip = new InformationProvider { Taxonomy = taxonomy };

            var x = new SModel(ip, LoansRole).GetTM(p => p == Axis.x).tableSet[0].table[0].Items.Cast<headerstype>().Single();
            // three concepts, then two branches under each, then two branches under each of those
            Assert.Equal(new[] { 12, 12, 12, 12 }, x.group[0].header.Select(h => h.cell.Sum(c => int.TryParse(c.span, out int span) ? span : 1)));
        }

        [Fact]
        public void ExplicitDimensionFilter_TakesTheStartMemberOnlyOnTheChildOrSelfAxis()
        {
            string filters = "";
            foreach (string axis in new[] { "child", "child-or-self" })
            {
                filters += $"<df:explicitDimension xmlns:df=\"http://xbrl.org/2008/filter/dimension\" xlink:type=\"resource\" xlink:label=\"flt_{axis}\" id=\"flt_{axis}\">" +
                    "<df:dimension><df:qname>ex:BranchAxis</df:qname></df:dimension><df:member><df:qname>ex:BranchDomain</df:qname>" +
                    $"<df:linkrole>{LoansRole}</df:linkrole><df:arcrole>http://xbrl.org/int/dim/arcrole/domain-member</df:arcrole><df:axis>{axis}</df:axis></df:member></df:explicitDimension>\n";
            }
            var taxonomy = LoadWithTableLinkAdding(filters);
            var ip = new InformationProvider { Taxonomy = taxonomy };
            bool[] Check(string filter) => new[] { "BranchDomain", "HeadOffice" }.Select(member =>
                taxonomy.Links.SelectMany(l => taxonomy.GetElementByLabel(l, filter)).OfType<XbrlTaxonomyNet.Filters.ExplicitDimensionFilter>().Single()
                    .CheckAspect(new XbrlTaxonomyNet.Aspect.AspectExplicitDimension(ip, new XmlQualifiedName("BranchAxis", Ns), false, new XmlQualifiedName(member, Ns), null))).ToArray();

            Assert.Equal(new[] { false, true }, Check("flt_child"));
            Assert.Equal(new[] { true, true }, Check("flt_child-or-self"));
        }

        [Fact]
        public void ExplicitDimensionAspectWithoutMember_GivesTheDimensionLabelsAndNoValue()
        {
            var ip = new InformationProvider { Taxonomy = Load() };
            var aspect = XbrlTaxonomyNet.Aspect.AspectDimension.Create(ip,
                new XbrlTaxonomyNet.XML.xbrl_org_2008_formula.explicitDimension { dimension = new XmlQualifiedName("BranchAxis", Ns) });

            Assert.Equal(new[] { "Подразделение" }, aspect.Labels);
            Assert.Null(aspect.Value);
        }

        [Fact]
        public void Parameter_IsEvaluatedFromSelect()
        {
            var taxonomy = Load();
            var ip = new InformationProvider { Taxonomy = taxonomy };
            var minRatio = taxonomy.GetParameterByQname(new XmlQualifiedName("minRatio"));

            Assert.Equal(0.08m, minRatio.GetValue(ip).GetResult<decimal>());
            Assert.Equal("0.16", ip.EvaluateExpression("$minRatio * 2"));
            minRatio.SetValue(new XPath2Value(0.01m), ip);
            Assert.Equal(0.01m, minRatio.GetValue(ip).GetResult<decimal>());
            ip.RefreshParameters();
            Assert.Equal(0.08m, minRatio.GetValue(ip).GetResult<decimal>());
        }
    }
}
