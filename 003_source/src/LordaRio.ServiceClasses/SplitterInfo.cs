namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Which panel of which splitter to collapse or expand.
    /// </summary>
    public class SplitterInfo
    {
        public enum SplitterId
        {
            Preview,
            EsPreview,
            EsTree
        }

        public SplitterId Splitter { get; set; }

        public int PanelNum { get; set; }

        public bool Collapsed { get; set; }
    }
}
