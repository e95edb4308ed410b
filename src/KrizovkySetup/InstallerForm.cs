/*
 * Runs as a per-user WinForms installer for the crossword application, or as its uninstaller when
 * started with an argument containing "uninstall". Main picks the mode. In the form path, the
 * constructor builds the string tables, loads optional flag images, creates the controls and
 * applies the current language, then waits for Install. PerformInstallation copies the game
 * executable (or this executable), a copy of itself named Uninstall.exe and any flags folder into
 * the chosen folder. It then creates optional shortcuts through COM and writes an uninstall entry
 * under the current user's registry hive whose command re-runs Uninstall.exe with /uninstall.
 * PerformUninstall removes the shortcuts and registry entry, then hands file deletion to a delayed
 * cmd process so its own executable can be removed after it exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;

namespace KrizovkyInstaller
{
    /// <summary>
    /// Single dialog that keeps every control as a field so UpdateLanguageStrings can retitle them
    /// after a language change. The state shared across methods is currentLang, the localization
    /// table and the loaded flag images.
    /// </summary>
    public class InstallerForm : Form
    {
        /// <summary>
        /// Keyed case-insensitively by language code. It is filled once by InitLocalizations and
        /// read by UpdateLanguageStrings and PerformInstallation.
        /// </summary>
        private Dictionary<string, InstallerStrings> localizations;
        
        private ComboBox comboLang;
        private PictureBox picFlag;
        private Label lblHeader;
        private Label lblSubtitle;
        private Label lblLang;
        private Label lblInstallDir;
        private TextBox txtInstallDir;
        private Button btnBrowse;
        private CheckBox chkDesktop;
        private CheckBox chkStartMenu;
        private CheckBox chkLaunch;
        private ProgressBar progBar;
        private Button btnInstall;
        private Button btnCancel;
        private Panel pnlContent;
        
        /// <summary>
        /// Selected language code. It starts as CS so the combo box, the Czech placeholder texts
        /// and the first UpdateLanguageStrings call agree, and only the combo box handler changes
        /// it.
        /// </summary>
        private string currentLang = "CS";
        /// <summary>
        /// Holds only codes whose PNG was found, so a lookup miss means no flag and hides the
        /// picture box.
        /// </summary>
        private Dictionary<string, Image> flagImages = new Dictionary<string, Image>();

        /// <summary>
        /// The order here is the order of the drop-down entries. The same list drives the English
        /// fallback in InitLocalizations and the file names probed in LoadFlags.
        /// </summary>
        private readonly string[] LangCodes = {
            "CS", "EN", "UA", "DE", "FR", "ES", "IT", "PL", "SK", "NL",
            "HU", "RO", "BG", "HR", "DA", "FI", "EL", "PT", "SV", "ET",
            "LV", "LT", "SL", "MT", "GA"
        };

        public InstallerForm()
        {
            // Placeholder caption; UpdateLanguageStrings replaces it with the localized Title
            // before the form is shown.
            this.Text = "Křížovky — Průvodce instalací (kr.lanmeren.cz)";
            this.Size = new Size(680, 520);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.BackColor = Color.FromArgb(15, 23, 42);
            this.ForeColor = Color.White;
            this.Font = new Font("Segoe UI", 9.5f);

            // Order matters: the tables must exist before UpdateLanguageStrings reads them, and
            // BuildUI must create the controls that UpdateLanguageStrings writes into.
            InitLocalizations();
            LoadFlags();
            BuildUI();
            UpdateLanguageStrings();
        }

        /// <summary>
        /// Only CS, EN, SK and DE get their own strings. Every other code in LangCodes is
        /// afterwards mapped to the English entry.
        /// </summary>
        private void InitLocalizations()
        {
            localizations = new Dictionary<string, InstallerStrings>(StringComparer.OrdinalIgnoreCase);

            localizations["CS"] = new InstallerStrings
            {
                Title = "Instalace aplikace Křížovky",
                WelcomeHeader = "Vítejte v instalátoru aplikace Křížovky",
                WelcomeSubtitle = "Tento průvodce nainstaluje aplikaci Křížovky na váš počítač. Aplikace obsahuje křížovky ve 25 jazycích s plnou podporou offline hraní.",
                LanguageSelectLabel = "Zvolte jazyk instalace:",
                InstallDirLabel = "Cílová složka instalace:",
                BrowseBtn = "Procházet...",
                ShortcutCheck = "Vytvořit zástupce na Ploše",
                StartMenuCheck = "Vytvořit zástupce v nabídce Start",
                InstallBtn = "Instalovat",
                CancelBtn = "Zrušit",
                SuccessHeader = "Instalace byla úspěšně dokončena!",
                SuccessSubtitle = "Aplikace Křížovky byla úspěšně nainstalována na váš počítač.",
                LaunchCheck = "Spustit aplikaci Křížovky po ukončení",
                FinishBtn = "Dokončit",
                UninstallTitle = "Odinstalace aplikace Křížovky",
                UninstallConfirm = "Opravdu chcete odebrat aplikaci Křížovky a všechny její součásti?",
                UninstallDone = "Aplikace Křížovky byla úspěšně odinstalována z vašeho počítače."
            };

            localizations["EN"] = new InstallerStrings
            {
                Title = "Crosswords Setup",
                WelcomeHeader = "Welcome to Crosswords Setup",
                WelcomeSubtitle = "This wizard will install Crosswords application on your computer. Includes 25 languages with full offline play support.",
                LanguageSelectLabel = "Select setup language:",
                InstallDirLabel = "Destination folder:",
                BrowseBtn = "Browse...",
                ShortcutCheck = "Create Desktop shortcut",
                StartMenuCheck = "Create Start Menu shortcut",
                InstallBtn = "Install",
                CancelBtn = "Cancel",
                SuccessHeader = "Installation Completed Successfully!",
                SuccessSubtitle = "Crosswords application has been successfully installed.",
                LaunchCheck = "Launch Crosswords application now",
                FinishBtn = "Finish",
                UninstallTitle = "Crosswords Uninstall",
                UninstallConfirm = "Are you sure you want to completely remove Crosswords?",
                UninstallDone = "Crosswords has been successfully removed from your computer."
            };

            localizations["SK"] = new InstallerStrings
            {
                Title = "Inštalácia aplikácie Krížovky",
                WelcomeHeader = "Vitajte v inštalátore aplikácie Krížovky",
                WelcomeSubtitle = "Tento sprievodca nainštaluje aplikáciu Krížovky na váš počítač s podporou 25 jazykov.",
                LanguageSelectLabel = "Vyberte jazyk inštalácie:",
                InstallDirLabel = "Cieľový priečinok:",
                BrowseBtn = "Prehľadávať...",
                ShortcutCheck = "Vytvoriť odkaz na Pracovnej ploche",
                StartMenuCheck = "Vytvoriť odkaz v ponuke Štart",
                InstallBtn = "Inštalovať",
                CancelBtn = "Zrušiť",
                SuccessHeader = "Inštalácia bola úspešne dokončená!",
                SuccessSubtitle = "Aplikácia Krížovky bola úspešne nainštalovaná.",
                LaunchCheck = "Spustiť aplikáciu Krížovky",
                FinishBtn = "Dokončiť",
                UninstallTitle = "Odinštalovanie Krížoviek",
                UninstallConfirm = "Naozaj chcete odinštalovať aplikáciu Krížovky?",
                UninstallDone = "Aplikácia Krížovky bola úspešne odinštalovaná."
            };

            localizations["DE"] = new InstallerStrings
            {
                Title = "Kreuzworträtsel Installation",
                WelcomeHeader = "Willkommen zur Kreuzworträtsel Installation",
                WelcomeSubtitle = "Dieser Assistent installiert das Kreuzworträtsel-Spiel auf Ihrem Computer.",
                LanguageSelectLabel = "Sprache wählen:",
                InstallDirLabel = "Installationsordner:",
                BrowseBtn = "Durchsuchen...",
                ShortcutCheck = "Desktop-Verknüpfung erstellen",
                StartMenuCheck = "Startmenü-Verknüpfung erstellen",
                InstallBtn = "Installieren",
                CancelBtn = "Abbrechen",
                SuccessHeader = "Installation erfolgreich abgeschlossen!",
                SuccessSubtitle = "Die Anwendung wurde erfolgreich installiert.",
                LaunchCheck = "Kreuzworträtsel jetzt starten",
                FinishBtn = "Fertigstellen",
                UninstallTitle = "Kreuzworträtsel Deinstallation",
                UninstallConfirm = "Möchten Sie die Anwendung wirklich entfernen?",
                UninstallDone = "Die Anwendung wurde erfolgreich entfernt."
            };

            // Fallback dictionaries for the rest
            foreach (var code in LangCodes)
            {
                // Codes already filled are skipped, so the four explicit tables are not
                // overwritten.
                if (!localizations.ContainsKey(code))
                {
                    // A language without its own table shows the English texts; for example,
                    // picking FR or PL gives the EN title and labels.
                    localizations[code] = localizations["EN"];
                }
            }
        }

        /// <summary>
        /// Loads optional flag images. Any exception, such as an unreadable image, is swallowed: it
        /// stops loading the remaining flags but does not stop the form from opening.
        /// </summary>
        private void LoadFlags()
        {
            try
            {
                string flagsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flags");
                if (!Directory.Exists(flagsDir))
                {
                    // Falls back to a flags folder one level above the executable's folder. If
                    // neither folder exists, no flags are loaded and the picture box stays hidden.
                    flagsDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "flags");
                }

                if (Directory.Exists(flagsDir))
                {
                    foreach (var code in LangCodes)
                    {
                        // Files are looked up by the lowercased code; for example, UA maps to
                        // ua.png.
                        string img = Path.Combine(flagsDir, code.ToLower() + ".png");
                        if (File.Exists(img))
                        {
                            flagImages[code] = Image.FromFile(img);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Creates all controls with Czech placeholder texts that UpdateLanguageStrings later
        /// overwrites. The header and footer are docked first and the fill panel last.
        /// </summary>
        private void BuildUI()
        {
            // Header Panel
            Panel pnlHeader = new Panel
            {
                Dock = DockStyle.Top,
                Height = 85,
                BackColor = Color.FromArgb(30, 41, 59),
                Padding = new Padding(20)
            };
            lblHeader = new Label
            {
                Text = "Vítejte v instalátoru aplikace Křížovky",
                Font = new Font("Segoe UI", 13f, FontStyle.Bold),
                ForeColor = Color.FromArgb(56, 189, 248),
                Location = new Point(20, 15),
                AutoSize = true
            };
            lblSubtitle = new Label
            {
                Text = "Tento průvodce nainstaluje aplikaci na váš počítač.",
                Font = new Font("Segoe UI", 9f),
                ForeColor = Color.FromArgb(148, 163, 184),
                Location = new Point(22, 45),
                AutoSize = true
            };
            pnlHeader.Controls.Add(lblHeader);
            pnlHeader.Controls.Add(lblSubtitle);
            this.Controls.Add(pnlHeader);

            // Footer Panel
            Panel pnlFooter = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 65,
                BackColor = Color.FromArgb(30, 41, 59)
            };
            btnCancel = new Button
            {
                Text = "Zrušit",
                Size = new Size(100, 34),
                Location = new Point(440, 16),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            // Closing the form ends Application.Run and so ends the installer without installing
            // anything.
            btnCancel.Click += (s, e) => Close();
            pnlFooter.Controls.Add(btnCancel);

            btnInstall = new Button
            {
                Text = "Instalovat",
                Size = new Size(110, 34),
                Location = new Point(548, 16),
                BackColor = Color.FromArgb(2, 132, 199),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat,
                Font = new Font("Segoe UI", 9.5f, FontStyle.Bold)
            };
            // Installation runs synchronously on the UI thread, with the progress bar set between
            // steps.
            btnInstall.Click += (s, e) => PerformInstallation();
            pnlFooter.Controls.Add(btnInstall);
            this.Controls.Add(pnlFooter);

            // Content Panel
            pnlContent = new Panel
            {
                Dock = DockStyle.Fill,
                Padding = new Padding(30)
            };

            // Lang selection
            lblLang = new Label
            {
                Text = "Zvolte jazyk instalace:",
                Location = new Point(30, 25),
                AutoSize = true,
                ForeColor = Color.LightGray
            };
            pnlContent.Controls.Add(lblLang);

            picFlag = new PictureBox
            {
                Location = new Point(200, 22),
                Size = new Size(28, 20),
                SizeMode = PictureBoxSizeMode.Zoom
            };
            pnlContent.Controls.Add(picFlag);

            comboLang = new ComboBox
            {
                Location = new Point(235, 22),
                Width = 90,
                DropDownStyle = ComboBoxStyle.DropDownList
            };
            foreach (var code in LangCodes)
            {
                comboLang.Items.Add(code);
            }
            // Set before the handler below is attached, so this initial selection does not call
            // UpdateLanguageStrings while later controls such as lblInstallDir are still
            // unassigned.
            comboLang.SelectedItem = currentLang;
            comboLang.SelectedIndexChanged += (s, e) =>
            {
                // The DropDownList style lets the user pick only entries added from LangCodes, so
                // currentLang stays one of those codes.
                currentLang = comboLang.SelectedItem.ToString();
                UpdateLanguageStrings();
            };
            pnlContent.Controls.Add(comboLang);

            // Directory selection
            lblInstallDir = new Label
            {
                Text = "Cílová složka instalace:",
                Location = new Point(30, 75),
                AutoSize = true,
                ForeColor = Color.LightGray
            };
            pnlContent.Controls.Add(lblInstallDir);

            // The same per-user folder under local application data is reused by
            // PerformInstallation when the box is left blank.
            string defaultInstallDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Krizovky");
            txtInstallDir = new TextBox
            {
                Text = defaultInstallDir,
                Location = new Point(30, 98),
                Size = new Size(490, 25),
                BackColor = Color.FromArgb(30, 41, 59),
                ForeColor = Color.White,
                BorderStyle = BorderStyle.FixedSingle
            };
            pnlContent.Controls.Add(txtInstallDir);

            btnBrowse = new Button
            {
                Text = "Procházet...",
                Location = new Point(530, 96),
                Size = new Size(100, 28),
                BackColor = Color.FromArgb(51, 65, 85),
                ForeColor = Color.White,
                FlatStyle = FlatStyle.Flat
            };
            btnBrowse.Click += (s, e) =>
            {
                // The dialog opens at the folder currently typed; cancelling leaves the text
                // unchanged.
                using (FolderBrowserDialog fbd = new FolderBrowserDialog())
                {
                    fbd.SelectedPath = txtInstallDir.Text;
                    if (fbd.ShowDialog() == DialogResult.OK)
                    {
                        txtInstallDir.Text = fbd.SelectedPath;
                    }
                }
            };
            pnlContent.Controls.Add(btnBrowse);

            // Checkboxes
            chkDesktop = new CheckBox
            {
                Text = "Vytvořit zástupce na Ploše",
                Checked = true,
                Location = new Point(30, 145),
                AutoSize = true,
                ForeColor = Color.White
            };
            pnlContent.Controls.Add(chkDesktop);

            chkStartMenu = new CheckBox
            {
                Text = "Vytvořit zástupce v nabídce Start",
                Checked = true,
                Location = new Point(30, 175),
                AutoSize = true,
                ForeColor = Color.White
            };
            pnlContent.Controls.Add(chkStartMenu);

            // Although shown on the first page, this box is read only after a successful install,
            // to decide whether to start the installed executable.
            chkLaunch = new CheckBox
            {
                Text = "Spustit aplikaci Křížovky po ukončení",
                Checked = true,
                Location = new Point(30, 205),
                AutoSize = true,
                ForeColor = Color.FromArgb(56, 189, 248)
            };
            pnlContent.Controls.Add(chkLaunch);

            // Progress Bar
            progBar = new ProgressBar
            {
                Location = new Point(30, 260),
                Size = new Size(600, 22),
                Visible = false
            };
            pnlContent.Controls.Add(progBar);

            this.Controls.Add(pnlContent);
            // WinForms lays out docked controls in reverse z-order. Bringing the Fill panel to the
            // front makes it dock last, so it takes only the space left between the header and
            // footer.
            pnlContent.BringToFront();
        }

        /// <summary>
        /// Picks the table for currentLang, falling back to EN, and copies its texts into the form
        /// caption, labels, check boxes and buttons. The success and uninstall texts are not
        /// applied here.
        /// </summary>
        private void UpdateLanguageStrings()
        {
            // After InitLocalizations every LangCodes entry is present, so the EN fallback only
            // matters for codes outside that list.
            var S = localizations.ContainsKey(currentLang) ? localizations[currentLang] : localizations["EN"];
            this.Text = S.Title;
            lblHeader.Text = S.WelcomeHeader;
            lblSubtitle.Text = S.WelcomeSubtitle;
            lblLang.Text = S.LanguageSelectLabel;
            lblInstallDir.Text = S.InstallDirLabel;
            btnBrowse.Text = S.BrowseBtn;
            chkDesktop.Text = S.ShortcutCheck;
            chkStartMenu.Text = S.StartMenuCheck;
            chkLaunch.Text = S.LaunchCheck;
            btnInstall.Text = S.InstallBtn;
            btnCancel.Text = S.CancelBtn;

            // The picture box is hidden, rather than left showing the previous language's flag,
            // when no image was loaded for this code.
            if (flagImages.ContainsKey(currentLang))
            {
                picFlag.Image = flagImages[currentLang];
                picFlag.Visible = true;
            }
            else
            {
                picFlag.Visible = false;
            }
        }

        /// <summary>
        /// Installs in fixed steps with progress values 20, 50, 75 and 100. Both buttons are
        /// disabled first, so Install cannot be pressed twice and Cancel cannot close the form
        /// mid-copy.
        /// </summary>
        private void PerformInstallation()
        {
            btnInstall.Enabled = false;
            btnCancel.Enabled = false;
            progBar.Visible = true;
            progBar.Value = 20;

            string installDir = txtInstallDir.Text.Trim();
            // A blank or whitespace-only entry falls back to the same default folder shown when
            // the form opened.
            if (string.IsNullOrEmpty(installDir))
            {
                installDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Programs", "Krizovky");
            }

            try
            {
                if (!Directory.Exists(installDir))
                {
                    Directory.CreateDirectory(installDir);
                }
                progBar.Value = 50;

                // Path of this running program: it is always the uninstaller source and is the
                // fallback when no separate game executable is bundled.
                string currentExe = Assembly.GetExecutingAssembly().Location;
                
                // Copy bundled Krizovky.exe if available, otherwise the running executable
                string bundledMainExe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Krizovky.exe");
                string mainExeDest = Path.Combine(installDir, "Krizovky.exe");
                
                // Prefers a Krizovky.exe beside the installer; otherwise the installer itself is
                // installed under that name. Overwrite is allowed, so reinstalling into the same
                // folder replaces the files.
                if (File.Exists(bundledMainExe))
                {
                    File.Copy(bundledMainExe, mainExeDest, true);
                }
                else if (File.Exists(currentExe))
                {
                    File.Copy(currentExe, mainExeDest, true);
                }

                // Copy the running executable to Uninstall.exe
                string uninstallDest = Path.Combine(installDir, "Uninstall.exe");
                // The uninstaller is a copy of this program; when started with /uninstall, Main
                // routes it to PerformUninstall instead of showing the form.
                File.Copy(currentExe, uninstallDest, true);

                // Copy flags directory if available in bundle
                string bundledFlags = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flags");
                if (Directory.Exists(bundledFlags))
                {
                    string destFlags = Path.Combine(installDir, "flags");
                    if (!Directory.Exists(destFlags)) Directory.CreateDirectory(destFlags);
                    
                    // Copies only the top-level files of flags; subfolders are not copied.
                    foreach (var file in Directory.GetFiles(bundledFlags))
                    {
                        string fName = Path.GetFileName(file);
                        File.Copy(file, Path.Combine(destFlags, fName), true);
                    }
                }
                progBar.Value = 75;

                // Create Shortcuts
                if (chkDesktop.Checked)
                {
                    // Shortcut errors are swallowed inside CreateShortcut, so a failed shortcut
                    // never aborts the install.
                    CreateShortcut(mainExeDest, Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Křížovky.lnk"), "Křížovky kr.lanmeren.cz");
                }
                if (chkStartMenu.Checked)
                {
                    // This per-user Start Menu subfolder is later deleted as a whole by
                    // PerformUninstall.
                    string startMenuDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "Křížovky");
                    if (!Directory.Exists(startMenuDir))
                    {
                        Directory.CreateDirectory(startMenuDir);
                    }
                    CreateShortcut(mainExeDest, Path.Combine(startMenuDir, "Křížovky.lnk"), "Křížovky kr.lanmeren.cz");
                }

                // Register Control Panel uninstaller entry
                RegisterUninstaller(installDir, uninstallDest);

                progBar.Value = 100;
                // Same EN fallback as UpdateLanguageStrings, so the success message follows the
                // selected language.
                var S = localizations.ContainsKey(currentLang) ? localizations[currentLang] : localizations["EN"];
                MessageBox.Show(S.SuccessSubtitle, S.SuccessHeader, MessageBoxButtons.OK, MessageBoxIcon.Information);

                // The launch happens after the message box is dismissed and before the form
                // closes. The existence check skips it when no executable was copied.
                if (chkLaunch.Checked && File.Exists(mainExeDest))
                {
                    Process.Start(mainExeDest);
                }
                this.Close();
            }
            catch (Exception ex)
            {
                // Any failing step lands here, and files copied so far are left in place. The
                // message is in Czech whatever language is selected. The buttons are re-enabled
                // for a retry while the progress bar keeps its last value.
                MessageBox.Show("Chyba při instalaci: " + ex.Message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
                btnInstall.Enabled = true;
                btnCancel.Enabled = true;
            }
        }

        /// <summary>
        /// Creates a .lnk file through the Windows Script Host COM object using late binding via
        /// dynamic, with the working directory set to the target's folder. Any error, including the
        /// COM class being unavailable, is ignored.
        /// </summary>
        private void CreateShortcut(string targetPath, string shortcutPath, string description)
        {
            try
            {
                Type t = Type.GetTypeFromProgID("WScript.Shell");
                dynamic wsh = Activator.CreateInstance(t);
                dynamic shortcut = wsh.CreateShortcut(shortcutPath);
                shortcut.TargetPath = targetPath;
                shortcut.WorkingDirectory = Path.GetDirectoryName(targetPath);
                shortcut.Description = description;
                shortcut.Save();
            }
            catch { }
        }

        /// <summary>
        /// Writes a per-user entry under the current user's Uninstall key, which Windows lists
        /// among installed programs. Errors are ignored, so a failed registration does not fail the
        /// install.
        /// </summary>
        private void RegisterUninstaller(string installDir, string uninstallerPath)
        {
            try
            {
                string regKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Krizovky";
                // CreateSubKey opens the key if it already exists, so a reinstall overwrites the
                // same values instead of adding a second entry.
                using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(regKey))
                {
                    if (rk != null)
                    {
                        rk.SetValue("DisplayName", "Křížovky (kr.lanmeren.cz)");
                        rk.SetValue("DisplayVersion", "1.0.0");
                        rk.SetValue("Publisher", "lanmeren.cz");
                        rk.SetValue("InstallLocation", installDir);
                        // The path is quoted so folders containing spaces work. The /uninstall
                        // switch is what Main matches to enter uninstall mode.
                        rk.SetValue("UninstallString", "\"" + uninstallerPath + "\" /uninstall");
                        rk.SetValue("DisplayIcon", Path.Combine(installDir, "Krizovky.exe"));
                        // NoModify and NoRepair set to DWORD 1 leave removal as the only action
                        // offered for the entry.
                        rk.SetValue("NoModify", 1, RegistryValueKind.DWord);
                        rk.SetValue("NoRepair", 1, RegistryValueKind.DWord);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Runs without the form. It asks for confirmation, deletes the shortcuts, then deletes the
        /// registry entry; passing false there means a missing key is not an error. Finally it
        /// schedules deletion of the files that PerformInstallation placed in the install folder.
        /// </summary>
        public static void PerformUninstall()
        {
            try
            {
                DialogResult dr = MessageBox.Show("Opravdu chcete odebrat aplikaci Křížovky z počítače?", "Odinstalace Křížovek", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (dr != DialogResult.Yes) return;

                // Delete Desktop Shortcut
                string desktopLnk = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "Křížovky.lnk");
                if (File.Exists(desktopLnk)) File.Delete(desktopLnk);

                // Delete Start Menu Shortcut
                string smDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.StartMenu), "Programs", "Křížovky");
                // Deletes the Start Menu subfolder recursively, including anything else placed in
                // it.
                if (Directory.Exists(smDir)) Directory.Delete(smDir, true);

                // Delete Registry Entry
                Registry.CurrentUser.DeleteSubKeyTree(@"Software\Microsoft\Windows\CurrentVersion\Uninstall\Krizovky", false);

                // Delete app files via a delayed cmd call so the running exe is released first
                string appDir = AppDomain.CurrentDomain.BaseDirectory;
                // appDir is the folder of the running program, which is the install folder when
                // started as Uninstall.exe. cmd waits one second, deletes both executables and
                // removes flags recursively. It then removes the folder non-recursively, which
                // succeeds only if nothing else remains there.
                ProcessStartInfo psi = new ProcessStartInfo()
                {
                    FileName = "cmd.exe",
                    Arguments = "/c timeout /t 1 & del /q \"" + Path.Combine(appDir, "Krizovky.exe") + "\" \"" + Path.Combine(appDir, "Uninstall.exe") + "\" & rmdir /s /q \"" + Path.Combine(appDir, "flags") + "\" & rmdir \"" + appDir + "\"",
                    CreateNoWindow = true,
                    UseShellExecute = false
                };

                // The message comes before cmd starts, so the one-second wait begins only after
                // the user closes it. Main then returns, letting this process exit and release
                // Uninstall.exe during the wait.
                MessageBox.Show("Aplikace Křížovky byla úspěšně odinstalována.", "Hotovo", MessageBoxButtons.OK, MessageBoxIcon.Information);
                Process.Start(psi);
            }
            catch (Exception ex)
            {
                // Failures before cmd starts, such as a shortcut that cannot be deleted, land
                // here; anything already removed is not restored.
                MessageBox.Show("Chyba při odinstalaci: " + ex.Message, "Chyba", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Single-threaded apartment mode is required by WinForms dialogs such as
        /// FolderBrowserDialog and by the COM shortcut object.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Any first argument containing "uninstall" in any letter case selects uninstall mode,
            // for example /uninstall or -Uninstall. Otherwise the arguments are ignored and the
            // form opens.
            if (args.Length > 0 && args[0].ToLower().Contains("uninstall"))
            {
                PerformUninstall();
            }
            else
            {
                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new InstallerForm());
            }
        }
    }
}
