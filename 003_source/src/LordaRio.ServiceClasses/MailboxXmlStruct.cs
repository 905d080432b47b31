using LordaRio.UI.Controls;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Mailbox node and the XML description of the mailbox.
    /// </summary>
    public class MailboxXmlStruct
    {
        public UGTreeNode Mailbox { get; set; }

        public string XmlText { get; set; }
    }
}
