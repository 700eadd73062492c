/*
 * Drives one device through a single InterfaceProtocol connection that is opened on Load and
 * closed on FormClosing. Connect's callbacks report connection changes, device mode and signal in
 * the labels. Each button builds one protocol request with its own success and error callbacks,
 * hands it to protocol.Run, and passes the returned flag to run. Results go to lvDevice for
 * identity, pgData for system info or editable configuration, and lblMessage for outcomes. Writing
 * needs a prior read, since the data written is the object shown in pgData, and firmware files are
 * checked against deviceType, which showDevice records.
 */
using BINProtocol;
using System;
using System.Drawing;
using System.Windows.Forms;

namespace QuaroLio
{
    public partial class FrmMainInterface : Form
    {
        /// <summary>
        /// Every request, Connect and Disconnect go through this one instance for the life of the
        /// form.
        /// </summary>
        private InterfaceProtocol protocol = new InterfaceProtocol();
        private string ip;
        private int port;
        private string password;
        /// <summary>
        /// Empty until an identity is shown, which, when the form was opened by address, waits for
        /// the GetFinderInfo answer; updateFirmware checks files against it.
        /// </summary>
        private string deviceType;
        /// <summary>
        /// True only when the form was opened by address; the first status callback clears it, so
        /// the identity is asked for at most once.
        /// </summary>
        private bool identify;

        /// <summary>
        /// Control screen for a device found by the search; connects on the default port.
        /// </summary>
        public FrmMainInterface(string id, string type, string subtype, string name, string ip, string mac, string version, string password)
            : this(ip, InterfaceProtocol.DEFAULT_PORT, password)
        {
            showDevice(id, type, subtype, name, mac, version);
            // The chained constructor set identify to true, and this line runs after it, so the
            // device's known identity is not asked for again.
            identify = false;
        }

        /// <summary>
        /// Control screen for a device given by address only.
        /// </summary>
        public FrmMainInterface(string ip, int port, string password)
        {
            // Must come first, because cbMode and lvDevice used below are created here.
            InitializeComponent();
            this.ip = ip;
            this.port = port;
            this.password = password;
            // Index 0 is "APP", so btnRestart always finds a selected item to parse.
            cbMode.SelectedIndex = 0;
            // ip and port are set above because showDevice reads them for the IP row; the empty
            // values keep all seven rows visible until the identity arrives.
            showDevice("", "", "", "", "", "");
            identify = true;
        }

        /// <summary>
        /// Shows seven Campo/Valor rows; the IP row joins the stored ip and port, e.g. port 5000
        /// gives the host followed by ":5000".
        /// </summary>
        private void showDevice(string id, string type, string subtype, string name, string mac, string version)
        {
            deviceType = type;
            string[][] fields =
            {
                new string[] { "ID", id }, new string[] { "Tipo", type }, new string[] { "Subtipo", subtype },
                new string[] { "Nome", name }, new string[] { "IP", ip + ":" + port }, new string[] { "MAC", mac },
                new string[] { "Versão", version }
            };
            // Clearing first makes a later call, such as after GetFinderInfo, replace the rows
            // instead of appending seven more.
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
                    // Opened by address only: the device's identity is asked once it answers.
                    if (identify)
                    {
                        // Cleared before the request starts, so a status arriving while it runs
                        // does not send a second one.
                        identify = false;
                        run(protocol.Run(new GetFinderInfo(
                            (info) => showDevice(info.id, info.type, info.subtype, info.name, info.mac, info.version),
                            showError)));
                    }
                },
                (error) =>
                {
                    setConnection("Desconectado", Color.Red);
                    // A null error only changes the connection label and keeps the last message on
                    // screen.
                    if (error != null)
                        showMessage(error, Color.Red);
                },
                showError);
        }

        private void FrmMainInterface_FormClosing(object sender, FormClosingEventArgs e)
        {
            protocol.Disconnect();
        }

        private void btnSysInfo_Click(object sender, EventArgs e)
        {
            run(protocol.Run(new GetSystemInfo(
                (data) =>
                {
                    // Shows the first non-null of the four system info objects; if all are null
                    // the grid is left empty.
                    pgData.SelectedObject = (object)data.esp8266SysInfo ?? (object)data.rp2040SysInfo ??
                        (object)data.stm32F0SysInfo ?? data.stm32F4SysInfo;
                    showMessage("Informações do sistema (" + data.sysinfotype + ")", Color.Green);
                },
                showError)));
        }

        private void btnReadConfig_Click(object sender, EventArgs e)
        {
            run(protocol.Run(new GetDeviceConfigs(
                (data) =>
                {
                    // The configuration is shown in SetDeviceConfigs' input types, so it can be
                    // edited and written back as it is.
                    if (data.devconftype == GetDeviceConfigs.DeviceConfigsType.DEV_CONF_TYPE_WIFI)
                    {
                        GetDeviceConfigs.DeviceConfigsWifi w = data.deviceConfigsWifi;
                        pgData.SelectedObject = new SetDeviceConfigs.InputDataWifi
                        {
                            hostName = w.hostName, wifiSSID = w.wifiSSID, wifiPass = w.wifiPass, wifiChn = w.wifiChn,
                            wifiMode = w.wifiMode, netDhcp = w.netDhcp, netIP = w.netIP, netMask = w.netMask,
                            netGtw = w.netGtw, netDNS = w.netDNS, authentication = w.authentication
                        };
                    }
                    else
                    {
                        // Any type other than Wi-Fi is treated as Ethernet.
                        GetDeviceConfigs.DeviceConfigsEth eth = data.deviceConfigsEth;
                        pgData.SelectedObject = new SetDeviceConfigs.InputDataEth
                        {
                            net_dhcp_en = eth.net_dhcp_en, net_dns_fix = eth.net_dns_fix, net_ip = eth.net_ip,
                            net_mask = eth.net_mask, net_gtw = eth.net_gtw, net_dns = eth.net_dns,
                            prot_auth = eth.prot_auth, host_name = eth.host_name
                        };
                    }
                    showMessage("Configuração lida", Color.Green);
                },
                showError)));
        }

        private void btnWriteConfig_Click(object sender, EventArgs e)
        {
            SetDeviceConfigs.InputData input = new SetDeviceConfigs.InputData();
            // A cast with "as" yields null for the other type, so at most one of these two fields
            // is set.
            input.inputDataWifi = pgData.SelectedObject as SetDeviceConfigs.InputDataWifi;
            input.inputDataEth = pgData.SelectedObject as SetDeviceConfigs.InputDataEth;
            if (input.inputDataWifi == null && input.inputDataEth == null)
            {
                showMessage("Leia a configuração antes de gravar", Color.Red);
                return;
            }
            // The type sent follows whichever input is set; both null was rejected above.
            input.type = (int)(input.inputDataWifi != null ? GetDeviceConfigs.DeviceConfigsType.DEV_CONF_TYPE_WIFI :
                GetDeviceConfigs.DeviceConfigsType.DEV_CONF_TYPE_ETH);
            run(protocol.Run(new SetDeviceConfigs(input,
                () => showMessage("Configuração gravada", Color.Green),
                showError)));
        }

        private void btnReset_Click(object sender, EventArgs e)
        {
            run(protocol.Run(new ResetDefaultConfigs(
                () => showMessage("Configuração padrão restaurada", Color.Green),
                showError)));
        }

        private void btnRestart_Click(object sender, EventArgs e)
        {
            RestartDeviceMode.InputData input = new RestartDeviceMode.InputData();
            // The combo texts must match DeviceMode names exactly, otherwise Enum.Parse throws.
            input.deviceMode = (InterfaceControl.DeviceMode)Enum.Parse(typeof(InterfaceControl.DeviceMode), (string)cbMode.SelectedItem);
            run(protocol.Run(new RestartDeviceMode(input,
                () => showMessage("Reiniciando em modo " + input.deviceMode, Color.Green),
                showError)));
        }

        private void btnFirmware_Click(object sender, EventArgs e)
        {
            // The using block disposes the dialog once the update request has been handed off.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    updateFirmware(dialog.FileName);
            }
        }

        private void updateFirmware(string fileName)
        {
            BinaryUtils.FileResult file = BinaryUtils.getBinariesNew(fileName, deviceType);
            if (file.fileError != BinaryUtils.FileError.FILE_OK)
            {
                // Errors other than INVALID_TYPE and OPEN_FILE all show as an invalid file.
                showMessage(file.fileError == BinaryUtils.FileError.INVALID_TYPE ? "Arquivo de outro tipo de dispositivo" :
                    file.fileError == BinaryUtils.FileError.OPEN_FILE ? "Não foi possível abrir o arquivo" : "Arquivo inválido", Color.Red);
                return;
            }
            FirmwareUpdate.InputData input = new FirmwareUpdate.InputData();
            input.fileResult = file;
            // Reset so a second update does not start from the previous run's value.
            pbFirmware.Value = 0;
            run(protocol.Run(new FirmwareUpdate(input,
                () => showMessage("Firmware atualizado", Color.Green),
                (progress) =>
                {
                    // ProgressBar.Value throws outside its 0 to 100 range, so the percent is
                    // clamped: 105 gives 100 and -3 gives 0.
                    pbFirmware.Value = Math.Max(0, Math.Min(100, progress.percent));
                    lblProgress.Text = "Binário " + progress.writingNum + " de " + progress.binariesNum + ": " + progress.percent + "%";
                },
                showError)));
        }

        /// <summary>Run returns false when the device is not connected or the work list is full.</summary>
        private void run(bool started)
        {
            // Only a failed start is reported here; success and failure of a started request
            // arrive later through its callbacks.
            if (!started)
                showMessage("Operação não iniciada: dispositivo desconectado ou ocupado", Color.Red);
        }

        private void setConnection(string text, Color color)
        {
            // Color is set before text so the new message never shows in the old color.
            lblConnection.ForeColor = color;
            lblConnection.Text = text;
        }

        private void showError(string error)
        {
            // Used as the error callback for Connect and for every request, so all failures appear
            // in red in lblMessage.
            showMessage(error, Color.Red);
        }

        private void showMessage(string text, Color color)
        {
            lblMessage.ForeColor = color;
            lblMessage.Text = text;
        }
    }
}
