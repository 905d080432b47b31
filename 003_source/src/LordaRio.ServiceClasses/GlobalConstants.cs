namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Commands and roles of the forms the engine asks to show.
    /// </summary>
    public static class GlobalConstants
    {
        public const int CMD_NONE = 0;
        public const int CMD_REOPAYSA_YES = 101;

        public const int ROLE_ERROR = 1;
        public const int ROLE_INFORMATION = 2;
        public const int ROLE_NOTIFICATION = 3;
    }
}
