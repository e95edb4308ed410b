/*
 * Holds the wording for the installer and uninstaller screens as settable string properties, so
 * one instance can carry a complete set of texts for a single language.
 */
using System.Windows.Forms;

namespace KrizovkyInstaller
{
    // --- Language strings ---
    public class InstallerStrings
    {
        /// <summary>
        /// None of these properties has an initializer, so each stays null until it is assigned.
        /// </summary>
        public string Title { get; set; }
        public string WelcomeHeader { get; set; }
        public string WelcomeSubtitle { get; set; }
        public string LanguageSelectLabel { get; set; }
        public string InstallDirLabel { get; set; }
        public string BrowseBtn { get; set; }
        public string ShortcutCheck { get; set; }
        public string StartMenuCheck { get; set; }
        public string InstallBtn { get; set; }
        public string CancelBtn { get; set; }
        public string SuccessHeader { get; set; }
        public string SuccessSubtitle { get; set; }
        public string LaunchCheck { get; set; }
        public string FinishBtn { get; set; }
        /// <summary>
        /// The last three entries hold the uninstall wording, kept apart from the install-flow
        /// texts above.
        /// </summary>
        public string UninstallTitle { get; set; }
        public string UninstallConfirm { get; set; }
        public string UninstallDone { get; set; }
    }
}
