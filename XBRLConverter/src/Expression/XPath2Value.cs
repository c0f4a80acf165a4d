/*
 * Wraps a Saxon XdmValue as an expression result or variable value. Constructors build typed
 * atomic values from .NET values. GetResult converts back to a requested .NET type, choosing the
 * path by the requested type and the simplified shape of the value: the effective boolean value
 * for bool, default(T) for an empty sequence, the atomic value, or the string value of an
 * attribute or text node.
 */
using Saxon.Api;
using System;
using System.Collections;
using System.Xml;

namespace XBRLConverter.Expression
{
    public class XPath2Value : IGetXdmValue
    {
        #region Members

        private XPathCompiler _compiler;

        private XPathCompiler Compiler
        {
            get
            {
                // The compiler is created only on the first boolean conversion, from the shared
                // processor.
                if (_compiler == null) _compiler = XPath2Processor.Instance.Processor.NewXPathCompiler();
                return _compiler;
            }
        }

        private XdmValue _value;

        #endregion

        /// <summary>
        /// Internal constructor because of called in select extension see the other constructor bellow
        /// </summary>
        /// <param name="value"></param>
        internal XPath2Value(XdmValue value)
        {
            _value = value;
        }
        public XPath2Value(String value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(long value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(byte value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(decimal value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(float value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(double value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(Boolean value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(Uri value)
        {
            _value = new XdmAtomicValue(value);
        }
        public XPath2Value(XmlQualifiedName value)
        {
            // The prefix comes from the namespace manager of XPath2ExpressionFactory.Instance,
            // looked up by namespace URI.
            QName tValue = new QName(XPath2ExpressionFactory.Instance.Namespaces.LookupPrefix(value.Namespace), value.Namespace, value.Name);
            _value = new XdmAtomicValue(tValue);
        }
        public XPath2Value(ArrayList value)
        {
            _value = new XdmValue(value);
        }
        public XPath2Value(DateTime value)
        {
            // Only the year, month and day are kept, formatted as yyyy-MM-dd and typed as xs:date.
            // Any time of day is dropped.
            _value = new XdmAtomicValue(value.ToString("yyyy-MM-dd"), new QName("xs", "http://www.w3.org/2001/XMLSchema", "date"), XPath2Processor.Instance.Processor);
        }
        public XPath2Value(String value, string xmlDateType)
        {
            // The type name given becomes the local name in the XML Schema namespace. For example,
            // "gYear" gives an xs:gYear value parsed from the string.
            _value = new XdmAtomicValue(value, new QName("xs", "http://www.w3.org/2001/XMLSchema", xmlDateType), XPath2Processor.Instance.Processor);
        }

        public XdmValue Value
        {
            set { _value = value; }
            get { return _value; }
        }

        #region IExpressionResults membership

        public XdmValue GetXdmValue()
        {
            return _value; 
        }

        public T GetResult<T>()
        {
            // The value is bound to $vv1 and the effective boolean value of that one-variable
            // expression is taken. An empty sequence gives false, a sequence starting with a node
            // gives true, an empty string gives false, and zero or NaN gives false. The same
            // lazily made compiler receives the DeclareVariable call each time.
            if (typeof(T) == typeof(bool))
            {
                //Declare a variable for the XPath expression
                Compiler.DeclareVariable(new QName("vv1"));
                //Compile an XPath expression
                XPathSelector s2 = Compiler.Compile("$vv1").Load();
                //Set the value of $vv1 to the XdmValue we want to consider
                s2.SetVariable(new QName("vv1"), Value);
                return (T)(object)s2.EffectiveBooleanValue();
            }
            else if (Value.Simplify is XdmEmptySequence)
            {
                // An empty result gives default(T). For example, 0 for int and null for string.
                return default(T);
            }
            else if (Value.Simplify is XdmAtomicValue)
            {
                var value = Value.Simplify as XdmAtomicValue;
                // A QName is first turned into an XmlQualifiedName. A string request gets that
                // object's ToString form, which joins the namespace URI and the local name with a
                // colon, not the prefix.
                if (value.Value is QName)
                {
                    XmlQualifiedName qname = ((QName)value.Value).ToXmlQualifiedName();
                    if (typeof(T) == typeof(XmlQualifiedName)) return (T)(object)qname;
                    else if (typeof(T) == typeof(string)) return (T)(object)qname.ToString();
                    else return (T)Convert.ChangeType(qname, typeof(T));
                }
                else return (T)Convert.ChangeType(value.Value, typeof(T));
            }
            else if (Value.Simplify is XdmNode)
            {
                var value = Value.Simplify as XdmNode;
                // Attribute and text nodes convert their string value using the invariant culture.
                // Other node kinds fall through to the final conversion.
                if (value.NodeKind.ToString() == "Attribute" || value.NodeKind.ToString() == "Text")
                {
                    return (T)Convert.ChangeType((object)value.StringValue, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            // This fallback covers sequences of more than one item and other node kinds. It
            // converts Value.ToString() with the current culture.
            return (T)Convert.ChangeType(this.Value.ToString(), typeof(T));
        }
        #endregion
    }
}
