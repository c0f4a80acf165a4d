/*
 * Runs each call of the concept-label-string function for Saxon. It keeps the DTS it was created
 * with and hands the arguments and that DTS to ConceptLabelXfiCallCommon. Its local-data and
 * static-context overrides only call the base class.
 */
using System.Collections;
using System.Collections.Generic;
using Saxon.Api;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class ConceptLabelQNameXfiCall : ExtensionFunctionCall
    {
        public DTS DTS { get; set; }

        public ConceptLabelQNameXfiCall(DTS dts)
        {
            DTS = dts;
        }

        public override void CopyLocalData(ExtensionFunctionCall destination)
        {
            base.CopyLocalData(destination);
        }

        public override void SupplyStaticContext(StaticContext context)
        {
            base.SupplyStaticContext(context);
        }

        /// <summary>
        /// Returns Label for concept like: concept-label(MonetaryDataType,default,en,std)
        /// </summary>
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context)
        {
            return ConceptLabelXfiCallCommon.Call(arguments, context, DTS);
        }
    }
}
