using BINProtocol;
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
    }
}
