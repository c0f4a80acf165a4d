/*
 * Implements an XPath extension function that compares two sequences item by item and returns one
 * boolean. The definition declares two arguments of any items and an optional boolean result. The
 * call collects both arguments into lists, returns false if their lengths differ, and then tests
 * each pair at the same position with SEqual. Atomic items are compared through their unwrapped
 * values. Nodes are serialized, reparsed as LINQ to XML elements and compared with
 * XNode.DeepEquals. A node paired with an atomic value is always unequal.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;

namespace XbrlConverter.Assertion.Formula.Functions
{
    public class SEqualXfi : ExtensionFunctionDefinition
    {
        public override QName FunctionName
        {
            get { return new QName("http://www.xbrl.org/2008/function/instance", "s-equal"); }
        }

        public override int MinimumNumberOfArguments
        {
            get { return 2; }
        }

        public override int MaximumNumberOfArguments
        {
            get { return 2; }
        }

        public override XdmSequenceType[] ArgumentTypes
        {
            get
            {
                XdmSequenceType[] types = new XdmSequenceType[2];
                types[0] = new XdmSequenceType(XdmAnyItemType.Instance, '*');
                types[1] = new XdmSequenceType(XdmAnyItemType.Instance, '*');
                return types;
            }
        }

        public override XdmSequenceType ResultType(XdmSequenceType[] ArgumentTypes)
        {
            return new XdmSequenceType(XdmAtomicType.BuiltInAtomicType(QName.XS_BOOLEAN), '?');
        }

        public override bool TrustResultType
        {
            get { return true; }
        }

        public override ExtensionFunctionCall MakeFunctionCall()
        {
            return new SEqualXfiCall();
        }
    }

    public class SEqualXfiCall : ExtensionFunctionCall
    {
        public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>?[] arguments, DynamicContext context)
        {
            // An empty first argument gives an empty result instead of a boolean, and the second
            // argument is then never read.
            if (arguments[0].MoveNext())
            {
                // The item already fetched by the MoveNext above is added first, so it is not lost
                // before the loop reads the rest.
                var items1 = new List<XdmItem> { arguments[0].Current };
                while (arguments[0].MoveNext()) items1.Add(arguments[0].Current);
                var items2 = new List<XdmItem>();
                while (arguments[1].MoveNext()) items2.Add(arguments[1].Current);
                XdmValue arg1 = new XdmValue(items1);
                XdmValue arg2 = new XdmValue(items2);

                // This length check runs first so that EqualXdmValues can index right by left's
                // positions without going out of range. For example, (a, b) against (a) returns
                // false here.
                if (arg1.Count != arg2.Count)
                {
                    return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                }

                if (!EqualXdmValues(arg1, arg2))
                {
                    return ((XdmValue)new XdmAtomicValue(false)).GetEnumerator();
                }

                return ((XdmValue)new XdmAtomicValue(true)).GetEnumerator();
            }

            return EmptyEnumerator<XdmItem>.INSTANCE;

        }

        //defining and implementing SEqual specification
        private bool EqualXdmValues(XdmValue left, XdmValue right)
        {
            // Items are paired by position, so (a, b) and (b, a) are unequal even though they hold
            // the same items.
            for (var i = 0; i < left.Count; i++)
            {
                if (!SEqual(left.GetList()[i], right.GetList()[i])) 
                {
                    return false;
                }
            }

            return true;
        }

        private bool SEqual(XdmItem item1, XdmItem item2)
        {
            XdmNode treeItem1 = null;
            
            // A pair made of one atomic item and one node is unequal without further checks.
            if ( (item1.IsAtomic() && !item2.IsAtomic()) || (!item1.IsAtomic() && item2.IsAtomic()))
            {
                return false;
            }

            if (item1.IsAtomic() && item2.IsAtomic())
            {
                // The unwrapped values' own Equals decides atomic equality. A false result returns
                // at once, and a true one falls through to the final true.
                var atomicValue1 = ((XdmValue)item1).Unwrap();
                var atomicValue2 = ((XdmValue)item2).Unwrap();

                if (!atomicValue1.Equals(atomicValue2))
                {
                    return false;
                }
            }

            // Both nodes are turned into XML text and reparsed so that XNode.DeepEquals can
            // compare their element names, attributes and content.
            if (!item1.IsAtomic() && !item2.IsAtomic())
            {
                treeItem1 = (XdmNode)((XdmValue)item1).Simplify;
                var x = (XdmNode)((XdmValue)item2).Simplify;

                XmlNamespaceManager mngr = new XmlNamespaceManager(new NameTable());
                mngr.AddNamespace(treeItem1.NodeName.Prefix, "");

                XElement A = ParseElement(treeItem1.OuterXml, mngr);
                XElement B = XElement.Parse(x.OuterXml);

                // Any difference in attributes, child order or text makes the pair unequal.
                if (!XNode.DeepEquals(A, B))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Parses a text fragment as an element with the bindings in mngr in scope, so prefixes
        /// registered there can be read even if the text does not declare them.
        /// </summary>
        public static XElement ParseElement(string strXml, XmlNamespaceManager mngr)
        {
            XmlNodeType nodeType = XmlNodeType.Element;

            XmlParserContext context = new XmlParserContext(null, mngr, null, XmlSpace.None);
            XmlReader rdr = new XmlTextReader(strXml, nodeType, context);

            XElement nd = XElement.Load(rdr);
            return nd;
        }
    }
}
