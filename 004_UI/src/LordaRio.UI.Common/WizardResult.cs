namespace LordaRio.UI.Common
{
    /// <summary>
    /// How a wizard ended: what it was for, its state, and whether it activated or deactivated.
    /// </summary>
    public class WizardResult
    {
        public WizardFuctionality WizardFunctionality { get; set; }

        public WizardStatus WizardStatus { get; set; }

        public bool Ended { get; set; }

        public bool Activation { get; set; }
    }
}
