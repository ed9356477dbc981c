/*
 * A text box that, on validation, parses its text as an integer and pulls an out-of-range value
 * back to the nearest bound; the event is cancelled, so focus stays, for a replaced value and for
 * unparsable text, which also shows an error box.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace PENLib{
public class CNumericTextBox : TextBox {
    public CNumericTextBox() {
        CausesValidation = true;
        Validating += delegate(object sender, System.ComponentModel.CancelEventArgs e) {
            try {
                int nVal = int.Parse(Text);
                e.Cancel = nVal > nMaxVal;
                if (e.Cancel) Text = nMaxVal.ToString();
                // This tests the original parsed value, so with the default MinValue of 0, "-5"
                // becomes "0".
                if (nVal < nMinVal) { e.Cancel = true; Text = nMinVal.ToString(); }
            }
            catch (Exception) { e.Cancel = true; MessageBox.Show(Resources2.GetResourceString24(), Resources2.GetResourceString25(),MessageBoxButtons.OK,MessageBoxIcon.Error); }
        };



    }

    int nMaxVal = int.MaxValue;
    int nMinVal = 0;
    public int MaxValue { get { return nMaxVal; } set { nMaxVal = value; } }
    public int MinValue { get { return nMinVal; } set { nMinVal = value; } }
}
}
