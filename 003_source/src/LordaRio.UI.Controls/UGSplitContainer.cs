using System.ComponentModel;
using System.Windows.Forms;

namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Split container that belongs to the components of its form.
    /// </summary>
    public class UGSplitContainer : SplitContainer
    {
        public UGSplitContainer(IContainer container)
        {
            container.Add(this);
        }
    }
}
