namespace injector.eswrapper.xmlparser
{
    public enum AttendeeTypeEnum
    {
        Required,
        Optional,
        Organizer,
        Resources
    }
}
