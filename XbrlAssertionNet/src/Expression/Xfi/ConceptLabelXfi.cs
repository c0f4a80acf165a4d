using System.Collections.Generic;
using System.Linq;
using Saxon.Api;

namespace XbrlAssertionNet.Expression.Xfi
{
	internal partial class ConceptLabelXfi : ExtensionFunctionDefinition
	{
		/// <summary>
		/// Argument types for the one to three arguments the function accepts, in call order.
		/// </summary>
		private readonly List<XdmSequenceType> lstXst = new List<XdmSequenceType>(new[] { _xst0, _xst1, _xst2 });
		private readonly XbrlTaxonomyNet.IInformationProvider _informationProvider;

		/// <summary>
		/// The information provider is built once per definition and shared by every call made from
		/// it.
		/// </summary>
		public ConceptLabelXfi(XbrlTaxonomyNet.ITaxonomyXBRL taxonomy)
		{
			this._informationProvider = new XbrlTaxonomyNet.InformationProvider(taxonomy);
		}

		/// <summary>
		/// Every call object gets the same provider, so calls made through this definition see one
		/// taxonomy.
		/// </summary>
		public override ExtensionFunctionCall MakeFunctionCall()
		{
			return new ConceptLabelXfiCall(this._informationProvider);
		}

		public override QName FunctionName
		{
			// The xfi namespace URI and local name must match exactly what assertion expressions
			// call, or the function is not found.
			get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "concept-label"); }
		}

		public override XdmSequenceType[] ArgumentTypes
		{
			get { return lstXst.ToArray(); }
		}

		/// <summary>
		/// One argument is required; with MaximumNumberOfArguments the call accepts one to three.
		/// </summary>
		public override int MinimumNumberOfArguments
		{
			get { return 1; }
		}

		public override int MaximumNumberOfArguments
		{
			get { return 3; }
		}

		/// <summary>
		/// Indicates whether the function is guaranteed to return the same value every time it is called with the
		/// same arguments.
		/// </summary>
		public override bool DependsOnFocus // http://www.saxonica.com/html/documentation/dotnet/api/Saxon.Api.ExtensionFunctionDefinition.html#Saxon_Api_ExtensionFunctionDefinition_DependsOnFocus
		{
			get { return true; }
		}

		/// <summary>
		/// Indicates whether the function can return different results when invoked repeatedly with the
		/// same arguments and focus.
		/// </summary>
		public override bool HasSideEffects // http://www.saxonica.com/html/documentation/dotnet/api/Saxon.Api.ExtensionFunctionDefinition.html#Saxon_Api_ExtensionFunctionDefinition_HasSideEffects
		{
			get { return true; }
		}

	}
}
