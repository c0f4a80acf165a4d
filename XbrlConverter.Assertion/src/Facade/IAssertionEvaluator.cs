/*
 * Contract for running XBRL assertions, either over input already loaded or from an entry point
 * file and an instance file, each run returning a list of results. It also carries run settings:
 * address mapping, a nullable timeout, a cancellation source, a URL resolver and an evaluation
 * event. It has separate readers for the taxonomy set and the instance, plus Clear.
 */
using System.Collections.Generic;
using System.Threading;
using System.Xml;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;
using XbrlConverter.Assertion.Utilities;

namespace XbrlConverter.Assertion.Facade
{
    public interface IAssertionEvaluator
    {
        List<AssertionEvaluationResult> EvaluateAssertions();
        List<AssertionEvaluationResult> EvaluateAssertions(string dtsEntryPointFileName, string instanceFileName, ITaxonomyInfo taxonomyInfo = null);

        IAddressChanger AddressChanger { get; set; }
        int? TimeoutMin { get; set; }
        CancellationTokenSource CurrentAsyncOperationCancellationTokenSource { get; set; }
        XmlUrlResolver UrlResolver { get; }

        event AssertionEvaluator.EvaluateAssertionDelegate OnEvaluateAssertion;
        void Clear();
        void OperationStartHandler(string message);
        IDts ReadDts(string fileName, ITaxonomyInfo taxonomyInfo = null);
        IInstance ReadInstance(string fileName);
    }
}
