/*
 * Registers with Saxon the concept-label extension function in the XBRL function instance
 * namespace, which accepts two to four arguments and returns an optional string label. It differs
 * from the concept-label-string definition only in its name and in declaring the first argument as
 * xs:QName rather than xs:string. Both hand the lookup to ConceptLabelXfiCallCommon through their
 * call objects.
 */
using log4net;
using System.Xml.XPath;
using Saxon.Api;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class ConceptLabelXfi : ExtensionFunctionDefinition
    {
        public DTS DTS { get; set; }

        public ConceptLabelXfi(DTS dts)
        {
            DTS = dts;
        }

        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "concept-label");
            }
        }

        public override int MinimumNumberOfArguments
        {
            get
            {
                return 2;
            }
        }

        public override int MaximumNumberOfArguments
        {
            get
            {
                return 4;
            }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                XdmSequenceType[] argUriType = new XdmSequenceType[4];
                argUriType[0] = new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_QNAME), ' ');
                argUriType[1] = new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
                argUriType[2] = new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
                argUriType[3] = new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), ' ');
                return argUriType;
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), '?');
        }

        /// <summary>
        /// Tells Saxon not to check the returned value against ResultType, so the shared call code
        /// must keep returning either one string or an empty sequence.
        /// </summary>
        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ConceptLabelXfiCall(DTS);
        }

    }
}
