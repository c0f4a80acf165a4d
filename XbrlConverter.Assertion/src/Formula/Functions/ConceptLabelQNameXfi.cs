/*
 * Registers with Saxon an XPath extension function named concept-label-string in the XBRL function
 * instance namespace. It takes two to four string arguments and returns an optional string. The
 * first argument is the concept written as "prefix:name" text. The label lookup is done by
 * ConceptLabelXfiCallCommon, through the call object that MakeFunctionCall creates with the same
 * DTS.
 */
using log4net;
using System.Xml.XPath;
using Saxon.Api;
using XbrlConverter.Assertion.Instance;
using XbrlConverter.Assertion.Taxonomy;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class ConceptLabelQNameXfi : ExtensionFunctionDefinition
    {
        public DTS DTS { get; set; }

        public ConceptLabelQNameXfi(DTS dts)
        {
            DTS = dts;
        }

        public override QName FunctionName
        {
            get
            {
                return new QName("http://www.xbrl.org/2008/function/instance", "concept-label-string");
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
                // An occurrence of ' ' requires exactly one value and '?' allows zero or one. So
                // the concept name and, when passed, the fourth argument must each hold a value,
                // while the second and third may be empty sequences.
                argUriType[0] = new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_STRING), ' ');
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

        public override bool TrustResultType
        {
            get
            {
                return true;
            }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new ConceptLabelQNameXfiCall(DTS);
        }

    }
}
