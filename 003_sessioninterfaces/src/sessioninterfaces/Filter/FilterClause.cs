/*
 * Lists the four comparison kinds a filter condition can use.
 */
namespace sessioninterfaces.Filter
{
    public enum FilterClause
    {
        Equals = 0,
        IsNotEqualTo = 1,
        Less = 2,
        Greater = 3
    }
}
