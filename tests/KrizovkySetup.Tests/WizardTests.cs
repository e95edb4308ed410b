/*
 * Tests drive the InstallerForm wizard through its private controls, read by reflection, and
 * answer the modal message boxes it opens with a timer-driven DialogAnswerer. They check the texts
 * shown, the copied files, the per-user uninstall registry entry, and an uninstall run in a
 * separate AppDomain based in the install folder. Each test instance makes its own temp folder,
 * sets it as the current directory, and on Dispose restores the directory and deletes the key and
 * the folder. Parallel runs are off because tests share the current directory, that registry key
 * and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using KrizovkyInstaller;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace KrizovkySetup.Tests
{
    public class WizardTests : IDisposable
    {
        /// <summary>
        /// The per-user uninstall entry the installer writes; tests look it up by this path and
        /// Dispose removes it.
        /// </summary>
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\Krizovky";
        /// <summary>
        /// xUnit builds a new instance for every test, so each test gets its own uniquely named
        /// folder.
        /// </summary>
        private readonly string temp = Path.Combine(Path.GetTempPath(), "krizovky-tests-" + Guid.NewGuid().ToString("N"));
        private readonly string oldCurrentDir = Environment.CurrentDirectory;

        public WizardTests()
        {
            Directory.CreateDirectory(temp);
            // Mono's Start menu folder is empty, so the installer's Start-menu folder lands in the current folder.
            Environment.CurrentDirectory = temp;
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = oldCurrentDir;
            // Passing false means no exception when the key is absent, so tests that never install
            // still clean up.
            Registry.CurrentUser.DeleteSubKeyTree(UninstallKey, false);
            Directory.Delete(temp, true);
        }

        /// <summary>
        /// Reads a private instance field of the wizard by name; a misspelled name makes GetField
        /// return null and GetValue throw NullReferenceException.
        /// </summary>
        private static T Get<T>(InstallerForm form, string field)
        {
            return (T)typeof(InstallerForm).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        // Each key is closed again: Mono's registry keeps open keys cached, blind to the uninstalling domain.
        private static bool Registered()
        {
            using (var key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                return key != null;
            }
        }

        /// <summary>
        /// The form is shown but not run in Application.Run; dialogs it opens run their own modal
        /// loops, in which DialogAnswerer's timer ticks.
        /// </summary>
        private static InstallerForm NewWizard(string installDir)
        {
            var form = new InstallerForm();
            form.Show();
            Get<CheckBox>(form, "chkLaunch").Checked = false;
            Get<TextBox>(form, "txtInstallDir").Text = installDir;
            return form;
        }

        /// <summary>
        /// Queues a single "OK" answer, clicks Install synchronously and returns every dialog
        /// recorded while the click ran.
        /// </summary>
        private static List<string> Install(InstallerForm form)
        {
            using (var answers = new DialogAnswerer("OK"))
            {
                Get<Button>(form, "btnInstall").PerformClick();
                return answers.Shown;
            }
        }

        [Fact]
        public void Start_OpensCzechWizardWithAllLanguages()
        {
            string title = null, selected = null;
            int languages = 0, contentTop = 0;
            // Main blocks in its own message loop, so the checks run from this timer about 200 ms
            // after it starts; closing the form ends Main.
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                timer.Stop();
                var shown = (InstallerForm)Application.OpenForms[0];
                var combo = Get<ComboBox>(shown, "comboLang");
                title = shown.Text;
                languages = combo.Items.Count;
                selected = (string)combo.SelectedItem;
                contentTop = combo.Parent.Top;
                shown.Close();
            };
            timer.Start();

            // Returns only after the tick handler closes the form.
            InstallerForm.Main(new string[0]);

            Assert.Equal("Instalace aplikace Křížovky", title);
            Assert.Equal(25, languages);
            Assert.Equal("CS", selected);
            // The language row lies below the 85 px header, not under it.
            Assert.True(contentTop >= 85);
        }

        [Fact]
        public void SwitchLanguage_ShowsItsStringsOrEnglishAndAFlag()
        {
            var form = NewWizard(temp);
            var combo = Get<ComboBox>(form, "comboLang");
            var flag = Get<PictureBox>(form, "picFlag");

            // Changing the selection relabels the form at once, so the texts can be read right
            // after.
            combo.SelectedItem = "EN";
            Assert.Equal("Crosswords Setup", form.Text);
            Assert.Equal("Select setup language:", Get<Label>(form, "lblLang").Text);
            Assert.Equal("Destination folder:", Get<Label>(form, "lblInstallDir").Text);
            Assert.Equal("Install", Get<Button>(form, "btnInstall").Text);
            Assert.True(flag.Visible && flag.Image != null);

            // Polish shows the English strings, the fallback named in the test, but still a flag
            // image.
            combo.SelectedItem = "PL";
            Assert.Equal("Crosswords Setup", form.Text);
            Assert.Equal("Select setup language:", Get<Label>(form, "lblLang").Text);
            Assert.True(flag.Visible && flag.Image != null);
            form.Close();
        }

        [Fact]
        public void Browse_PutsTheChosenFolderInTheBox()
        {
            var form = NewWizard(temp);

            // Mono's folder tree starts at Desktop, whose first folder is the home folder ("Personal").
            using (new DialogAnswerer("OK") { Before = dialog => ChooseFolder(dialog, "Personal") })
            {
                Get<Button>(form, "btnBrowse").PerformClick();
            }

            // The box must hold the full path of the chosen tree node, not its caption.
            Assert.Equal(Environment.GetFolderPath(Environment.SpecialFolder.Personal), Get<TextBox>(form, "txtInstallDir").Text);
            form.Close();
        }

        /// <summary>
        /// Searches only the children of the first root node in every TreeView of the dialog; with
        /// no match the selection stays as it was.
        /// </summary>
        private static void ChooseFolder(Form dialog, string name)
        {
            foreach (Control c in dialog.Controls)
            {
                if (c is TreeView tree)
                {
                    foreach (TreeNode node in tree.Nodes[0].Nodes)
                    {
                        if (node.Text == name) tree.SelectedNode = node;
                    }
                }
            }
        }

        [Fact]
        public void Cancel_ClosesTheWizard()
        {
            var form = NewWizard(temp);
            // Cancel disposes the form, not just hides it.
            Get<Button>(form, "btnCancel").PerformClick();
            Assert.True(form.IsDisposed);
        }

        [Fact]
        public void Install_CopiesFilesRegistersUninstallerAndCloses()
        {
            string dir = Path.Combine(temp, "Krizovky");
            var form = NewWizard(dir);

            var shown = Install(form);

            // Exactly one dialog, recorded as "caption: message"; the form closes itself after the
            // user confirms.
            Assert.Equal(new[] { "Instalace byla úspěšně dokončena!: Aplikace Křížovky byla úspěšně nainstalována na váš počítač." }, shown);
            Assert.True(form.IsDisposed);
            Assert.True(File.Exists(Path.Combine(dir, "Krizovky.exe")));
            Assert.True(File.Exists(Path.Combine(dir, "Uninstall.exe")));
            // One flag image for each of the 25 languages the language list offers.
            Assert.Equal(25, Directory.GetFiles(Path.Combine(dir, "flags"), "*.png").Length);
            using (var key = Registry.CurrentUser.OpenSubKey(UninstallKey))
            {
                Assert.Equal(dir, key.GetValue("InstallLocation"));
                // The path is quoted so a folder with spaces still parses, and the switch makes
                // the copied Uninstall.exe run in uninstall mode.
                Assert.Equal("\"" + Path.Combine(dir, "Uninstall.exe") + "\" /uninstall", key.GetValue("UninstallString"));
            }
        }

        [Fact]
        public void Install_ReportsFolderErrorsAndUsesDefaultFolderWhenEmpty()
        {
            // An ordinary file used as the parent folder makes creating the install folder fail.
            string file = Path.Combine(temp, "file");
            File.WriteAllText(file, "");
            var form = NewWizard(Path.Combine(file, "Krizovky"));

            var shown = Install(form);

            Assert.Single(shown);
            Assert.StartsWith("Chyba: Chyba při instalaci: ", shown[0]);
            // After the failure both buttons are enabled again, so the user can retry or leave.
            Assert.True(Get<Button>(form, "btnInstall").Enabled && Get<Button>(form, "btnCancel").Enabled);

            string oldDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // Pointed at temp so a blank box resolves the default folder to temp/Programs/Krizovky
            // instead of the real data folder.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", temp);
            try
            {
                Get<TextBox>(form, "txtInstallDir").Text = " ";
                Install(form);
                Assert.True(File.Exists(Path.Combine(temp, "Programs", "Krizovky", "Uninstall.exe")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", oldDataHome);
            }
        }

        [Fact]
        public void Uninstall_RemovesEntryAndOwnFilesOnlyWhenConfirmed()
        {
            string dir = Path.Combine(temp, "Krizovky");
            Install(NewWizard(dir));
            string notes = Path.Combine(dir, "notes.txt");
            File.WriteAllText(notes, "");

            // Answering "No" must leave both the registry entry and the files in place.
            UninstallFrom(dir, "No");
            Assert.True(Registered());
            Assert.True(File.Exists(Path.Combine(dir, "Uninstall.exe")));

            var shown = UninstallFrom(dir, "Yes", "OK");
            Assert.Equal(new[] { "Odinstalace Křížovek: Opravdu chcete odebrat aplikaci Křížovky z počítače?", "Hotovo: Aplikace Křížovky byla úspěšně odinstalována." }, shown);
            Assert.False(Registered());
            // Removal of the installed files finishes after Main returns, so this polls up to 50
            // times 100 ms, five seconds in all.
            for (int i = 0; i < 50 && Directory.Exists(Path.Combine(dir, "flags")); i++) Thread.Sleep(100);
            // Only the user's file survives: the uninstaller deletes what it installed and keeps
            // the non-empty folder.
            Assert.Equal(new[] { notes }, Directory.GetFileSystemEntries(dir));

            // With nothing of the user's in it, the folder goes too.
            File.Delete(notes);
            Install(NewWizard(dir));
            UninstallFrom(dir, "Yes", "OK");
            for (int i = 0; i < 50 && Directory.Exists(dir); i++) Thread.Sleep(100);
            Assert.False(Directory.Exists(dir));
        }

        // Runs "Uninstall.exe /uninstall" as the installed copy would: in a domain based in the install folder.
        private static string[] UninstallFrom(string dir, params string[] answers)
        {
            // ApplicationBase makes AppDomain.CurrentDomain.BaseDirectory inside the domain equal
            // the install folder.
            var domain = AppDomain.CreateDomain("uninstall", null, new AppDomainSetup { ApplicationBase = dir });
            try
            {
                // UninstallRunner derives from MarshalByRefObject, so Run executes inside the new
                // domain and only the string array crosses back.
                var runner = (UninstallRunner)domain.CreateInstanceFromAndUnwrap(typeof(UninstallRunner).Assembly.Location, typeof(UninstallRunner).FullName);
                return runner.Run(answers);
            }
            finally
            {
                // Unloading in finally frees the domain even when Run throws.
                AppDomain.Unload(domain);
            }
        }
    }

    public class UninstallRunner : MarshalByRefObject
    {
        public string[] Run(string[] answers)
        {
            using (var answerer = new DialogAnswerer(answers))
            {
                // The files must outlast the final message, however long it stays open.
                answerer.Before = dialog =>
                {
                    // Only the final "Hotovo" box is held open, for 1.5 s; if Uninstall.exe is
                    // gone by then, a marker line joins Shown and the caller's exact comparison
                    // fails.
                    if (dialog.Text != "Hotovo") return;
                    Thread.Sleep(1500);
                    if (!File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.exe"))) answerer.Shown.Add("files deleted while the message was open");
                };
                InstallerForm.Main(new[] { "/uninstall" });
                return answerer.Shown.ToArray();
            }
        }
    }

    // Answers the modal dialogs (under Mono, forms of their own) by clicking the named buttons in turn,
    // and records each as "caption: message".
    public class DialogAnswerer : IDisposable
    {
        /// <summary>
        /// Filled as "caption: message" in the order the dialogs are answered.
        /// </summary>
        public readonly List<string> Shown = new List<string>();
        /// <summary>
        /// Runs on the dialog while it is still open, just before its button is clicked.
        /// </summary>
        public Action<Form> Before;
        private readonly Queue<string> answers;
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, including inside a dialog's modal loop.
        /// </summary>
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };

        public DialogAnswerer(params string[] answers)
        {
            this.answers = new Queue<string>(answers);
            timer.Tick += (s, e) => AnswerOpenDialog();
            timer.Start();
        }

        /// <summary>
        /// Each tick answers at most one dialog; if no visible dialog has a button with the next
        /// expected text, nothing changes and the next tick tries again.
        /// </summary>
        private void AnswerOpenDialog()
        {
            foreach (Form dialog in Application.OpenForms)
            {
                // The wizard itself, hidden forms and an exhausted queue are skipped.
                if (dialog is InstallerForm || !dialog.Visible || answers.Count == 0) continue;
                foreach (Control c in dialog.Controls)
                {
                    if (c is Button button && button.Text == answers.Peek())
                    {
                        answers.Dequeue();
                        // The message text sits in a private field of the dialog form; without
                        // that field only the caption is recorded.
                        var text = dialog.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        Shown.Add(dialog.Text + (text == null ? "" : ": " + text.GetValue(dialog)));
                        Before?.Invoke(dialog);
                        button.PerformClick();
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Stopping the timer leaves any unused answers in the queue unanswered.
        /// </summary>
        public void Dispose()
        {
            timer.Dispose();
        }
    }
}
