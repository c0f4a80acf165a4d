using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using XbrlAssertionNet.Facade;
using XbrlAssertionNet.Filters;
using XbrlAssertionNet.Instance;
using XbrlAssertionNet.Log;
using XbrlTaxonomyNet;
using XPath2ExpressionNet;
using Xunit;

namespace XbrlConverter.Tests.Assertion
{
    public class AssertionEvaluatorTests
    {
        private static readonly Lazy<TaxonomyXBRL> Taxonomy = new Lazy<TaxonomyXBRL>(() =>
        {
            var taxonomy = new TaxonomyXBRL();
            taxonomy.LoadEP(TestData.Path("taxonomy"), "http://www.example.com/xbrl/test/ep.xsd");
            return taxonomy;
        });

        private static Dictionary<string, AssertionEvaluationResult> Evaluate(Func<AssertionEvaluator.AssertionEvaluatorBuilder, AssertionEvaluator.AssertionEvaluatorBuilder> setup, string report = null)
        {
            var results = new ConcurrentBag<AssertionEvaluationResult>();
            setup(AssertionEvaluator.Create(Taxonomy.Value, report ?? TestData.Path("report.xbrl"))).Evaluate(results.Add);
            return results.ToDictionary(r => r.VariableSetAssertionId);
        }

        [Fact]
        public void Evaluate_ReportsEveryAssertionWithItsOutcome()
        {
            int total = 0, started = 0, finished = 0, done = 0;
            var results = Evaluate(b => b
                .WithTimeout(-1)
                .WithBeforeStartAssertionsEvaluationAction(p => total = p.Count)
                .WithBeforeAssertionEvaluationAction(p => Interlocked.Increment(ref started))
                .WithAfterAssertionEvaluationAction(p => Interlocked.Increment(ref finished))
                .WithAfterFinishAssertionsEvaluationAction(p => done++));

            Assert.Equal((3, 3, 3, 1), (total, started, finished, done));
            Assert.Equal(EvaluationResultEnum.Satisfied, results["va_assets"].EvaluationResult);
            Assert.Equal(EvaluationResultEnum.Satisfied, results["ea_name"].EvaluationResult);

            var failed = results["va_ratio"];
            Assert.Equal(EvaluationResultEnum.NotSatsified, failed.EvaluationResult);
            Assert.Equal(SeverityEnum.ERROR, failed.SeverityId);
            var message = Assert.Single(failed.Messages);
            Assert.StartsWith("Норматив достаточности капитала", message.TaxonomyMessageString);
            Assert.EndsWith("ниже минимального значения 0.08", message.TaxonomyMessageString);
            Assert.Equal(("http://www.xbrl.org/2010/role/message", "ru"), (message.MessageRoleString, message.Lang));
            var ratio = failed.Variables.Single(v => v.VariableName == "CapitalRatio");
            Assert.Equal(("CapitalRatio", "c_inst", "0.05", "pure"), (ratio.Concept.ConceptName, ratio.Context.ContextRef, ratio.Value, ratio.UnitName));
        }

        [Fact]
        public void Evaluate_ParameterValueAndFilterApply()
        {
            var results = Evaluate(b => b
                .WithAssertionFilter(p => p.Id == "va_ratio")
                .WithParameterValues(new Dictionary<XmlQualifiedName, XPath2Value> { [new XmlQualifiedName("minRatio")] = new XPath2Value("0.01") }));

            Assert.Equal("va_ratio", Assert.Single(results).Key);
            Assert.Equal(EvaluationResultEnum.Satisfied, results["va_ratio"].EvaluationResult);
        }

        [Fact]
        public void Evaluate_MissingFactFailsExistenceAssertion()
        {
            var report = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xbrl");
            File.WriteAllLines(report, File.ReadAllLines(TestData.Path("report.xbrl")).Where(l => !l.Contains("<ex:OrganizationName")));
            try
            {
                var result = Evaluate(b => b.WithAssertionFilter(p => p.Id == "ea_name"), report)["ea_name"];

                Assert.Equal(EvaluationResultEnum.NotSatsified, result.EvaluationResult);
                Assert.Equal("Не указано наименование организации", Assert.Single(result.Messages).TaxonomyMessageString);
            }
            finally
            {
                File.Delete(report);
            }
        }

        [Fact]
        public void Evaluate_UnsatisfiedAssertionWithoutSeverityIsAnError()
        {
            var report = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xbrl");
            File.WriteAllText(report, File.ReadAllText(TestData.Path("report.xbrl")).Replace(">600000<", ">2000000<"));
            try
            {
                var result = Evaluate(b => b.WithAssertionFilter(p => p.Id == "va_assets"), report)["va_assets"];

                Assert.Equal(EvaluationResultEnum.NotSatsified, result.EvaluationResult);
                Assert.Equal(SeverityEnum.ERROR, result.SeverityId);
            }
            finally
            {
                File.Delete(report);
            }
        }

        [Theory]
        [InlineData("sibling", "CapitalRatio Liabilities OrganizationName ReportDate")]
        [InlineData("sibling-or-self", "Assets CapitalRatio Liabilities OrganizationName ReportDate")]
        [InlineData("sibling-or-descendant", "CapitalRatio Liabilities OrganizationName ReportDate")]
        [InlineData("parent", "GeneralAbstract")]
        [InlineData("ancestor-or-self", "Assets GeneralAbstract")]
        public void ConceptRelationFilter_TakesTheConceptsOnTheAxisFromAssets(string axis, string expected)
        {
            var taxonomy = XbrlConverter.Tests.Taxonomy.TaxonomyXBRLTests.LoadEdited(test => XbrlConverter.Tests.Taxonomy.TaxonomyXBRLTests.Replace(
                Path.Combine(test, "ep-for.xml"), "  </gen:link>", "<variable:factVariable xlink:type=\"resource\" xlink:label=\"v_rel\" id=\"v_rel\" bindAsSequence=\"false\"/>\n" +
                "<crf:conceptRelation xmlns:crf=\"http://xbrl.org/2010/filter/concept-relation\" xlink:type=\"resource\" xlink:label=\"f_rel\" id=\"f_rel\"><crf:qname>ex:Assets</crf:qname>" +
                "<crf:linkrole>http://www.example.com/xbrl/test/role/General</crf:linkrole><crf:linkname>link:presentationLink</crf:linkname>" +
                $"<crf:arcrole>http://www.xbrl.org/2003/arcrole/parent-child</crf:arcrole><crf:arcname>link:presentationArc</crf:arcname><crf:axis>{axis}</crf:axis></crf:conceptRelation>\n" +
                "<variable:variableFilterArc xlink:type=\"arc\" xlink:arcrole=\"http://xbrl.org/arcrole/2008/variable-filter\" xlink:from=\"v_rel\" xlink:to=\"f_rel\" complement=\"false\" cover=\"true\"/>\n  </gen:link>"));
            var link = taxonomy.Links.Single(l => taxonomy.GetElementByLabelInsideLink(l, "f_rel").Any());
            var filter = (ConceptRelationFilter)Filter.CreateFilter(taxonomy, (Resource)taxonomy.GetElementByLabelInsideLink(link, "f_rel").Single(),
                taxonomy.GetArcByStartLabel(link, "v_rel").Single(), link, null);

            filter.EvaluateFilter(null, new List<IFactItem>());
            Assert.Equal(expected.Split(' '), filter.ConceptQnames.Select(q => q.Name).Order());
        }

        [Fact]
        public void Evaluate_CancelledStops()
        {
            var cancellation = new CancellationTokenSource();
            var results = new ConcurrentBag<AssertionEvaluationResult>();
            var finished = false;

            Assert.ThrowsAny<OperationCanceledException>(() => AssertionEvaluator.Create(Taxonomy.Value, TestData.Path("report.xbrl"))
                .WithCancellationToken(cancellation)
                .WithBeforeStartAssertionsEvaluationAction(_ => cancellation.Cancel())
                .WithAfterFinishAssertionsEvaluationAction(_ => finished = true)
                .Evaluate(results.Add));
            Assert.False(finished);
            Assert.Empty(results);
        }
    }
}
