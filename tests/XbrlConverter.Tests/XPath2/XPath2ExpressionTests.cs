using System.Xml;
using Saxon.Api;
using XPath2ExpressionNet;
using Xunit;

namespace XbrlConverter.Tests.XPath2
{
    public class XPath2ExpressionTests
    {
        private readonly XPath2ExpressionFactory _factory = new XPath2ExpressionFactory(XPath2Processor.Instance.Processor);
        private readonly IExpressionContext _report;

        public XPath2ExpressionTests()
        {
            var namespaces = new XmlNamespaceManager(new NameTable());
            namespaces.AddNamespace("ex", "http://www.example.com/xbrl/test");
            _factory.Namespaces = namespaces;
            var report = new XmlDocument();
            report.Load(TestData.Path("report.xbrl"));
            _report = new XPath2ExpressionContextFactory(null).GetExpressionContext(report);
        }

        private XPath2Value Evaluate(string expression) =>
            _factory.GetExpression(expression, "").EvaluateExpression(_report);

        [Fact]
        public void XfiFunctionsOnFacts()
        {
            Assert.Equal("2025-12-31", Evaluate("string(xfi:period(//ex:Assets)/xbrli:instant)").GetString());
            Assert.Equal("c_typed", Evaluate("string(xfi:context(//ex:LoanAmount[@id='f_loan1'])/@id)").GetString());
            Assert.True(Evaluate("xfi:is-instant-period(xfi:period(//ex:Assets))").GetResult<bool>());
            Assert.True(Evaluate("xfi:s-equal(//ex:Assets, //ex:Assets)").GetResult<bool>());
            Assert.True(Evaluate("xfi:u-equal(//ex:Assets, //ex:Liabilities)").GetResult<bool>());
            Assert.True(Evaluate("xfi:s-equal((//ex:Assets, //ex:Liabilities), (//ex:Assets, //ex:Liabilities))").GetResult<bool>());
            Assert.False(Evaluate("xfi:s-equal((//ex:Assets, //ex:Liabilities), (//ex:Liabilities, //ex:Assets))").GetResult<bool>());
            Assert.True(Evaluate("xfi:s-equal(xfi:period(//ex:Assets), xfi:period(//ex:Liabilities))").GetResult<bool>());
            Assert.Equal("9", Evaluate("string(count(xfi:items-in-instance(/xbrli:xbrl)))").GetString());
        }

        [Fact]
        public void FactDimensionSEqual2WithMissingArgumentsGivesFalse()
        {
            Assert.True(Evaluate("xfi:fact-dimension-s-equal2(//ex:LoanAmount[@id='f_loan2'], //ex:LoanAmount[@id='f_loan2'], xs:QName('ex:BranchAxis'))").GetResult<bool>());
            Assert.False(Evaluate("xfi:fact-dimension-s-equal2(//ex:LoanAmount[@id='f_loan2'])").GetResult<bool>());
            Assert.False(Evaluate("xfi:fact-dimension-s-equal2(//ex:LoanAmount[@id='f_loan2'], (), xs:QName('ex:BranchAxis'))").GetResult<bool>());
            Assert.False(Evaluate("xfi:fact-dimension-s-equal2(//ex:LoanAmount[@id='f_loan2'], //ex:LoanAmount[@id='f_loan2'], ())").GetResult<bool>());
        }

        [Fact]
        public void PrecisionIsInferredFromDecimals()
        {
            Assert.Equal("7", Evaluate("string(xfi:precision(//ex:Assets))").GetString());
        }

        [Fact]
        public void PrecisionComparesAsAnInteger()
        {
            Assert.True(Evaluate("xfi:precision(//ex:Assets) lt 10").GetResult<bool>());
        }

        [Fact]
        public void UnsuppliedVariableIsRetriedAsEmptyString()
        {
            Assert.Equal("v=", Evaluate("concat('v=', $missing)").GetString());
            Assert.Throws<DynamicError>(() => Evaluate("$missing + 1"));
        }

        [Fact]
        public void DateWithOneDigitMonthIsRepaired()
        {
            Assert.Equal("2020-01-05", Evaluate("xs:date('2020-1-5')").GetString());
            Assert.True(Evaluate("xs:date('2020-1-5') lt xs:date('2020-01-06')").GetResult<bool>());
            Assert.True(Evaluate("xs:date('2025-1-5') lt xs:date(xfi:period(//ex:Assets)/xbrli:instant)").GetResult<bool>());
        }

        [Fact]
        public void PeriodEndOfADateIsMidnightAfterThatDay()
        {
            Assert.Equal("2026-01-01T00:00:00", Evaluate("string(xfi:period-end(xfi:period(//ex:OrganizationName)))").GetString());
        }

        [Fact]
        public void UnitsWithTheSameMeasuresAreUEqualWhateverTheirIds()
        {
            var report = new XmlDocument();
            report.LoadXml("<xbrli:xbrl xmlns:xbrli='http://www.xbrl.org/2003/instance' xmlns:iso4217='http://www.xbrl.org/2003/iso4217' xmlns:ex='http://www.example.com/xbrl/test'>" +
                "<xbrli:unit id='u1'><xbrli:measure>iso4217:RUB</xbrli:measure></xbrli:unit><xbrli:unit id='u2'><xbrli:measure>iso4217:RUB</xbrli:measure></xbrli:unit>" +
                "<ex:Assets contextRef='c' unitRef='u1'>1</ex:Assets><ex:Liabilities contextRef='c' unitRef='u2'>2</ex:Liabilities></xbrli:xbrl>");
            IExpressionContext context = new XPath2ExpressionContextFactory(null).GetExpressionContext(report);
            Assert.True(_factory.GetExpression("xfi:u-equal(//ex:Assets, //ex:Liabilities)", "").EvaluateExpression(context).GetResult<bool>());
        }
    }
}
