using System;

/// <summary>
/// Routines to compare an object's property with a filter criterion
/// </summary>
/// <typeparam name="T">filtered type</typeparam>
internal sealed class FilterEvaluator<T>
{
    /// <summary>
    /// filter value comparison
    /// </summary>
    /// <param name="item">object to compare the filter value to</param>
    /// <param name="criterion">Filter Parameter Class</param>
    /// <returns>true or false</returns>
    public static bool Matches(Object item, FilterCriterion criterion)
    {
        bool matches = false;
        int _comparison_result = criterion.GetValue().CompareTo(typeof(T).GetProperty(criterion.GetPropertyName()).GetValue(item, null));
        switch (criterion.GetClause())
        {
            case sessioninterfaces.Filter.FilterClause.Equals:
                if (_comparison_result == 0) matches = true;
                break;
            case sessioninterfaces.Filter.FilterClause.IsNotEqualTo:
                if (_comparison_result != 0) matches = true;
                break;
            case sessioninterfaces.Filter.FilterClause.Greater:
                if (_comparison_result < 0) matches = true;
                break;
            case sessioninterfaces.Filter.FilterClause.Less:
                if (_comparison_result > 0) matches = true;
                break;
        }
        return matches;
    }
}
