using System.Windows.Forms;
using LordaRio.UI.Controls;
using AsyncClient.DataTypes.Full;
using injector;


namespace LordaRio.UI.UserForms
{
    public class StandardInjectionStruct
    {
        public UGTreeNode Mailbox;
        public bool Found;
        public ObjId DestinationId;
        public ConnectionParameters ConnectParameters;
    }
}
