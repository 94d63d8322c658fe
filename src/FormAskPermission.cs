/*
 * Consent dialog that can only be dismissed by answering. The system-menu close item is grayed,
 * and FormClosing cancels every close while DialogResult is still the default Cancel, except at
 * Windows shutdown. The chosen Yes or No stays in DialogResult for the owner's FormClosed handler
 * to read.
 */
using System;
using System.Windows.Forms;

namespace DeskUpdate.Notifier
{
    public partial class FormAskPermission : Form
    {
        public FormAskPermission()
        {
            InitializeComponent();
            // Cancel stands for "no answer yet"; FormClosing relies on it to block closing.
            this.DialogResult = DialogResult.Cancel;
            btnYes.Text = Properties.Resources.Yes;
            btnNo.Text = Properties.Resources.No;
            lblAskForPermission.Text = Properties.Resources.AskForPermission;
            this.Text = Properties.Resources.AskForPermissionTitle;
            // Disable closing
            NativeMethods.EnableMenuItem(NativeMethods.GetSystemMenu(this.Handle, false), NativeMethods.SC_CLOSE, NativeMethods.MF_GRAYED);
        }

        private void btnYes_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Yes;
            this.Close();
        }

        private void btnNo_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.No;
            this.Close();
        }

        private void FormAskPermission_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (e.CloseReason != CloseReason.WindowsShutDown)
            {
                // The |= keeps a cancel already set by an earlier handler.
                e.Cancel |= !(this.DialogResult == DialogResult.Yes || this.DialogResult == DialogResult.No);
            }
        }

        private void FormAskPermission_Load(object sender, EventArgs e)
        {
            // Raised explicitly because it opens from a process that has no other visible window.
            this.Activate();
            this.BringToFront();
        }
    }
}
