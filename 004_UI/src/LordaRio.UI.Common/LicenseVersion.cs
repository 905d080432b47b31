namespace LordaRio.UI.Common
{
    public enum LicenseVersion
    {
        Demo = 0,
        DEMO = Demo,
        DemoVersion = Demo,
        Standard = 1,
        STANDARD = Standard,
        Enterprise = 2,
        EnterpriseVersion = Enterprise,
        Service = 3,
        ServiceVersion = Service,
        CustomMode = 4
    }
}
