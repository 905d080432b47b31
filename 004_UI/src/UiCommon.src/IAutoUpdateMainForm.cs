namespace UiCommon.src
{
    /// <summary>
    /// A main window that the auto-update process talks to.
    /// </summary>
    public interface IAutoUpdateMainForm
    {
        void CloseToUpdate();
        void SetUpdateFormOwner();
        void CheckUpdaterExitCode();
        void SetCheckForUpdateState();
        void RefreshAutoUpdateFlag(string value);
    }
}
