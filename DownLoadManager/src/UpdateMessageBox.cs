using System;
using System.Drawing;
using System.Windows.Forms;

namespace DownLoadManager
{
    /// <summary>
    /// Offers the newer version: Update sets UpdateSelected, Later leaves it false.
    /// </summary>
    public class UpdateMessageBox : Form
    {
        public UpdateMessageBox()
        {
            Text = "Learning Download Manager";
            ClientSize = new Size(360, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MaximizeBox = MinimizeBox = false;
            var message = new Label { Text = "A new version of Learning Download Manager is available. Do you want to update now?", Location = new Point(12, 12), Size = new Size(336, 40) };
            var update = new Button { Name = "btnUpdate", Text = "Update", Location = new Point(184, 70), DialogResult = DialogResult.OK };
            var later = new Button { Name = "btnLater", Text = "Later", Location = new Point(268, 70), DialogResult = DialogResult.Cancel };
            update.Click += (sender, e) => UpdateSelected = true;
            Controls.AddRange(new Control[] { message, update, later });
            AcceptButton = update;
            CancelButton = later;

            // The caller never disposes this dialog; a finalizer touching its window while the
            // process exits would hold the exit up.
            GC.SuppressFinalize(this);
        }

        public bool UpdateSelected { get; set; }
    }
}
