using LordaRio.ServiceClasses;

namespace LordaRio.UI.UserControls
{
    /// <summary>
    /// Element of the UI that the controller sends its commands to and asks for data.
    /// </summary>
    public interface IContainer
    {
        void Notification(UGCommand command, object obj, string toElement = "");
        object Query(UGCommand command, object obj, string toElement = "");
    }
}
