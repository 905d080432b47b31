using System.Windows.Forms;

namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Warning to show over a form from another thread.
    /// </summary>
    public class MessageBoxStruct
    {
        public MessageBoxStruct(Form form, string message)
        {
            Form = form;
            Message = message;
        }

        public Form Form { get; private set; }

        public string Message { get; private set; }
    }
}
