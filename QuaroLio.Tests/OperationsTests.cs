using BINProtocol;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuaroLio.Tests
{
    /// <summary>The control screen's operations, each run through its button against the stand-in.</summary>
    public class OperationsTests : LoopbackTest
    {
        static FrmMainInterface Open(string ip, string password)
        {
            var standIn = Devices.StandIn;
            var main = new FrmMainInterface(ip, InterfaceProtocol.DEFAULT_PORT, password);
            main.Show();
            Label status = Ui.Find<Label>(main, "lblStatus");
            // A status starting with Modo: marks a connection, and on timeout the message label
            // tells why.
            Assert.True(Ui.Wait(() => status.Text.StartsWith("Modo:")), Message(main));
            // The ID is awaited too, so the tests can read the identity list straight away.
            Assert.True(Ui.Wait(() => Field(main, "ID") != ""));
            return main;
        }

        static string Message(Form main)
        {
            return Ui.Find<Label>(main, "lblMessage").Text;
        }

        /// <summary>Clicks the button and waits for the operation's message.</summary>
        static string Click(Form main, string button, string expected)
        {
            // Clearing first lets the wait see the new message even when it is the same text as
            // the previous one.
            Ui.Find<Label>(main, "lblMessage").Text = "";
            Ui.Find<Button>(main, button).PerformClick();
            Assert.True(Ui.Wait(() => Message(main) != ""));
            Assert.Equal(expected, Message(main));
            return Message(main);
        }

        static object Shown(Form main)
        {
            return Ui.Find<PropertyGrid>(main, "pgData").SelectedObject;
        }

        static string Field(Form main, string name)
        {
            // Single throws if no row, or more than one, has this name in its first column. The
            // value is read from the second column.
            return Ui.Find<ListView>(main, "lvDevice").Items.Cast<ListViewItem>().Single(i => i.Text == name).SubItems[1].Text;
        }

        [Fact]
        public void OpenedByAddressShowsTheIdentityFromFinderInfo()
        {
            using (var main = Open("127.0.0.3", "DEFAULT_DEVICE_PASSWORD"))
            {
                Assert.True(Ui.Wait(() => Field(main, "ID") != ""));
                Assert.Equal("0077AA10", Field(main, "ID"));
                Assert.Equal("JE05C", Field(main, "Tipo"));
                Assert.Equal("SENSOR", Field(main, "Subtipo"));
                Assert.Equal("Deposito", Field(main, "Nome"));
                Assert.Equal("02:00:00:00:00:03", Field(main, "MAC"));
                Assert.Equal("0.9.1", Field(main, "Versão"));
                main.Close();
            }
        }

        [Fact]
        public void SystemInfoShowsTheFieldsOfEachPlatform()
        {
            using (var main = Open("127.0.0.1", "DEFAULT_DEVICE_PASSWORD"))
            {
                // Each device reports a different platform, named in the message, and the grid
                // shows the matching type.
                Click(main, "btnSysInfo", "Informações do sistema (SYS_INFO_TYPE_ESP8266)");
                var esp = Assert.IsType<GetSystemInfo.Esp8266SysInfo>(Shown(main));
                Assert.Equal(4u, esp.reason);
                Assert.Equal(0x40100000u, esp.epc1);
                Assert.Equal(1u, esp.device_mode);
                Assert.Equal(1u, esp.extern_rst_cnt);
                main.Close();
            }
            using (var main = Open("127.0.0.2", "portaria2024"))
            {
                Click(main, "btnSysInfo", "Informações do sistema (SYS_INFO_TYPE_STM32F0)");
                var stm = Assert.IsType<GetSystemInfo.STM32F0SysInfo>(Shown(main));
                Assert.Equal(1, stm.device_mode);
                Assert.Equal(0x04, stm.reason_reset);
                Assert.Equal(1, stm.iwatchdog_rst_cnt);
                Assert.Equal(0x11, stm.general_status_1);
                Assert.Equal(3, stm.exception_number);
                Assert.Equal(0x20000FF0u, stm.stack_addr);
                Assert.Equal(0x08001234u, stm.exec_addr);
                main.Close();
            }
            using (var main = Open("127.0.0.3", "DEFAULT_DEVICE_PASSWORD"))
            {
                Click(main, "btnSysInfo", "Informações do sistema (SYS_INFO_TYPE_RP2040)");
                var rp = Assert.IsType<GetSystemInfo.RP2040SysInfo>(Shown(main));
                Assert.Equal(-1, rp.exception_number);
                Assert.Equal(1, rp.others_rst_cnt);
                Assert.Equal(0x20041F00u, rp.STACK_addr);
                Assert.Equal(0x10001A11u, rp.LR_addr);
                main.Close();
            }
        }

        [Fact]
        public void WifiConfigurationWrittenIsReadBackAndResetRestoresTheDefaults()
        {
            using (var main = Open("127.0.0.1", "DEFAULT_DEVICE_PASSWORD"))
            {
                // Writing before any read is refused with this message.
                Click(main, "btnWriteConfig", "Leia a configuração antes de gravar");
                Click(main, "btnReadConfig", "Configuração lida");
                var wifi = Assert.IsType<SetDeviceConfigs.InputDataWifi>(Shown(main));
                Assert.Equal("RedeLocal", wifi.wifiSSID);
                Assert.Equal(6u, wifi.wifiChn);
                // The object in the property grid is edited in place, and the write sends what it
                // holds now.
                wifi.wifiSSID = "Oficina";
                wifi.wifiChn = 11;
                wifi.netIP = "10.1.2.3";
                Click(main, "btnWriteConfig", "Configuração gravada");

                Click(main, "btnReadConfig", "Configuração lida");
                wifi = Assert.IsType<SetDeviceConfigs.InputDataWifi>(Shown(main));
                Assert.Equal("Oficina", wifi.wifiSSID);
                Assert.Equal(11u, wifi.wifiChn);
                Assert.Equal("10.1.2.3", wifi.netIP);
                // The host name was not edited, so it keeps the device's name.
                Assert.Equal("Sala de maquinas", wifi.hostName);

                // The reset brings back the defaults, so the next read shows the original SSID and
                // channel again.
                Click(main, "btnReset", "Configuração padrão restaurada");
                Click(main, "btnReadConfig", "Configuração lida");
                wifi = Assert.IsType<SetDeviceConfigs.InputDataWifi>(Shown(main));
                Assert.Equal("RedeLocal", wifi.wifiSSID);
                Assert.Equal(6u, wifi.wifiChn);
                main.Close();
            }
        }

        [Fact]
        public void EthernetConfigurationWrittenIsReadBack()
        {
            using (var main = Open("127.0.0.2", "portaria2024"))
            {
                Click(main, "btnReadConfig", "Configuração lida");
                var eth = Assert.IsType<SetDeviceConfigs.InputDataEth>(Shown(main));
                Assert.Equal(1, eth.net_dhcp_en);
                eth.net_dhcp_en = 0;
                eth.net_dns_fix = 1;
                eth.net_ip = "10.9.8.7";
                eth.host_name = "portaria-1";
                Click(main, "btnWriteConfig", "Configuração gravada");

                Click(main, "btnReadConfig", "Configuração lida");
                eth = Assert.IsType<SetDeviceConfigs.InputDataEth>(Shown(main));
                Assert.Equal(0, eth.net_dhcp_en);
                Assert.Equal(1, eth.net_dns_fix);
                Assert.Equal("10.9.8.7", eth.net_ip);
                Assert.Equal("portaria-1", eth.host_name);
                // prot_auth reads back as the password this device was opened with.
                Assert.Equal("portaria2024", eth.prot_auth);
                // The reset puts the shared device back to its defaults for later tests.
                Click(main, "btnReset", "Configuração padrão restaurada");
                main.Close();
            }
        }

        [Fact]
        public void RestartInAModeShowsThatModeInTheStatus()
        {
            using (var main = Open("127.0.0.3", "DEFAULT_DEVICE_PASSWORD"))
            {
                ComboBox mode = Ui.Find<ComboBox>(main, "cbMode");
                Label status = Ui.Find<Label>(main, "lblStatus");
                // APP comes last, so the device is back in that mode when the loop ends.
                foreach (string m in new[] { "CONFIG", "UPDATER", "APP" })
                {
                    mode.SelectedItem = m;
                    Click(main, "btnRestart", "Reiniciando em modo " + m);
                    // The trailing space requires the mode to appear as a whole word in the
                    // status.
                    Assert.True(Ui.Wait(() => status.Text.StartsWith("Modo: " + m + " ")), status.Text);
                }
                main.Close();
            }
        }

        [Fact]
        public void OperationAskedWhenNotConnectedIsNotStarted()
        {
            using (var main = new FrmMainInterface("127.0.0.9", InterfaceProtocol.DEFAULT_PORT, "DEFAULT_DEVICE_PASSWORD"))
            {
                main.Show();
                Label connection = Ui.Find<Label>(main, "lblConnection");
                Assert.True(Ui.Wait(() => connection.Text == "Reconectando..."), connection.Text);
                // The failed connection has already left a message, which Click clears before it
                // waits.
                Assert.NotEqual("", Message(main));
                // An operation asked for while reconnecting is not started, and the message says
                // so.
                Click(main, "btnSysInfo", "Operação não iniciada: dispositivo desconectado ou ocupado");
                main.Close();
            }
        }

        /// <summary>Updates from a file as the "Atualizar firmware" button does once a file is chosen.</summary>
        static string Update(Form main, byte[] file, Action<string> onProgressText = null)
        {
            Label progress = Ui.Find<Label>(main, "lblProgress");
            // The handler runs on each change of the progress label and passes the new text to the
            // callback.
            EventHandler seen = (s, e) => onProgressText?.Invoke(progress.Text);
            progress.TextChanged += seen;
            Ui.Find<Label>(main, "lblMessage").Text = "";
            // updateFirmware is private and takes the file's path. Calling it through reflection
            // skips choosing a file.
            main.GetType().GetMethod("updateFirmware", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(main, new object[] { FirmwareFile.Save(file) });
            Assert.True(Ui.Wait(() => Message(main) != ""));
            // Unsubscribing keeps this callback from running during later updates on the same
            // screen.
            progress.TextChanged -= seen;
            return Message(main);
        }

        [Fact]
        public void FirmwareOfTwoBinariesIsFlashedWithProgressAndChecked()
        {
            var device = Devices.ByIp("127.0.0.1");
            var first = FirmwareFile.Binary(0x10000, 2500, 11);
            var second = FirmwareFile.Binary(0x40000, 700, 12);
            using (var main = Open("127.0.0.1", "DEFAULT_DEVICE_PASSWORD"))
            {
                var progress = new List<string>();
                // A system info asked during the flash waits for it and does not take its place.
                Assert.Equal("Firmware atualizado", Update(main, FirmwareFile.New("JE03A", first, second), text =>
                {
                    // At the first progress text a system info is asked for while the flash is
                    // still running, and its result is expected to appear after the update ends.
                    if (progress.Count == 0)
                        Ui.Find<Button>(main, "btnSysInfo").PerformClick();
                    progress.Add(text);
                }));
                // The system info that waited runs after the update and puts its result in the
                // property grid.
                Assert.True(Ui.Wait(() => Shown(main) is GetSystemInfo.Esp8266SysInfo), Message(main));
                // Progress texts count binaries from 1, and each binary reaches 100%.
                Assert.Contains("Binário 1 de 2: 100%", progress);
                Assert.Equal("Binário 2 de 2: 100%", progress.Last());
                Assert.Equal(100, Ui.Find<ProgressBar>(main, "pbFirmware").Value);
                Assert.Equal(first.Value, Enumerable.Range(0, 2500).Select(i => device.flash[0x10000u + (uint)i]));
                Assert.Equal(second.Value, Enumerable.Range(0, 700).Select(i => device.flash[0x40000u + (uint)i]));
                main.Close();
            }
        }

        [Fact]
        public void FirmwareFileErrorsSendNothingAndAFailedFlashCheckIsShown()
        {
            var device = Devices.ByIp("127.0.0.3");
            var binary = FirmwareFile.Binary(0x20000, 100, 21);
            using (var main = Open("127.0.0.3", "DEFAULT_DEVICE_PASSWORD"))
            {
                Assert.Equal("Arquivo de outro tipo de dispositivo", Update(main, FirmwareFile.New("JE03A", binary)));
                byte[] badMd5 = FirmwareFile.New("JE05C", binary);
                // The binary's data starts at offset 32, so byte 50 is data and the MD5 no longer
                // matches.
                badMd5[50] ^= 0x01;
                Assert.Equal("Arquivo inválido", Update(main, badMd5));
                // Neither refused file wrote anything at the binary's address.
                Assert.False(device.flash.ContainsKey(0x20000));

                // The device loses a byte after it was written and before it is checked.
                Assert.Equal("Flash check error [248]", Update(main, FirmwareFile.New("JE05C", binary), text =>
                {
                    // When the binary reaches 100%, a byte 16 bytes into the 100-byte binary is
                    // flipped, so the check that follows fails.
                    if (text == "Binário 1 de 1: 100%")
                        lock (device) { device.flash[0x20010] ^= 0xFF; }
                }));
                main.Close();
            }
        }
    }
}
