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
        public void UnsuppliedVariableIsRetriedAsEmptyString()
        {
            Assert.Equal("v=", Evaluate("concat('v=', $missing)").GetString());
            Assert.Throws<DynamicError>(() => Evaluate("$missing + 1"));
        }

        [Fact]
        public void DateWithOneDigitMonthIsRepaired()
        {
            Assert.Equal("2020-01-05", Evaluate("xs:date('2020-1-5')").GetString());
        }
    }
}
