using System;
using System.IO;
using System.Linq;
using TaxonomyReader;
using Xunit;

namespace XbrlConverter.Tests.TaxonomyReader
{
    public class TaxonomyLoaderTests : IDisposable
    {
        private const string EntryPoint = "http://www.example.com/xbrl/test/ep.xsd";
        private readonly string _work = Directory.CreateTempSubdirectory("taxonomyreader-").FullName;

        // tests/data/taxonomy is the version folder "taxonomy" of the taxonomies folder "data"
        private TaxonomyLoader CreateLoader() =>
            new TaxonomyLoader(Path.Combine(_work, "download"), Path.Combine(_work, "Serialized"), null,
                "taxonomy", "data", "\\META-INF\\catalog.xml", Path.GetDirectoryName(TestData.Root));

        public void Dispose() => Directory.Delete(_work, true);

        [Fact]
        public void LoadEntireTaxonomy_GivesElementsLabelsTreesAndHypercube()
        {
            XsdBO xsd = CreateLoader().LoadEntireTaxonomy(EntryPoint, true, null);

            Assert.Equal("http://www.example.com/xbrl/test", xsd.TargetNamespace);
            ElementBO assets = xsd.GetElementsByName("Assets").Single();
            Assert.Equal((XsdType.Monetary, XsdPeriodType.instant, XsdBalance.debit, XsdSubstitutionGroup.Item),
                (assets.Type, assets.PeriodType, assets.Balance, assets.SubstitutionGroup));
            Assert.Equal((XsdType.String, XsdPeriodType.duration), (xsd.GetElementsByName("OrganizationName")[0].Type, xsd.GetElementsByName("OrganizationName")[0].PeriodType));
            Assert.Equal(XsdType.Date, xsd.GetElementsByName("ReportDate")[0].Type);
            Assert.Equal("http://www.example.com/xbrl/test/role/Currencies", xsd.GetElementsByName("LoanCurrency")[0].EnumRole);
            ElementBO typedAxis = xsd.GetElementsById("ex_CounterpartyAxis").Single();
            Assert.Equal((XsdSubstitutionGroup.DimensionItem, "#ex_CounterpartyId"), (typedAxis.SubstitutionGroup, typedAxis.TypedDomainRef));
            // the standard schemas are skipped, the DTR and enumeration schemas come from the local copies
            Assert.Equal(new[] { "extensible-enumerations-2.0.xsd", "extensible-enumerations.xsd", "nonNumeric-2009-12-16.xsd" }, xsd.ImportedXsds.Select(i => i.XsdName).OrderBy(n => n));

            var labels = xsd.GetLabelsByHref("ep.xsd#ex_assets");
            Assert.Equal(new[] { "en:Assets", "ru:Активы" }, labels.Select(l => l.Language + ":" + l.Label).OrderBy(l => l));

            PresentationLinkBO general = xsd.PresLink.Single().PresentationLinks.Single(l => l.ExtendedLinkRole.EndsWith("/General"));
            PresentationBO root = general.Presentations.Single();
            Assert.Equal("ep.xsd#ex_GeneralAbstract", root.Href);
            Assert.Equal(new[] { "OrganizationName", "ReportDate", "Assets", "Liabilities", "CapitalRatio" }, root.Children.Select(c => c.Href.Split('_')[1]));

            DefinitionLinkBO loans = xsd.DefLink.Single().DefintionLinks.Single(l => l.ExtendedLinkRole.EndsWith("/Loans"));
            HyperCubeBO cube = loans.HyperCubes.Single();
            Assert.Equal(("ep.xsd#ex_LoansHypercube", ArcRole.all, ContextElement.scenario), (cube.Hypercube_Href, cube.ArcRole, cube.ContextElement));
            Assert.Equal(new[] { "LoanAmount", "LoanCurrency", "LoanPurposes" }, cube.HycPrimElement.Children.Select(c => c.Href.Split('_')[1]));
            Assert.Equal(new[] { "ep.xsd#ex_BranchAxis", "ep.xsd#ex_CounterpartyAxis" }, cube.Dimensions.Select(d => d.Href).OrderBy(h => h));
            HycDomain branches = cube.Dimensions.Single(d => d.Href.EndsWith("BranchAxis")).Domains.Single();
            Assert.Equal("ep.xsd#ex_BranchDomain", branches.Href);
            Assert.Equal(new[] { "ep.xsd#ex_HeadOffice", "ep.xsd#ex_Branch1" }, branches.ChildDomains.Select(d => d.Href));
            Assert.Equal("ep.xsd#ex_BranchAxis", loans.DefaultDimensions.Single().Href);
        }

        [Fact]
        public void SerializeThenDeserialize_GivesBackTheSameTaxonomy()
        {
            XsdBO xsd = CreateLoader().LoadEntireTaxonomy(EntryPoint, true, null);
            string partPath = Path.DirectorySeparatorChar + Path.Combine("data", "taxonomy") + Path.DirectorySeparatorChar;

            new SerializeDeserialize().Serialize(xsd.ActualSchemaPath + "Copy", xsd, partPath);
            // a new instance reads the index of cached files back from disk
            var back = (XsdBO)new SerializeDeserialize().Deserialize(xsd.ActualSchemaPath + "Copy", partPath);

            Assert.Equal(xsd.Elements.Select(e => (e.Href, e.Type, e.PeriodType)), back.Elements.Select(e => (e.Href, e.Type, e.PeriodType)));
            Assert.Equal("Активы", back.GetLabelsByHref("ep.xsd#ex_assets").Single(l => l.Language == "ru").Label);
            Assert.Equal(2, back.DefLink.Single().DefintionLinks.Single(l => l.ExtendedLinkRole.EndsWith("/Loans")).HyperCubes.Single().Dimensions.Count);
            Assert.Equal(xsd.ImportedXsds.Count, back.ImportedXsds.Count);
        }

        [Fact]
        public void AddressOutsideTheCatalog_IsRefusedWithoutGoingOnline()
        {
            var ex = Assert.Throws<XbrlTaxonomyReaderException>(() => CreateLoader().LoadEntireTaxonomy("http://www.other.org/ep.xsd", true, null));
            Assert.Contains("http://www.other.org/ep.xsd", ex.Message);
        }
    }
}
