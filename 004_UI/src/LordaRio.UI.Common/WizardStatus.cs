namespace LordaRio.UI.Common
{
    public enum WizardStatus
    {
        Ready,
        Running,
        Executing,
        Disabled,
        Success
    }
}
