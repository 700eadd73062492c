using BINProtocol;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuaroLio
{
    public partial class FrmMainInterface : Form
    {
        private InterfaceProtocol protocol = new InterfaceProtocol();
        private string ip;
        private int port;
        private string password;

        /// <summary>
        /// Control screen for a device found by the search; connects on the default port.
        /// </summary>
        public FrmMainInterface(string id, string type, string subtype, string name, string ip, string mac, string version, string password)
            : this(ip, InterfaceProtocol.DEFAULT_PORT, password)
        {
            showDevice(id, type, subtype, name, mac, version);
        }

        /// <summary>
        /// Control screen for a device given by address only.
        /// </summary>
        public FrmMainInterface(string ip, int port, string password)
        {
            InitializeComponent();
            this.ip = ip;
            this.port = port;
            this.password = password;
            showDevice("", "", "", "", "", "");
        }

        private void showDevice(string id, string type, string subtype, string name, string mac, string version)
        {
            string[][] fields =
            {
                new string[] { "ID", id }, new string[] { "Tipo", type }, new string[] { "Subtipo", subtype },
                new string[] { "Nome", name }, new string[] { "IP", ip + ":" + port }, new string[] { "MAC", mac },
                new string[] { "Versão", version }
            };
            lvDevice.Items.Clear();
            foreach (string[] f in fields)
                lvDevice.Items.Add(new ListViewItem(f));
        }

        private void FrmMainInterface_Load(object sender, EventArgs e)
        {
            setConnection("Conectando...", Color.Blue);
            protocol.Connect(ip, port, password,
                () => setConnection("Conectado", Color.Green),
                () => setConnection("Reconectando...", Color.DarkOrange),
                (status) =>
                {
                    lblStatus.Text = "Modo: " + status.deviceMode + "   RSSI: " + status.wifiRssi + " dBm";
                },
                (error) =>
                {
                    setConnection("Desconectado", Color.Red);
                    if (error != null)
                        showMessage(error, Color.Red);
                },
                (error) => showMessage(error, Color.Red));
        }

        private void FrmMainInterface_FormClosing(object sender, FormClosingEventArgs e)
        {
            protocol.Disconnect();
        }

        private void setConnection(string text, Color color)
        {
            lblConnection.ForeColor = color;
            lblConnection.Text = text;
        }

        private void showMessage(string text, Color color)
        {
            lblMessage.ForeColor = color;
            lblMessage.Text = text;
        }
    }
}
