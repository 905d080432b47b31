namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Size of the node icons of the trees.
    /// </summary>
    public static class ImageSizes
    {
        public const int mImageWidth = 16;
        public const int mImageHeight = 16;
    }
}
