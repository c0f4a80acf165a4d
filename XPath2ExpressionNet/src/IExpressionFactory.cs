/*
 * Declares contracts for a factory that builds expressions against a settable namespace manager,
 * and for objects that hand out Saxon XDM items or values, including named variables that can bind
 * as a sequence.
 */
using System.Xml;
using XPath2ExpressionNet;

namespace XPath2ExpressionNet
{
    public interface IExpressionFactory
    {
        XmlNamespaceManager Namespaces { get; set; }
        IExpression GetExpression(string expression, string baseUri = "");
        void Clear();
    }
    public interface IExpressionVariable : IGetXdmValue
    {
        XmlQualifiedName Name { get; set; }
        bool BindAsSequence { get; set; }
    }
    public interface IGetXdmItem
    {
        Saxon.Api.XdmItem GetXdmItem();
    }
    public interface IGetXdmValue
    {
        Saxon.Api.XdmValue GetXdmValue();
    }
    public interface IProcessor { Saxon.Api.Processor Processor { get; } }
}
