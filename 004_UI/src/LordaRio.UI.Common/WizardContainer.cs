using System.Windows.Forms;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// A panel laid over the wizard's container while it is shown.
    /// </summary>
    public class WizardContainer
    {
        public Control Container;
    }
}
