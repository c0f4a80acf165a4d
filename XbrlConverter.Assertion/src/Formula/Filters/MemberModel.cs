/*
 * Holds one member entry as plain strings: a QName or a QName expression, a variable name, a link
 * role, an arc role and an axis. Each property only reads or writes its backing field, with no
 * parsing or checks, so every value starts as null until a caller sets it.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

public class MemberModel
{
    private string qname;
    private string qnameExpression;
    private string variable;
    private string linkrole;
    private string arcrole;
    private string axis;
    public string QName
    {
        get { return this.qname; }
        set { this.qname = value; }
    }
    public string QnameExpression
    {
        get { return this.qnameExpression; }
        set { this.qnameExpression = value; }
    }
    public string Variable
    {
        get { return this.variable; }
        set { this.variable = value; }
    }
    public string Linkrole
    {
        get { return this.linkrole; }
        set { this.linkrole = value; }
    }
    public string Arcrole
    {
        get { return this.arcrole; }
        set { this.arcrole = value; }
    }
    public string Axis
    {
        get { return this.axis; }
        set { this.axis = value; }
    }
}
