/*
 * Base wizard page: ValidateFieldsInSeparateThread accepts by default so pages can override it,
 * and EnabledControls toggles every direct child control except labels.
 */
using System.Windows.Forms;

namespace LordaRio.UI.UserControls
{
    public class WizardPage : UserControl
    {
        public WizardPage()
        {
        }

        public virtual bool ValidateFieldsInSeparateThread()
        {
            return true;
        }

        public virtual void EnabledControls(bool isEnabled)
        {
            foreach (Control item in Controls)
            {
                if (!(item is Label))
                {
                    item.Enabled = isEnabled;
                }
            }
        }
    }
}
