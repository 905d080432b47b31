namespace LordaRio.UI.Common
{
    /// <summary>
    /// Result of a licence key check.
    /// </summary>
    public enum KeyErrors
    {
        FULL_RES_OPERATIONAL = 0,
        Ok = FULL_RES_OPERATIONAL,
        NoError = FULL_RES_OPERATIONAL,
        KeyOk = FULL_RES_OPERATIONAL,
        Errgood = FULL_RES_OPERATIONAL,
        LICENSE_IS_INCORRECT = 1,
        LICENSE_HAS_EXPIRED = 2,
        ExpiredKeyError = LICENSE_HAS_EXPIRED,
        UNDEFINED_ERROR = 3,
        NULL_ACTIVATION = 4,
        DeactivationRequired = 5,
        UseRmc = 6,
        AgreementNotAccepted = 7
    }
}
