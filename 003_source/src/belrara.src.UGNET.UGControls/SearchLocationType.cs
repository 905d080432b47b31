namespace belrara.src.UGNET.UGControls
{
    /// <summary>
    /// Kind of a location the database file search looks in.
    /// </summary>
    public enum SearchLocationType
    {
        Drive,
        UnmountedDrive,
        Folder
    }
}
