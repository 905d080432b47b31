using System;

namespace LordaRio.UI.Common
{
    /// <summary>
    /// What the licence manager is opened for.
    /// </summary>
    [Flags]
    public enum LaunchLmParams
    {
        Unknown = 0,
        NoMode = 0x1,
        Activate = 0x2,
        Deactivate = 0x4,
        LimitDeactivate = 0x8,
        RmcActivation = 0x10,
        ForceRmcActivation = 0x20,
        ActivationWithDeactivation = 0x40,
        ExpiredKey = 0x80,
        Activation = 0x100,
        Registration = 0x200,
        Authorization = 0x400
    }
}
