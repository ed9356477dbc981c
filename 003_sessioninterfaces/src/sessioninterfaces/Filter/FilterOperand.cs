/*
 * Lists the two ways filter conditions can be joined: and, or.
 */
namespace sessioninterfaces.Filter
{
    public enum FilterOperand
    {
        And =0,
        Or = 1
    }
}
