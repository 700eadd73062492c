using System.Drawing;
using System.Windows.Forms;
using Xunit;

namespace QuaroLio.Tests
{
    public class DeviceFinderTests : LoopbackTest
    {
        [Fact]
        public void SearchWithoutAnswerShowsNoDeviceFound()
        {
            using (var frm = new FrmDeviceFinder())
            {
                Button search = Ui.Find<Button>(frm, "btnSearch");
                Label finding = Ui.Find<Label>(frm, "lblFinding");
                Assert.False(search.Enabled);
                Assert.True(Ui.Wait(() => search.Enabled));
                Assert.Equal("Nenhum dispositivo encontrado!", finding.Text);
                Assert.Equal(Color.Red, finding.ForeColor);
                Assert.Equal(0, Ui.Find<DataGridView>(frm, "dgDevices").Rows.Count);
            }
        }
    }
}
