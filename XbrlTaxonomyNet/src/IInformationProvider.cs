/*
 * Gives aspects access to the taxonomy, expression evaluation, open-aspect lookup and Saxon XPath
 * processing over an instance document.
 */
using System.Collections.Generic;
using Saxon.Api;
using XPath2ExpressionNet;
using XbrlTaxonomyNet.Table;

namespace XbrlTaxonomyNet
{
	public interface IInformationProvider
	{
		ITaxonomyXBRL Taxonomy { get; }

		/// <summary>
		/// MultiplyByAspect evaluates unit measures through this.
		/// </summary>
		string EvaluateExpression(string expression);

		List<TupleOpenAspectNode> GetOpenAspects(string aspectName, IParentChild parentNode);

		XdmItem InstanceDocument { get; }

		Processor Processor { get; }

		IExpressionFactory ExpressionFactory { get; }

		IExpressionContextFactory ExpressionContextFactory { get; }
	}
}
