namespace LordaRio.UI.Controls
{
    /// <summary>
    /// Indexes of the tree's check box state images.
    /// </summary>
    public enum CheckImage
    {
        kUnchecked = 0,
        kChecked = 1,
        kSemiChecked = 2
    }
}
