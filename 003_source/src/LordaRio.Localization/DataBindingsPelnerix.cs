using LordaRio.UI.Common;

namespace LordaRio.Localization
{
    /// <summary>
    /// Localized texts of the product bound by name.
    /// </summary>
    public class DataBindingsPelnerix
    {
        public static readonly DataBindingsPelnerix Instance = new DataBindingsPelnerix();

        /// <summary>
        /// Status text after the engine's database process crashed ({0}: the server product's name).
        /// </summary>
        public string DMKillCaption
        {
            get { return ProductManager.ReadResource("App/Strings/DataBindings/DMKillCaption"); }
        }
    }
}
