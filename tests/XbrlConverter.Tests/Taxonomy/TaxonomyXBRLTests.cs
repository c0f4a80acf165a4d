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
