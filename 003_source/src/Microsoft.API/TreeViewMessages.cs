namespace Microsoft.API
{
    public static class TreeViewMessages
    {
        public const int TV_FIRST = 0x1100;
    }
}
