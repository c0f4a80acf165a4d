/*
 * Owns one Saxon processor shared across the library, created lazily on the first use of Instance.
 * The private constructor builds the processor and registers the extension function classes from
 * XPath2ExpressionNet.Functions on it before anything can reach it through Processor, so every
 * expression compiled against this processor can call them. The expression and context factories
 * fall back to this processor when they have none of their own.
 */
using Saxon.Api;
using XPathFunction = XPath2ExpressionNet.Functions;
namespace XPath2ExpressionNet
{
	/// <summary>
	/// Summary description for XPath2Processor.
	/// </summary>
	public class XPath2Processor : IProcessor
	{
		private static XPath2Processor _instance;
		private Saxon.Api.Processor _processor;
		
		public static XPath2Processor Instance
		{
			get
			{
				if(_instance == null) 
					_instance = new XPath2Processor();
				return _instance;
			}
			
		}
		
		/// <summary>
		/// Private so that Instance is the only way to get one; each construction would yield a
		/// separate processor with its own set of registrations.
		/// </summary>
		private XPath2Processor()
		{
			_processor=new Saxon.Api.Processor();
		    RegisterExtensionFunctions(_processor);

		}
		  
		/// <summary>
		/// Returns the processor built in the constructor; there is no setter, so the registered
		/// functions cannot be lost by swapping the processor here.
		/// </summary>
		public Saxon.Api.Processor Processor
		{
			get{ return _processor;}
		}
		
		/// <summary>
		/// Registers one new instance of each function class, one call per function, in this fixed
		/// order. A processor assigned directly to either factory gets none of these registrations
		/// from here, so a new function needs both its class and a line in this method.
		/// </summary>
		protected  void RegisterExtensionFunctions(Saxon.Api.Processor processor)
		{
			//XBRL 2.1 Function Registry
			//xfi functions : https://www.xbrl.org/2008/function/instance
			processor.RegisterExtensionFunction(new XPathFunction.PrecisionXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ContextXfi());
			processor.RegisterExtensionFunction(new XPathFunction.UnitXfi());
			processor.RegisterExtensionFunction(new XPathFunction.UnitNumeratorXfi());
			processor.RegisterExtensionFunction(new XPathFunction.UnitDenominatorXfi());
			processor.RegisterExtensionFunction(new XPathFunction.MeasureNameXfi());
			processor.RegisterExtensionFunction(new XPathFunction.PeriodXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ContextPeriodXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IsStartEndPeriodXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IsForeverPeriodXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IsDurationPeriodXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IsInstantPeriodXfi());
			processor.RegisterExtensionFunction(new XPathFunction.PeriodStartXfi());
			processor.RegisterExtensionFunction(new XPathFunction.PeriodEndXfi());
			processor.RegisterExtensionFunction(new XPathFunction.PeriodInstantXfi());
			processor.RegisterExtensionFunction(new XPathFunction.EntityXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ContextEntityXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IdentifierXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ContextIdentifierXfi());
			processor.RegisterExtensionFunction(new XPathFunction.EntityIdentifierXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IdentifierValueXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IdentifierSchemeXfi());
			processor.RegisterExtensionFunction(new XPathFunction.EntitySegmentXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ContextSegmentXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ContextScenarioXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ItemsInInstanceXfi());
			processor.RegisterExtensionFunction(new XPathFunction.TuplesInInstanceXfi());
			processor.RegisterExtensionFunction(new XPathFunction.ItemsInTupleXfi());
			processor.RegisterExtensionFunction(new XPathFunction.TuplesInTupleXfi());
			processor.RegisterExtensionFunction(new XPathFunction.IdenticalNodesXfi());
			processor.RegisterExtensionFunction(new XPathFunction.SEqualXfi());
			processor.RegisterExtensionFunction(new XPathFunction.UEqualXfi());
			processor.RegisterExtensionFunction(new XPathFunction.FactExplicitDimensionValueXfi());
			processor.RegisterExtensionFunction(new XPathFunction.FactDimensionSequal2Xfi());
		}
	}
}
