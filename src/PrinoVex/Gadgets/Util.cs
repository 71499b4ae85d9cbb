using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using PrinoVex.UIFramework;

namespace PrinoVex.Gadgets
{
    /// <summary>
    /// Message boxes, web links, the start-up checks and the licence questions.
    /// </summary>
    public static class Util
    {
        /// <summary>
        /// Caption of the boxes that have no caption of their own.
        /// </summary>
        private static string Caption
        {
            get { return Settings.GetSettingValue("AppName"); }
        }

        /// <summary>
        /// Shows a message box.
        /// </summary>
        /// <param name="caption">Caption of the box</param>
        /// <param name="text">Message</param>
        /// <param name="choice">OK or Yes/No buttons</param>
        /// <returns>The button the user pressed</returns>
        public static DialogResult ShowAlert(string caption, string text, Choice choice = Choice.OK)
        {
            if (choice == Choice.YESNO)
            {
                return MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            return MessageBox.Show(text, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Shows the product, its version and its web site.
        /// </summary>
        public static void ShowAboutUs(string product, string version, string site)
        {
            ShowAlert("About " + product, product + Environment.NewLine + "Version " + version + Environment.NewLine + site);
        }

        /// <summary>
        /// Opens a web address in the browser; tells the user when that fails.
        /// </summary>
        /// <param name="url">The address</param>
        public static void LaunchWebsite(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Exception)
            {
                ShowAlert(Caption, "Could not open " + url + ".");
            }
        }

        /// <summary>
        /// Checks what the requisite asks for. At start-up it speaks only when a check fails;
        /// otherwise it also confirms success.
        /// </summary>
        /// <param name="req">What to check</param>
        /// <param name="startUp">True for the start-up check</param>
        /// <returns>True when every check passed</returns>
        public static bool CheckPrerequisite(Requisite req, bool startUp)
        {
            bool met = true;
            if (req != null && req.AccessToFileSystem)
            {
                string file = Path.Combine(Application.StartupPath, "~prerequisite.tmp");
                try
                {
                    File.WriteAllText(file, "test");
                    File.Delete(file);
                    met = !File.Exists(file);
                }
                catch (Exception)
                {
                    met = false;
                }
            }

            if (!met)
            {
                ShowAlert(Caption, "The program cannot create and delete files in its folder (" + Application.StartupPath + "). Recovery needs that folder to be writable.");
            }
            else if (!startUp)
            {
                ShowAlert(Caption, "All prerequisites are met.");
            }
            return met;
        }

        /// <summary>
        /// Asks the licence server whether this copy is registered.
        /// </summary>
        public static bool IsFullVersion()
        {
            return LicenceServer.IsRegistered();
        }

        /// <summary>
        /// Asks the user for the activation key, sends it to the licence server and tells the
        /// user the result.
        /// </summary>
        /// <param name="caption">Caption of the dialog</param>
        public static void ActivateProduct(string caption)
        {
            string key = AskForKey(caption);
            if (key == null)
            {
                return;
            }
            if (LicenceServer.Activate(key))
            {
                ShowAlert(caption, "The product is activated. Please restart the program.");
            }
            else
            {
                ShowAlert(caption, "The activation key was refused.");
            }
        }

        /// <summary>
        /// Small dialog asking for the key; null when cancelled.
        /// </summary>
        private static string AskForKey(string caption)
        {
            using (Form dialog = new Form())
            {
                Label label = new Label();
                TextBox keyBox = new TextBox();
                Button okButton = new Button();
                Button cancelButton = new Button();

                label.Text = "Enter the activation key:";
                label.Location = new Point(12, 12);
                label.AutoSize = true;
                keyBox.Name = "keyBox";
                keyBox.Location = new Point(12, 36);
                keyBox.Width = 300;
                okButton.Text = "OK";
                okButton.DialogResult = DialogResult.OK;
                okButton.Location = new Point(156, 70);
                cancelButton.Text = "Cancel";
                cancelButton.DialogResult = DialogResult.Cancel;
                cancelButton.Location = new Point(237, 70);

                dialog.Text = caption;
                dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
                dialog.StartPosition = FormStartPosition.CenterParent;
                dialog.MinimizeBox = false;
                dialog.MaximizeBox = false;
                dialog.ShowInTaskbar = false;
                dialog.ClientSize = new Size(324, 105);
                dialog.Controls.AddRange(new Control[] { label, keyBox, okButton, cancelButton });
                dialog.AcceptButton = okButton;
                dialog.CancelButton = cancelButton;

                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return null;
                }
                return keyBox.Text.Trim();
            }
        }
    }
}
