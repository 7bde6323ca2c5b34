using System;
using System.Drawing;
using System.Windows.Forms;

namespace DownLoadManager
{
    /// <summary>
    /// Asks how a new download folder applies while files are unfinished. A choice sets
    /// SelectedOption to its text and IsPathChanged; closing the popup chooses nothing.
    /// </summary>
    public class DownloadPathChangePopup : Form
    {
        public DownloadPathChangePopup()
        {
            Text = "Change download path";
            ClientSize = new Size(380, 100);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MaximizeBox = MinimizeBox = false;
            AddOption("btnFutureDownloads", "Change path only for future downloads", 12);
            AddOption("btnRestartDownloads", "Cancel and restart all downloads in new location", 54);

            // The caller never disposes this dialog; a finalizer touching its window while the
            // process exits would hold the exit up.
            GC.SuppressFinalize(this);
        }

        public bool IsPathChanged { get; set; }

        public string SelectedOption { get; set; }

        private void AddOption(string name, string option, int top)
        {
            var button = new Button { Name = name, Text = option, Location = new Point(12, top), Size = new Size(356, 34) };
            button.Click += (sender, e) =>
            {
                SelectedOption = option;
                IsPathChanged = true;
                Close();
            };
            Controls.Add(button);
        }
    }
}
