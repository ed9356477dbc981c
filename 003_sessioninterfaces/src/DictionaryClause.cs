using System;

/// <summary>
/// Stores a pair of strings
/// </summary>
internal sealed class StringPair
{
    private String m_view_name;

    private string m_criterion;

    public StringPair(String view,String criterion)
    {
        m_view_name = view;
        m_criterion = criterion;
    }
    /// <summary>
    /// public readonly accessor for the first string
    /// </summary>
    public String GetFirst()
    {
        return this.m_view_name;
    }
    /// <summary>
    /// public readonly accessor for the second string
    /// </summary>
    public String GetSecond()
    {
        return this.m_criterion;
    }

}

/// <summary>
/// Routines to compare an object's property with a filter criterion
/// </summary>
/// <typeparam name="T0">filtered type</typeparam>
internal sealed class FilterEvaluator<T0>
{
    /// <summary>
    /// filter value comparison
    /// </summary>
    /// <param name="current_obj">object to compare the filter value to</param>
    /// <param name="kt_member">Filter Parameter Class</param>
    /// <returns>true or false</returns>
    public static bool Matches(Object current_obj, FilterCriterion kt_member)
    {
        bool _res = false;
        int _comparison_result = kt_member.GetValue().CompareTo(typeof(T0).GetProperty(kt_member.GetPropertyName()).GetValue(current_obj, null));
        switch (kt_member.GetClause())
        {
            case sessioninterfaces.Filter.FilterClause.Equals:
                if (_comparison_result == 0) _res = true;
                break;
            case sessioninterfaces.Filter.FilterClause.IsNotEqualTo:
                if (_comparison_result != 0) _res = true;
                break;
            case sessioninterfaces.Filter.FilterClause.Greater:
                if (_comparison_result < 0) _res = true;
                break;
            case sessioninterfaces.Filter.FilterClause.Less:
                if (_comparison_result > 0) _res = true;
                break;
        }
        return _res;
    }
}
