/*
 * Exception type for DTS discovery failures, carrying a message and, optionally, the exception
 * that caused it.
 */
using System;

namespace XbrlConverter.Assertion.Utilities
{
    public class DTSDiscoveryException : Exception
    {
        public DTSDiscoveryException(string Message) : base(Message) { }
        public DTSDiscoveryException(string Message, Exception Inner) : base(Message, Inner) { }
    }
}
