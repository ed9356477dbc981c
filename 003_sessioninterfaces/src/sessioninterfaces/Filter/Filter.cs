using System;
using System.Collections;
using System.Collections.Generic;
using sessioninterfaces.Filter;

/// <summary>
/// stores a filter criterion: parameter name, value and clause
/// </summary>
internal sealed class FilterCriterion
{
    /// <summary>
    /// parameter value
    /// </summary>
    private IComparable value;
    
    /// <summary>
    /// parameter name
    /// </summary>
    private String parameter_name = String.Empty;
    
    /// <summary>
    /// filter clause used to compare values
    /// </summary>
    private FilterClause clause;
    
    /// <summary>
    /// default constructor
    /// </summary>
    /// <param name="parameterName">parameter name</param>
    /// <param name="value">parameter value</param>
    /// <param name="clause">filter clause</param>
    public FilterCriterion(String parameterName, IComparable value, FilterClause clause)
    {
        // A null name is stored as is and replaced with String.Empty on first read.
        this.parameter_name = parameterName;
        this.value = value;
        this.clause = clause;
    }

    /// <summary>
    /// parameter name accessor
    /// </summary>
    /// <returns>parameter name</returns>
    public String GetPropertyName()
    {
        // A null name is normalised lazily, so callers never receive null.
        if (this.parameter_name == null)
            this.parameter_name = String.Empty;
        return this.parameter_name;
    }
    
    /// <summary>
    /// parameter value accessor
    /// </summary>
    /// <returns>parameter value</returns>
    public IComparable GetValue()
    {
        return value;
    }
    
    /// <summary>
    /// filter clause accessor
    /// </summary>
    /// <returns>filter clause</returns>
    public FilterClause GetClause()
    {
        return clause;
    }
}

/// <summary>
/// extended dictionary for storing filter data
/// </summary>
internal sealed class FilterCollection : IEnumerable
{
    /// <summary>
    /// temp filter parameters dictionary
    /// </summary>
    private Dictionary<FilterCriterion, sessioninterfaces.Filter.FilterOperand> m_Dictionary
        = new Dictionary<FilterCriterion, sessioninterfaces.Filter.FilterOperand>();

    public FilterCollection()
    { 
    }
    
    /// <summary>
    /// adds value to the temp dictionary
    /// </summary>
    /// <param name="criterion">parameter value</param>
    /// <param name="operand">filter clause</param>
    public void AddClause(FilterCriterion criterion, sessioninterfaces.Filter.FilterOperand operand)
    {
        // FilterCriterion does not override Equals or GetHashCode, so keys match by reference. Two
        // criteria with equal fields are separate entries. Adding the same instance twice throws
        // ArgumentException, and a null criterion throws ArgumentNullException.
        m_Dictionary.Add(criterion, operand);
    }
    
    /// <summary>
    /// adds FilterCriterion to the dictionary
    /// </summary>
    /// <param name="criterion">FilterCriterion</param>
    public void AddOrClause(FilterCriterion criterion)
    {
        // Same duplicate and null rules as AddClause, with the operand fixed to Or.
        m_Dictionary.Add(criterion, sessioninterfaces.Filter.FilterOperand.Or);
    }
    
    /// <summary>
    /// parameter presence determination
    /// </summary>
    /// <param name="criterion">filter parameter</param>
    public bool ContainsClause(FilterCriterion criterion)
    {
        // True only for the same FilterCriterion instance, not for one with equal name, value and
        // clause.
        return m_Dictionary.ContainsKey(criterion);
    }
    
    /// <summary>
    /// Value count of the dictionary
    /// </summary>
    /// <returns>size od dictionary</returns>
    public int ClauseCount()
    {
        return m_Dictionary.Count;
    }
    
    /// <summary>
    /// Dictionary enumerator implementation
    /// </summary>
    /// <returns>temp parameters enumerator</returns>
    public IEnumerator GetEnumerator()
    {
        // Items are KeyValuePair<FilterCriterion, FilterOperand>. Dictionary does not guarantee
        // that enumeration follows insertion order.
        return m_Dictionary.GetEnumerator();
    }
}
