namespace AsyncClient.DataTypes.Enums
{
    public enum IconID
    {
        IDI_NONE = -1,
        IDI_ROOT_FOLDER = 0,
        IDI_FOLDER = 1,
        CommonFolder = IDI_FOLDER,
        IconFolder = IDI_FOLDER,
        IDI_CALENDAR_FOLDER = 2,
        IDI_CONTACT_FOLDER = 3,
        IDI_TASK_FOLDER = 4,
        IDI_NOTE_FOLDER = 5,
        IconServer = 6,
        IDI_JOURNAL_FOLDER = 7,
        IDI_STICKYNOTE_FOLDER = 8,
        IDI_DISTLIST_FOLDER = 10,
        IDI_RSS_FOLDER = 11,
        IDI_SOCIALCONNECTOR_FEED_FOLDER = 12,
        IDI_FILE = 13,
        IconTable = 14,
        IconView = 15,
        IconSP = 16,
        IconFunction = 17,
        IconForeignKey = 18,
        IconUserType = 19,
        IconTrigger = 20
    }
}
