using System;
using System.Windows.Forms;

namespace QuaroLio
{
    public partial class FrmPassword : Form
    {
        private Action<string> onConfirm;

        /// <summary>
        /// Shows the device id and its password for editing; OK hands the text to onConfirm.
        /// </summary>
        public FrmPassword(string id, string password, Action<string> onConfirm)
        {
            InitializeComponent();
            this.onConfirm = onConfirm;
            lblIdValue.Text = id;
            txtPassword.Text = password;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            onConfirm(txtPassword.Text);
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
