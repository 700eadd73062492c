using BINProtocol;
using System;
using System.Windows.Forms;

namespace QuaroLio
{
    public partial class FrmManualConnect : Form
    {
        private Action<string, int, string> onConfirm;

        /// <summary>
        /// Asks the device address, port and password; OK hands them to onConfirm, closing without
        /// OK calls nothing.
        /// </summary>
        public FrmManualConnect(Action<string, int, string> onConfirm)
        {
            InitializeComponent();
            this.onConfirm = onConfirm;
            nudPort.Value = InterfaceProtocol.DEFAULT_PORT;
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            onConfirm(txtIp.Text.Trim(), (int)nudPort.Value, txtPassword.Text);
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
