using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Xunit;
using Context = XbrlConverter.Instance.Context;
using Entity = XbrlConverter.Instance.Entity;
using Period = XbrlConverter.Instance.Period;
using Scenario = XbrlConverter.Instance.Scenario;
using Unit = XbrlConverter.Instance.Unit;
using XbrlInstance = XbrlConverter.Instance.Instance;

namespace XbrlConverter.Tests.Instance
{
    public class InstanceTests
    {
        private const string Ex = "http://www.example.com/xbrl/test";
        private static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";

        private static XbrlInstance Report() => XbrlInstance.FromFile(TestData.Path("report.xbrl"), false);

        private static string Write(XbrlInstance instance)
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            instance.ToFile(path);
            return path;
        }

        [Fact]
        public void Report_WrittenAndReadAgain_KeepsContextsUnitsFactsAndFootnotes()
        {
            XbrlInstance again = XbrlInstance.FromFile(Write(Report()), false);

            Assert.Equal(new[] { "c_dur", "c_inst", "c_typed", "c_branch_typed" }, again.Contexts.Select(c => c.Id));
            Assert.Equal(new DateTime(2025, 12, 31), again.Contexts["c_inst"].Period.Instant);
            Assert.Equal(new DateTime(2025, 1, 1), again.Contexts["c_dur"].Period.StartDate);
            Assert.Equal(new[] { "RUB:iso4217:RUB", "pure:xbrli:pure" }, again.Units.Select(u => u.Id + ":" + u.Measure));
            Assert.Equal(9, again.Facts.Count);
            var assets = again.GetFactByQName(new XmlQualifiedName("Assets", Ex), "c_inst").Single();
            Assert.Equal(("1000000", "0", "RUB", "ex:Assets"), (assets.Value, assets.Decimals, assets.Unit.Id, assets.Metric.Name));
            Assert.Equal("ООО «Тест»", again.Facts.Single(f => f.Id == "f_name").Value);
            Assert.Equal("http://www.example.com/xbrl/test/ep.xsd", again.SchemaReference.Value);

            var note = again.FootNoteLink.FootNotes.Single();
            Assert.Equal(("Без учета резервов", "ru"), (note.Value, note.Lang));
            Assert.Equal("fact_assets", assets.Locator.Label);
            Assert.Single(again.FootNoteLink.FootNoteArcs, a => a.FromLabel == "fact_assets" && a.ToLabel == note.Label);
        }

        [Fact]
        public void AddFact_WithContextAndUnitEqualToExisting_ReusesThem()
        {
            XbrlInstance instance = Report();
            // Built as a table cell builds it: a new context object with the same content as c_inst.
            Context candidate = new Context { Entity = new Entity("http://www.cbr.ru", "1027700000001"), Period = new Period(new DateTime(2025, 12, 31)) };
            Assert.Same(instance.Contexts["c_inst"], instance.Contexts.GetExisting(candidate));

            var fact = instance.AddFact(instance.Contexts.Add(candidate), "ex:Equity", "iso4217:RUB", "0", null, "400000", null);

            Assert.Equal(("c_inst", "RUB"), (fact.Context.Id, fact.Unit.Id));
            Assert.Same(fact, instance.GetFactByQName(new XmlQualifiedName("Equity", Ex), "c_inst").Single());
            XElement written = XElement.Load(Write(instance));
            Assert.Equal(4, written.Elements(Xbrli + "context").Count());
            Assert.Equal(2, written.Elements(Xbrli + "unit").Count());
            Assert.Equal("c_inst", (string)written.Element(XNamespace.Get(Ex) + "Equity").Attribute("contextRef"));
        }

        [Fact]
        public void AddFact_WithNewMeasure_TakesTheUnitTheOwnerAddsOnNewUnitAdded()
        {
            XbrlInstance instance = Report();
            instance.Facts.NewUnitAdded += measure => instance.Units.Add(new Unit("USD", measure));

            var fact = instance.AddFact(instance.Contexts["c_inst"], "ex:Assets", "iso4217:USD", "0", null, "5", null);

            Assert.Equal("USD", fact.Unit.Id);
            Assert.Equal(3, instance.Units.Count);
        }

        [Fact]
        public void GetFactByQName_AfterAFactMovesToAnotherContextAndIsRemoved_FindsItWhereItIs()
        {
            XbrlInstance instance = Report();
            XmlQualifiedName amount = new XmlQualifiedName("LoanAmount", Ex);
            var loan1 = instance.GetFactByQName(amount, "c_typed").Single();

            loan1.Context = instance.Contexts["c_branch_typed"];

            Assert.Empty(instance.GetFactByQName(amount, "c_typed"));
            Assert.Equal(new[] { "f_loan1", "f_loan2" }, instance.GetFactByQName(amount, "c_branch_typed").Select(f => f.Id));
            instance.Facts.RemoveAt(instance.Facts.IndexOf(loan1));
            Assert.Equal("f_loan2", instance.GetFactByQName(amount, "c_branch_typed").Single().Id);
        }

        [Fact]
        public void ExplicitAndTypedMembers_SurviveTheRoundTrip()
        {
            XbrlInstance instance = new XbrlInstance { Entity = new Entity("http://www.cbr.ru", "1") };
            Scenario scenario = new Scenario(instance);
            scenario.AddExplicitMember("ex:BranchAxis", "ex:Branch2", Ex, Ex);
            scenario.AddTypedMember("ex:CounterpartyAxis", "ex:CounterpartyId", "7703", Ex, Ex);
            Context context = instance.Contexts.Add(new Context { Period = new Period(new DateTime(2025, 1, 1), new DateTime(2025, 12, 31)), Scenario = scenario });

            Context read = XbrlInstance.FromFile(Write(instance), false).Contexts.Single();

            Assert.Equal(context, read);
            var explicitMember = read.Scenario.ExplicitMembers.Single();
            Assert.Equal(new XmlQualifiedName("ex:BranchAxis", Ex), explicitMember.Dimension);
            Assert.Equal(new XmlQualifiedName("ex:Branch2", Ex), explicitMember.Value);
            var typedMember = read.Scenario.TypedMembers.Single();
            Assert.Equal((new XmlQualifiedName("ex:CounterpartyAxis", Ex), new XmlQualifiedName("ex:CounterpartyId", Ex), "7703"),
                (typedMember.Dimension, typedMember.Domain, typedMember.Value));
        }

        [Fact]
        public void UpdateDictContext_AfterTypedMemberRenamed_FindsTheContextByItsNewContent()
        {
            XbrlInstance instance = Report();
            Context typed = instance.Contexts["c_typed"];
            typed.Scenario.TypedMembers.Single().Value = "9999";
            instance.Contexts.UpdateDictContext(typed);

            Scenario scenario = new Scenario(instance);
            scenario.AddTypedMember("ex:CounterpartyAxis", "ex:CounterpartyId", "9999", Ex, Ex);
            Context candidate = new Context { Entity = new Entity("http://www.cbr.ru", "1027700000001"), Period = new Period(new DateTime(2025, 12, 31)), Scenario = scenario };

            Assert.Same(typed, instance.Contexts.GetExisting(candidate));
        }

        [Fact]
        public void Add_WithTakenId_GetsANewOne_AndARemovedContextsIdIsFreeAgain()
        {
            XbrlInstance instance = Report();
            Context inst = instance.Contexts["c_inst"];
            Context earlier = instance.Contexts.Add(new Context { Id = "c_inst", Period = new Period(new DateTime(2024, 12, 31)) });

            Assert.NotEqual("c_inst", earlier.Id);
            Assert.Same(inst, instance.Contexts["c_inst"]);
            Assert.Same(earlier, instance.Contexts[earlier.Id]);

            Assert.True(instance.Contexts.Remove(inst));
            Assert.Null(instance.Contexts["c_inst"]);
            Assert.Equal("c_inst", instance.Contexts.Add(new Context { Id = "c_inst", Period = new Period(new DateTime(2023, 12, 31)) }).Id);
        }

        [Fact]
        public void FromFile_NotAnXbrlInstance_ThrowsXmlException()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            File.WriteAllText(path, "<html><body/></html>");

            Assert.Throws<XmlException>(() => XbrlInstance.FromFile(path, false));
        }
    }
}
