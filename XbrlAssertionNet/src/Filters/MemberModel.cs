/*
 * Describes one member selection: a link role, an arc role, an axis and exactly one member source,
 * which is a QName, a QName expression or a variable name. Each of the three constructors stores
 * only the first source present, checked in that order, and throws ArgumentException when none is
 * given. The first constructor reads the XML-bound membermodel, the second takes strings, and the
 * third sets only the source.
 */
#region Using directives

using System;
using System.Xml;
using XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension;

#endregion
namespace XbrlAssertionNet.Filters;

public class MemberModel
{
    /// <summary>
    /// Only one of qname, qnameExpression and variable is set; the other two stay null.
    /// </summary>
    private System.Xml.XmlQualifiedName qname;
    private string qnameExpression;
    private string variable;

    private string linkrole;
    private string arcRole;
    private MemberModelAxis axis;

    public XmlQualifiedName Qname
    {
        get
        {
            return this.qname;
        }
    }

    public string QnameExpression
    {
        get
        {
            return this.qnameExpression;
        }
    }
    public string Variable
    {
        get
        {
            return this.variable;
        }
    }

    public string Linkrole
    {
        get
        {
            return this.linkrole;
        }
    }

    public string ArcRole
    {
        get
        {
            return this.arcRole;
        }
    }
    public MemberModelAxis Axis
    {
        get
        {
            return this.axis;
        }
    }

    public MemberModel(XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.membermodel memModel)
    {
        this.linkrole = memModel.linkrole;
        this.arcRole = memModel.arcrole;
        // Converts the XML axis value with the FromXml extension.
        this.axis = memModel.axis.FromXml();

        // A QName is recognised by its runtime type, and the two string choices are told apart by
        // ItemElementName.
        if (memModel.Item is System.Xml.XmlQualifiedName)
        {
            this.qname = (System.Xml.XmlQualifiedName)memModel.Item;
        }
        else if (memModel.ItemElementName == XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.ItemChoiceType.qnameExpression)
        {
            this.qnameExpression = (string)memModel.Item;
        }
        else if (memModel.ItemElementName == XbrlTaxonomyNet.XML.xbrl_org_2008_filter_dimension.ItemChoiceType.variable)
        {
            this.variable = (string)memModel.Item;
        }
        else
        {
            // Any other item choice throws ArgumentException.
            throw new ArgumentException();
        }
    }

    public MemberModel(string linkrole, string arcrole, string axis, XmlQualifiedName qname, string qnameExpression, string variable)
    {
        this.linkrole = linkrole;
        this.arcRole = arcrole;
        // The axis string is converted with MemberModelAxisExtensions.FromString.
        this.axis = MemberModelAxisExtensions.FromString(axis);

        // A non-null QName wins even if the other two are also given; empty strings count as
        // absent.
        if (qname != null)
        {
            this.qname = qname;
        }
        else if (!string.IsNullOrEmpty(qnameExpression))
        {
            this.qnameExpression = qnameExpression;
        }
        else if (!string.IsNullOrEmpty(variable))
        {
            this.variable = variable;
        }
        else 
        { 
            throw new ArgumentException(); 
        }    
    }

    /// <summary>
    /// Leaves linkrole and arcRole null and axis at its enum default, and applies the same order of
    /// precedence and the same exception as the other constructors.
    /// </summary>
    public MemberModel(XmlQualifiedName qname, string qnameExpression, string variable)
    {
        if ( qname != null)
        {
            this.qname = qname;
        }
        else if (!string.IsNullOrEmpty(qnameExpression))
        {
            this.qnameExpression = qnameExpression;
        }
        else if (!string.IsNullOrEmpty(variable))
        {
            this.variable = variable;
        }
        else
        {
            throw new ArgumentException(); 
        }
    }
}
