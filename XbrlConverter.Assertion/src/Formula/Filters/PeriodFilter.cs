/*
 * Shared base for the period start, end and instant filters. The three-argument constructor stores
 * the variable set and reads the normalized date and time expressions. DependOnFactVariableValue
 * works out once whether either expression refers to fact variables, then caches that answer.
 * Non-dependent filters call GetDateAndTime(variableSet) to fill Date, Time and DateT once for a
 * whole list. Dependent filters call the overload that returns a DateTime per fact and leaves
 * those properties untouched. A missing time means midnight in both paths.
 */
namespace XbrlConverter.Assertion.Formula.Filters;

using System;
using System.Collections.Generic;
using Expression;
using Instance;
using Linkbase;
using Taxonomy;
using Utilities;

public abstract class PeriodFilter : PeriodCoverFilter, IPeriodFilter
{
    private string _date;

    private string _time;

    /// <summary>
    /// The date-time that subclasses compare facts against; it is set by the one-argument
    /// GetDateAndTime.
    /// </summary>
    private DateTime _dateT;

    /// <summary>
    /// Only the three-argument constructor sets this; the other constructor leaves it and both
    /// expressions null.
    /// </summary>
    protected VariableSet variableSet;

    /// <summary>
    /// The date expression text with whitespace normalized; an absent date attribute gives an empty
    /// string.
    /// </summary>
    protected string expressionDate;

    protected string expTime;

    public string Date
    {
        get { return this._date; }
        set { this._date = value; }
    }

    public string Time
    {
        get { return this._time; }
        set { this._time = value; }
    }

    public DateTime DateT
    {
        get { return this._dateT; }
        set { this._dateT = value; }
    }

    /// <summary>
    /// Leaves both expressions null, so DependOnFactVariableValue reports false for a filter built
    /// this way.
    /// </summary>
    public PeriodFilter(Resource resource, DTS dts) : base(resource, dts)
    {
    }

    public PeriodFilter(VariableSet variableSet, Resource resource, DTS dts) : base(resource, dts)
    {
        this.variableSet = variableSet;

        this.expressionDate = GetExpressionForDate(this._resource);
        this.expTime = GetExpressionForTime(this._resource);
    }

    /// <summary>
    /// The dependence answer is computed on the first read and reused afterwards. Later changes to
    /// the variable set or expressions do not alter it.
    /// </summary>
    private bool dependOnFactVariableValueIsSet = false;
    private bool dependOnFactVariableValue = false;

    public override bool DependOnFactVariableValue
    {
        get
        {
            if (this.dependOnFactVariableValueIsSet)
            {
                return this.dependOnFactVariableValue;
            }

            if (!string.IsNullOrEmpty(this.expressionDate))
            {
                this.dependOnFactVariableValue = CheckIfFilterVariableDependent(this.variableSet, this.expressionDate);
            }

            if (!string.IsNullOrEmpty(this.expTime))
            {
                // The time result is combined with the date result by OR, so a reference in either
                // expression makes the filter dependent.
                this.dependOnFactVariableValue = this.dependOnFactVariableValue
                    || CheckIfFilterVariableDependent(this.variableSet, this.expTime);
            }

            this.dependOnFactVariableValueIsSet = true;
            return this.dependOnFactVariableValue;
        }
    }

    protected static string GetExpressionForTime(Resource resource)
    {
        // Trims the time attribute and collapses whitespace runs to one space; a missing attribute
        // gives "".
        return System.Text.RegularExpressions.Regex.Replace(((string)resource.ResourceXElement.Attribute("time") ?? string.Empty).TrimEnd().TrimStart(),
            "\\s+", " ");
    }

    public static string GetExpressionForDate(Resource resource)
    {
        return System.Text.RegularExpressions.Regex.Replace(((string)resource.ResourceXElement.Attribute("date") ?? string.Empty).TrimEnd().TrimStart(), "\\s+", " ");
    }

    protected void GetDateAndTime(VariableSet variableSet)
    {
        List<IExpressionVariable> expVariables = new List<IExpressionVariable>();
        // Variable values are gathered only when the date expression names variables and the set
        // is a VariableSetAssertion. Otherwise the date is evaluated with an empty list.
        var vars = this.expressionDate.GetVaribles();
        if (vars.Count > 0)
        {
            var variableSetAssertion = variableSet as VariableSetAssertion;
            if (variableSetAssertion != null)

            {
                expVariables = variableSetAssertion
                    .GetVariableVals4Expression(vars, []);
            }
        }
        this.Date = EvaluateExpression<string>(this.expressionDate, variableSet, expVariables: expVariables);


        if (this.expTime != string.Empty)
        {
            // The time expression is evaluated without the collected variable values that the date
            // received.
            this.Time = EvaluateExpression<string>(this.expTime, variableSet);
            // DateTime.Parse uses the current culture. For example, Date "2020-12-31" and Time
            // "12:00:00" give 31 December 2020 at noon.
            this.DateT = DateTime.Parse(this.Date + " " + this.Time);

        }
        else
        {
            // Without a time expression the date is parsed at midnight, for example "2020-12-31
            // 00:00:00".
            this.Time = "00:00:00";
            this.DateT = DateTime.Parse(this.Date + " " + this.Time);
        }
    }

    protected DateTime GetDateAndTime(VariableSet variableSet, FactItem itemToFilter,
        FactItem[] dependentVariableValues)
    {
        // Both expressions are parsed on every call and evaluated against the instance document's
        // root. Their variable values come from the Cartesian-product entry for the dependent
        // facts.
        IExpression expDate = XPath2ExpressionFactory.Instance.GetExpression(this.expressionDate);
        string dateValue = expDate.EvaluateExpression<string>(
            XPath2ExpressionContextFactory.Instance.GetExpressionContext(this.dts.InstanceXbrlDoc.ThisXDocument.Root),
            variableSet.GetVariableVals4Expression(expDate.GetExpressionVariableNames(),
            variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues, false)));

        // The midnight default matches the one used by the other overload.
        string timeValue = "00:00:00";
        if (this.expTime != string.Empty)
        {
            IExpression expTime = XPath2ExpressionFactory.Instance.GetExpression(this.expTime);

            timeValue = expTime.EvaluateExpression<string>(
                XPath2ExpressionContextFactory.Instance.GetExpressionContext(this.dts.InstanceXbrlDoc.ThisXDocument.Root),
                variableSet.GetVariableVals4Expression(expTime.GetExpressionVariableNames(),
                variableSet.GetListExpresssionVarsFromCartesianProduct(dependentVariableValues, false)));
        }

        // For example, "2020-12-31T00:00:00" with time "00:00:00" skips the cut and is parsed
        // whole in the else branch.
        DateTime dateTime;

        // A date already carrying "T00:00:00" has those 9 characters removed by the 9-character
        // cut; the explicit time then replaces midnight. E.g.
        // "2020-12-31T00:00:00" with "12:00:00" parses as "2020-12-31 12:00:00".
        if (dateValue.EndsWith("T00:00:00") && timeValue != "00:00:00")
        {
            dateTime = DateTime.Parse(dateValue.Substring(0, dateValue.Length - 9) + " " + timeValue);
        }
        else
        {
            // Otherwise a plain date is joined with the time value; a date-time is parsed as is.
            dateTime = dateValue.Contains("T")
                ? DateTime.Parse(dateValue)
                : DateTime.Parse(dateValue + " " + timeValue);
        }

        return dateTime;
    }
}
