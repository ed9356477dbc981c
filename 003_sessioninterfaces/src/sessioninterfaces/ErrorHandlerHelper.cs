/*
 * Shows an exception as a modal error box owned by the given control, with the context text and
 * the exception message placed into a resource message template.
 */
using System;
using System.Windows.Forms;

namespace sessioninterfaces
{
    public static class ErrorHandlerHelper
    {

        public static void ErrorBox(string strErrorContext, Exception ex, Control parent)
        {
            string strmsg = string.Format(StringResources.ResourceText14(),
                strErrorContext, Environment.NewLine, ex.Message);

            MessageBox.Show(parent, strmsg, StringResources.ResourceText13(),
                MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
    }
}
