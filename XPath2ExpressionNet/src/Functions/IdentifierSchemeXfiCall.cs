/*
 * Runs identifier-scheme on an identifier element. It scans the element's attributes for one with
 * local name scheme and returns that attribute's text as an atomic string value. An empty argument
 * gives an empty sequence.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;

namespace XPath2ExpressionNet.Functions
{
    public class IdentifierSchemeXfiCall : ExtensionFunctionCall
    {
        public override IXdmEnumerator Call(IXdmEnumerator[] arguments, DynamicContext context)
        {
            string scheme = null;
            if ((arguments[0]).MoveNext())
            {

                XdmNode source = (XdmNode)((IEnumerator)(arguments[0])).Current;

                // Attributes are matched by local name, so the namespace of scheme is not checked.
                IEnumerator attributes = source.EnumerateAxis(XdmAxis.Attribute);

                while (attributes.MoveNext())
                {
                    XdmNode attribute = (XdmNode)attributes.Current;
                    string localname = attribute.NodeName.LocalName;
                    // There is no break, so if several attributes share the local name scheme, the
                    // last one read is kept.
                    if (localname.Equals("scheme"))
                    {
                        scheme = attribute.StringValue;
                    }
                }
                // A string passed to XdmAtomicValue becomes an xs:string item, matching a string
                // result type.
                XdmAtomicValue result = new XdmAtomicValue(scheme);
                return (IXdmEnumerator)result.GetEnumerator();
            }
            else
            {
                return EmptyEnumerator.INSTANCE;
            }
        }
    }
}
