namespace LordaRio.UI.Common
{
    /// <summary>
    /// What a wizard is for.
    /// </summary>
    public enum WizardFuctionality
    {
        Recover,
        License
    }
}
