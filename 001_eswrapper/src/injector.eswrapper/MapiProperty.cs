namespace injector.eswrapper
{
    public enum MapiProperty
    {
        PidTagSenderName = 0x0C1A,
        PidTagHasAttachments = 0x0E1B,
        PidTagRtfInSync = 0x0E1F,
        PidTagRtfCompressed = 0x1009
    }
}
