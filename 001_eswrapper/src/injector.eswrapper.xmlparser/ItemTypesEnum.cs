namespace injector.eswrapper.xmlparser
{
    public enum ItemTypesEnum
    {
        None,
        Note,
        Task,
        Appointment,
        Contact,
        File,
        Item,
        Activity,
        StickyNote,
        Meeting,
        Post,
        DistList,
        Report,
        Sharing,
        InkNotes,
        NoteFax
    }
}
