/*
 * Internal exception type that carries a message and can wrap the exception that caused it.
 */
using System;

namespace XPath2ExpressionNet.Functions
{
    class XfiException : Exception
    {
        public XfiException(string Message) : base (Message) {}
        public XfiException(string Message, Exception Inner) : base (Message, Inner){}
    }
}
