/*
 * Declares the entry point that reads a DTS from an entry-point file and an instance document,
 * then evaluates their assertions into a list of results. It also carries a URL resolver, an
 * address changer for HTTP references, a cancellation token source for the running operation, and
 * an OnEvaluateAssertion event.
 */
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Formula;
using XBRLConverter.Assertion.Formula.Filters;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Facade {
    public interface IAssertionEvaluator {
        IAddressChanger AddressChanger { get; set; }
        CancellationTokenSource CurrentAsyncOperationCancellationTokenSource { get; set; }
        XmlUrlResolver UrlResolver { get; }
        event AssertionEvaluator.EvaluateAssertionDelegate OnEvaluateAssertion;

        void Clear();
        List<AssertionEvaluationResult> EvaluateAssertions();
        List<AssertionEvaluationResult> EvaluateAssertions(string dtsEntryPointFileName, string instanceFileName, ITaxonomyInfo taxonomyInfo = null);
        void OperationStartHandler(string message);
        IDts ReadDts(string fileName, ITaxonomyInfo taxonomyInfo = null);
        IInstance ReadInstance(string fileName);
    }
}
