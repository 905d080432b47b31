using System;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// How the program runs: main window, console, or one of the licence manager modes.
    /// </summary>
    [Flags]
    public enum MainMode
    {
        RunNormal = 0,
        Commandline = 0x1,
        Console = Commandline,
        Wizard = 0x2,
        Search = 0x4,
        Testing = 0x8,
        Activation = RunLmActivate,
        Registration = RunLmActivate,
        Unregistration = RunLmDeactivate,
        UnregistrationWithRestoreProduct = 0x80,
        RestoreProductWithActivation = 0x100,
        RunByRecovery = RunLmNormal,
        RunByRecoveryWithRestoreProduct = 0x400,
        ContinueTrialPeriod = 0x800,
        LicenseAgreement = 0x1000,
        TrialExpired = 0x2000,
        Corporative = RunLmNormalUg,
        RMC = RunLmActivateByRMCUg,
        RunLmActivate = 0x10000,
        RunLmDeactivate = 0x20000,
        RunLmNormal = 0x40000,
        RunLmActivateUg = 0x80000,
        RunLmDeactivateUg = 0x100000,
        RunLmNormalUg = 0x200000,
        RunLmActivateByRMCUg = 0x400000
    }
}
