using System;
using System.Collections.Generic;
using System.Xml;
using Saxon.Api;
using XbrlAssertionNet.Utilities;
using XbrlTaxonomyNet;

namespace XbrlAssertionNet;

/// <summary>
/// Implements xfi:concept-label with 2 to 4 arguments: concept name, link role, label role and
/// language. It returns a single string.
/// </summary>
public class ConceptLabelXfi(ITaxonomyXBRL taxonomyXBRL) : ExtensionFunctionDefinition {

    public override QName FunctionName {
        // Saxon binds the function by namespace URI and local name, so the prefix given here does
        // not affect lookup.
        get { return new QName("xfi", "http://www.xbrl.org/2008/function/instance", "concept-label"); }
    }

    /**
	 * 
	 * <p>The <code>getMinimumNumberOfArguments()</code> method returns the minimum number of arguments required in a function call.</p>
	 * @return 2
	 */
    public override int MinimumNumberOfArguments => 2;

    /**
     * <p>The <code>getMaximumNumberOfArguments()</code> method returns the maximum number of arguments allowed in a function call.</p>
     * @return 4
     */
    public override int MaximumNumberOfArguments => 4;

    /**
	 * 
	 * <p>The <code>getArgumentTypes()</code> method returns the required types of the function arguments</p>
	 * @return an array of four SequenceTypes: one for an atomic type, which may be repeated an indefinite number of times; two for type xs:string, which allow the value
	 * to be omitted; one for type xs:string exactly. 
	 */
    public override XdmSequenceType[] ArgumentTypes => [
        new XdmSequenceType(XdmAtomicType.Instance, '*'),
        new XdmSequenceType(XdmAtomicType.STRING, '?'),
        new XdmSequenceType(XdmAtomicType.STRING, '?'),
        new XdmSequenceType(XdmAtomicType.STRING, ' ')
    ];

    /**
     * <p>The <code>trustResultType()</code> method defines whether the extension function can be trusted to return
     * a value of the correct type. The value is <code>true</code>, which means that Saxon does not
     * check the type of the returned value.</p>
     * @return true
     */
    public override bool TrustResultType => true;

    /**
     * <p>The <code>getResultType()</code> method indicates the type of the function result. For this example
     * we declare the type as xs:string exactly</p>
     * @param suppliedArgumentTypes the actual types of the arguments supplied by the caller
     * @return the type of the function result, in this case always an atomic value
     */
    public override XdmSequenceType ResultType(XdmSequenceType[] argumentTypes) {
        return new XdmSequenceType(XdmAtomicType.STRING, ' ');
    }

    /**
	 * <p>The <code>makeCallExpression()</code> method is called at compile time to obtain an expression
	 * that can be inserted into the compiled expression tree to make the extension function
	 * call at run-time.</p>
	 */
    public override ExtensionFunctionCall MakeFunctionCall() {
        // Each compiled call gets its own call object, and all of them share the same taxonomy.
        return new ConceptLabelXfiCall(taxonomyXBRL);
    }
    
    
}

internal class ConceptLabelXfiCall : ExtensionFunctionCall {
    private readonly ITaxonomyXBRL taxonomy;
    public ConceptLabelXfiCall(ITaxonomyXBRL taxonomyXBRL) {
        taxonomy = taxonomyXBRL;
    }
    public override IEnumerator<XdmItem> Call(IEnumerator<XdmItem>[] arguments, DynamicContext context) {
        
        // Only the first item of the first argument is used. An empty first argument yields an
        // empty sequence.
        var iterator = arguments[0];
        if (!iterator.MoveNext()) {
            yield break; // останавливаем процесс
        }

        var attributeName = iterator.Current;
        // Проверяем: если это XdmAtomicValue, который содержит QName, то используем его напрямую
        QName qname;
        // A QName value is used as is. Any other value is read as a prefixed name and resolved
        // through the taxonomy's namespace manager.
        if (attributeName is XdmAtomicValue atomicValue && atomicValue.Value is QName inputQName) {
            qname = inputQName;
        } else {
            // Ищем qname с полным URI файла таксономии
            String name = attributeName.GetStringValue();
            XmlQualifiedName name1 = Utils.GetQNameWithFullNamespaceUri(taxonomy.NamespaceManager, name);
            // The prefix is dropped because the concept lookup uses only the local name and the
            // URI.
            qname = new QName("", name1.Namespace, name1.Name);
        }
        
        // Ищем концепт в таксономии
        IConcept? concept = taxonomy.GetConceptByQname(new XmlQualifiedName(qname.LocalName, qname.Uri));
        // An unknown concept raises an XPath dynamic error rather than returning an empty label.
        if (concept == null) {
            throw new DynamicError($"Концепт не найден {qname}");
        }

        // Задаем href для поиска label по таксономии
        string? href = concept.href;
        if (href == null) {
            throw new DynamicError($"Атрибут href не найден у концепта {qname}");
        }

        // По умолчанию будет стандартная роль ссылки
        string linkrole = "http://www.xbrl.org/2003/role/link";
        // По умолчанию будет стандартный лейбл
        string labelRole = "http://www.xbrl.org/2003/role/label";
        // По умолчанию язык ru
        string language = "ru";

        if (arguments.Length > 1 && arguments[1].MoveNext() && !String.IsNullOrEmpty(arguments[1].Current.GetStringValue())) {
            linkrole = arguments[1].Current.GetStringValue();
        }

        if (arguments.Length > 2 && arguments[2].MoveNext() && !String.IsNullOrEmpty(arguments[2].Current.GetStringValue())) {
            labelRole = arguments[2].Current.GetStringValue();
        }

        if (arguments.Length > 3 && arguments[3].MoveNext() && !String.IsNullOrEmpty(arguments[3].Current.GetStringValue())) {
            language = arguments[3].Current.GetStringValue();
        }

        // The arcrole is always concept-label. Only the role, link role and language can vary.
        IList<string>? labels = taxonomy.GetLabelByHref(href, language, labelRole, linkrole, "http://www.xbrl.org/2003/arcrole/concept-label");
        // If several labels exist, the first one wins. If none exist, the result is an empty
        // string, not an empty sequence.
        string conceptLabel = labels != null && labels.Count > 0 ? labels[0] : string.Empty;
        yield return new XdmAtomicValue(conceptLabel);
    }
}
