using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;


namespace RFSynth
{
    enum ErrorTags
    {
        NoError=0,
        OutOfRangeError=1,
        NonNumericError=2,
        ResolutionTooFineError=3,
        ResolutionOffLimitError=4
    }

    public class NumericEntryTextBox : TextBox
    {
        public double m_MinRange;
        public double m_MaxRange;
        public double m_Resolution;

        private ErrorProvider err;

        private string m_units;
        private string m_strRange;
        private string m_quantity;
        private string m_SaveLastGoodText;

        public NumericEntryTextBox (string quantity, double minRange, double maxRange, double resolution, string units)
        {
            this.Size = new Size(60, 28);
            this.TextAlign = HorizontalAlignment.Center;

            m_quantity = quantity;
            m_MinRange = minRange;
            m_MaxRange = maxRange;
            m_Resolution = resolution;
            m_units = units;

            // Range text always shows one decimal place, e.g. "0.0 to 31.5".
            m_strRange = m_MinRange.ToString("0.0") + " to " + m_MaxRange.ToString("0.0");

            err = new ErrorProvider();
            // The starting text is empty, which is not a number.
            err.Tag = ErrorTags.NonNumericError;
        }

        /// <summary>
        /// Validation result is stored in err.Tag for OnValidating and IsValidated; only fully
        /// valid text becomes the last good text.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            string t = this.Text;
            m_strRange = m_MinRange.ToString("0.0") + " to " + m_MaxRange.ToString("0.0");

            // check if entered text is numeric 
            // otherwise return message non-numeric to controlling control
            double result;
            bool success = Double.TryParse(t, out result);
            double testScale;
            Int32 intTestScale;
            double testRes;
            Int32 testResInt;
            Double ResModulus;
            
            if (success)
            {
                // check if number is within range
                // otherwise return message out of range to controlling control
                if (!(result >= m_MinRange) || !(result <= m_MaxRange))
                {
                    err.Tag = ErrorTags.OutOfRangeError;
                    err.SetError(this, "Please enter a value in the range of "
                        + m_strRange + " " +m_units +".");
                    base.OnTextChanged(e);
                    return;
                }
                else
                {
                    err.Tag = ErrorTags.NoError;
                    err.SetError(this, "");
                }
            }
            else
            {
                err.Tag = ErrorTags.NonNumericError;
                err.SetError(this, "Please enter a value in the range of "
                    + m_strRange + " " +m_units + ".");
                base.OnTextChanged(e);
                return;
            }

            // multiply by 10 to prepare for fixed point

            testScale = result * 10.0;
            intTestScale = (Int32)System.Math.Round(testScale, 0, System.MidpointRounding.AwayFromZero);

            // Binary representation can leave a tiny remainder, e.g. 0.3*10 is slightly off 3,
            // which also counts as too fine.
            double roundErr = System.Math.Abs(testScale - System.Convert.ToDouble(intTestScale));
            if (roundErr > 0.0)
            {
                err.Tag = ErrorTags.ResolutionTooFineError;
                err.SetError(this, "Please enter a value with resolution limited to "
                    + m_Resolution.ToString("0.0") + " "  +m_units +".");
                base.OnTextChanged(e);
                return;
            }
            else
            {
                err.Tag = ErrorTags.NoError;
                err.SetError(this, "");
            }

            // multiply by 10 to prepare for fixed point
            testRes = m_Resolution * 10.0;
            // A resolution under 0.05 rounds to 0, and the modulus below then divides by zero.
            testResInt = (Int32)System.Math.Round(testRes, 0, System.MidpointRounding.AwayFromZero);

            ResModulus = intTestScale % testResInt;
            if (ResModulus != 0)
            {
                err.Tag = ErrorTags.ResolutionOffLimitError;
                err.SetError(this, "Please enter a value with resolution limited to "
                    + m_Resolution.ToString("0.0") + " " +m_units+ ".");
                base.OnTextChanged(e);
                return;
            }
            else
            {
                err.Tag = ErrorTags.NoError;
                err.SetError(this, "");
            }

            this.m_SaveLastGoodText = this.Text;
            base.OnTextChanged(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Checks the text before the key takes effect, so the saved good value is the last one
            // seen before this keystroke.
            if (IsValidNumber(this.Text))
            {
                this.m_SaveLastGoodText = this.Text;
            }

            // Any modifier is blocked, which also stops Ctrl+V paste and Shift-typed characters.
            if (e.Alt||e.Control||e.Shift)
                e.SuppressKeyPress = true;

            // Suppress if Key is not numeric (0..9), decimal point, delete or back space
            else if ((e.KeyCode < Keys.D0 || e.KeyCode > Keys.D9) &&
                (e.KeyCode <Keys.NumPad0 || e.KeyCode>Keys.NumPad9))
                if (e.KeyCode != Keys.OemPeriod && e.KeyCode !=Keys.Delete && e.KeyCode !=Keys.Back && e.KeyCode !=Keys.Decimal)
                    e.SuppressKeyPress = true;
            
            if (e.SuppressKeyPress)
                System.Media.SystemSounds.Beep.Play();

            // Only suppressed keys are handled; allowed keys go on to the edit control.
            e.Handled = e.SuppressKeyPress;
            base.OnKeyDown(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            m_strRange = m_MinRange.ToString("0.0") + " to " + m_MaxRange.ToString("0.0");

            double testResult; // case of error = none - parse should be ok
            if ((ErrorTags)err.Tag == ErrorTags.NoError)
            {
                bool parseResult = Double.TryParse(this.Text, out testResult);
                if (parseResult)
                {
                    // Reformats to one decimal, e.g. "5" becomes "5.0".
                    this.Text = testResult.ToString("0.0");
                }
                else
                {
                    MessageBox.Show("Value entered is not valid. Last valid number will be used.", m_quantity,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    this.Text = m_SaveLastGoodText;
                    e.Cancel = false;
                }
                base.OnValidating(e);
                return;
            }

            // Every error path ends with e.Cancel false, so focus can always leave; the text is
            // replaced instead of blocking.
            switch ((ErrorTags)err.Tag)
            {

                case ErrorTags.NonNumericError: // - alert why error is about to be cancelled
                    MessageBox.Show("Value entered is non-numeric. Last valid number will be used.", m_quantity,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    
                    this.Text = m_SaveLastGoodText; // bring back value entered before
                    break;

                case ErrorTags.OutOfRangeError: // - alert why error is about to be cancelled
                    MessageBox.Show("Value entered is not within the valid range of "
                        + m_strRange + ". Last valid value will be used.", m_quantity,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    
                    this.Text = m_SaveLastGoodText;
                    break;

                case ErrorTags.ResolutionOffLimitError: // let user enter value, where set to nearest valid resolution
                case ErrorTags.ResolutionTooFineError:
                    MessageBox.Show("Value will be rounded to be within resolution of "
                        + m_Resolution.ToString("0.0") + ".", m_quantity, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Rounds the rejected text instead of restoring it; OnTextChanged checks the
                    // result again.
                    testResult = RoundToResolution(this.Text);
                    this.Text = testResult.ToString("0.0");
                    break;
                
                case ErrorTags.NoError: // should never reach here but just in case put something
                    MessageBox.Show("Value entered is not valid. Last valid number will be used.", m_quantity,
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    this.Text = m_SaveLastGoodText;
                    break;
                    
            }
            e.Cancel = false;
            this.SelectedText = "";
            // Resets the state so the next Validating without edits takes the NoError path, unless
            // the restored or rounded text is still not valid.
            if (IsValidNumber(this.Text))
                err.Tag = ErrorTags.NoError;
            base.OnValidating(e);
        }

        /// <summary>
        /// Only 0.1 and 0.5 steps are handled: anything under 0.4999 rounds to one decimal,
        /// anything else to the nearest half.
        /// </summary>
        private double RoundToResolution(string t)
        {
            // convert string to double
            double testResult;
            bool parseResult = Double.TryParse(t, out testResult);

            // if resolution demanded was .5 dB then round up to nearest .5 dB resolution
            if (parseResult)
            {
                double downInt = System.Math.Truncate(testResult);
                // Negatives round the magnitude of the fraction and take it away from the
                // truncated part, e.g. -2.75 gives -2 - 0.8 = -2.8.
                double frac = System.Math.Abs(testResult - downInt);
                double sign = (testResult < 0) ? -1.0 : 1.0;

                // if resolution is .1dB then just round to 1 decimal point
                if (m_Resolution < 0.4999)
                {
                    testResult = System.Math.Round(frac, 1, MidpointRounding.AwayFromZero);
                    testResult = sign * testResult + downInt;
                    return testResult;
                }
                
                // else resolution is 0.5db then round to nearest 0.5 without rounding to 1 dB resolution
                if (frac >= 0.25 && frac < 0.75)
                {
                    // Fractions from .25 up to .75 go to .5; e.g. 2.3 goes to 2.5 and 2.8 up to 3.0.
                    testResult = 0.5;
                }
                else if (frac >= 0.75)
                {
                    testResult = 1.0;
                }
                else
                {
                    testResult = 0.0;
                }
                testResult = sign * testResult + downInt;
                return testResult;
            }
            else // number entered was non-numeric
            {
                // because wrong entry deleted - restore last good number
                parseResult = Double.TryParse(m_SaveLastGoodText, out testResult); 
                if (parseResult)
                {
                    return testResult;
                }

                // default
                return 0.5; 
            }
        }

        /// <summary>
        /// Same checks as OnTextChanged without touching the error provider, so it can test text
        /// before keystrokes.
        /// </summary>
        private bool IsValidNumber(string t)
        {
            // check if entered text is numeric 
            // otherwise return message non-numeric to controlling control
            double result;
            bool success = Double.TryParse(t, out result);
            double testScale;
            Int32 intTestScale;
            double testRes;
            Int32 testResInt;
            Double ResModulus;

            if (success)
            {
                // check if number is within range
                // otherwise return message out of range to controlling control
                if (!(result >= m_MinRange) || !(result <= m_MaxRange))
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            // multiply by 10 to prepare for fixed point

            testScale = result * 10.0;
            intTestScale = (Int32)System.Math.Round(testScale, 0, System.MidpointRounding.AwayFromZero);

            double roundErr = System.Math.Abs(testScale - System.Convert.ToDouble(intTestScale));
            if (roundErr > 0.0)
            {
                return false;
            }
            
            // multiply by 10 to prepare for fixed point
            testRes = m_Resolution * 10.0;
            testResInt = (Int32)System.Math.Round(testRes, 0, System.MidpointRounding.AwayFromZero);

            ResModulus = intTestScale % testResInt;
            if (ResModulus != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Disposes the error provider with the control.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
                err.Dispose();
            base.Dispose(disposing);
        }

        public bool IsValidated
        {
            get
            {
                return (((ErrorTags)err.Tag == ErrorTags.NoError));
            }
        }

    }
}
