using BINProtocol;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Xunit;

namespace QuaroLio.Tests
{
    public class MainInterfaceTests : LoopbackTest
    {
        [Fact]
        public void WrongPasswordEndsInSenhaInvalida()
        {
            var standIn = Devices.StandIn;
            using (var main = new FrmMainInterface("127.0.0.2", InterfaceProtocol.DEFAULT_PORT, "errada"))
            {
                main.Show();
                Label message = Ui.Find<Label>(main, "lblMessage");
                Assert.True(Ui.Wait(() => message.Text == "Senha Invalida"), message.Text);
                Assert.Equal("Desconectado", Ui.Find<Label>(main, "lblConnection").Text);
                Assert.Equal("", Ui.Find<Label>(main, "lblStatus").Text);
                main.Close();
            }
        }

        [Fact]
        public void ConnectingRightAfterADisconnectConnectsAndALaterFailureReachesNoFinishedOperation()
        {
            var standIn = Devices.StandIn;
            var calls = new List<string>();
            var protocol = new InterfaceProtocol();
            Func<string, bool> connect = ip => protocol.Connect(ip, "DEFAULT_DEVICE_PASSWORD", () => calls.Add("connect"),
                () => calls.Add("reconnect"), s => calls.Add("status"), e => calls.Add("disconnect"), e => calls.Add("fail"));
            Assert.True(connect("127.0.0.3"));
            Assert.True(Ui.Wait(() => calls.Contains("status")));
            calls.Clear();
            // Connect called right after Disconnect, without waiting for the disconnect callback,
            // still ends in a connect callback.
            protocol.Disconnect();
            Assert.True(connect("127.0.0.3"));
            Assert.True(Ui.Wait(() => calls.Contains("connect")), string.Join(", ", calls));

            Assert.True(protocol.Run(new GetSystemInfo(info => calls.Add("info"), e => calls.Add("info failed"))));
            Assert.True(Ui.Wait(() => calls.Contains("info")));

            calls.Clear();
            protocol.Disconnect();
            Assert.True(Ui.Wait(() => calls.Contains("disconnect")));
            Assert.True(connect("127.0.0.9"));
            Assert.True(Ui.Wait(() => calls.Contains("fail") && calls.Contains("reconnect")));
            // A one-second wait that ends false shows the finished operation's error callback was
            // not called.
            Assert.False(Ui.Wait(() => calls.Contains("info failed"), 1000));
            calls.Clear();
            // Disconnecting ends this connection before the test returns, and the disconnect
            // callback confirms it.
            protocol.Disconnect();
            Assert.True(Ui.Wait(() => calls.Contains("disconnect")));
        }
    }
}
