/*
 * Lists the two transfer modes, move and copy, for forms code.
 */
using System.Windows.Forms;

namespace sessioninterfaces.Forms
{
    public enum Mode
    {
        Move = 0,
        Copy = 1
    }
}
