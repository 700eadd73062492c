using BINProtocol;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace QuaroLio.Tests
{
    public class DeviceFinderTests : LoopbackTest
    {
        /// <summary>
        /// Reads every cell of row i as a string, and the cast throws if a cell holds anything
        /// else. The expected rows below show the column order: type, IP, name, subtype.
        /// </summary>
        static string[] Row(DataGridView grid, int i)
        {
            return grid.Rows[i].Cells.Cast<DataGridViewCell>().Select(c => (string)c.Value).ToArray();
        }

        static FrmDeviceFinder OpenFinder(out DataGridView grid, out Button search)
        {
            var standIn = Devices.StandIn;
            var frm = new FrmDeviceFinder();
            frm.Show();
            grid = Ui.Find<DataGridView>(frm, "dgDevices");
            search = Ui.Find<Button>(frm, "btnSearch");
            // An out parameter can't be used inside a lambda, so the button is copied to a local
            // for the wait. The wait ends when the button is enabled again, which these tests take
            // as the end of the search started on show.
            Button button = search;
            Assert.True(Ui.Wait(() => button.Enabled));
            return frm;
        }

        [Fact]
        public void SearchWithoutAnswerShowsNoDeviceFound()
        {
            Environment.SetEnvironmentVariable("OBVINIX_FINDER_ADDRESS", "127.0.0.9");
            try
            {
                using (var frm = new FrmDeviceFinder())
                {
                    Button search = Ui.Find<Button>(frm, "btnSearch");
                    Label finding = Ui.Find<Label>(frm, "lblFinding");
                    // The form is never shown, yet its button starts disabled and becomes enabled
                    // once the unanswered search gives up.
                    Assert.False(search.Enabled);
                    Assert.True(Ui.Wait(() => search.Enabled));
                    Assert.Equal("Nenhum dispositivo encontrado!", finding.Text);
                    Assert.Equal(Color.Red, finding.ForeColor);
                    Assert.Equal(0, Ui.Find<DataGridView>(frm, "dgDevices").Rows.Count);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("OBVINIX_FINDER_ADDRESS", "127.0.0.1");
            }
        }

        [Fact]
        public void SearchOnStartListsEachDeviceOnce()
        {
            using (var frm = OpenFinder(out DataGridView grid, out Button search))
            {
                Assert.Equal(3, grid.Rows.Count);
                var rows = Enumerable.Range(0, 3).Select(i => Row(grid, i)).OrderBy(r => r[1]).ToArray();
                Assert.Equal(new[] { "JE03A", "127.0.0.1", "Sala de maquinas", "PADRAO" }, rows[0]);
                Assert.Equal(new[] { "JE04B", "127.0.0.2", "Portaria", "MODULO" }, rows[1]);
                Assert.Equal(new[] { "JE05C", "127.0.0.3", "Deposito", "SENSOR" }, rows[2]);
            }
        }

        [Fact]
        public void SearchButtonRefreshesTheList()
        {
            using (var frm = OpenFinder(out DataGridView grid, out Button search))
            {
                var device = Devices.ByIp("127.0.0.3");
                string before = device.name;
                device.name = "Deposito novo";
                try
                {
                    search.PerformClick();
                    // The click disables the button at once, and it is enabled again when the new
                    // search ends.
                    Assert.False(search.Enabled);
                    Assert.True(Ui.Wait(() => search.Enabled));
                    Assert.Equal(3, grid.Rows.Count);
                    Assert.Contains(Enumerable.Range(0, 3), i => Row(grid, i)[2] == "Deposito novo");
                }
                finally
                {
                    device.name = before;
                }
            }
        }

        [Fact]
        public void OneFinderSearchingAgainListsWhatAnswersThatSearch()
        {
            var device = Devices.ByIp("127.0.0.3");
            var finder = new ObviNix.FinderProtocol();
            List<ObviNix.FinderDevice> first = null, second = null;
            // searchDevices returns true when it starts a search. The first list is awaited before
            // the rename, so it holds the old name.
            Assert.True(finder.searchDevices(d => first = d, e => { }));
            Assert.True(Ui.Wait(() => first != null));
            string before = device.name;
            device.name = "Deposito novo";
            try
            {
                Assert.True(finder.searchDevices(d => second = d, e => { }));
                Assert.True(Ui.Wait(() => second != null));
            }
            finally
            {
                device.name = before;
            }
            // The checks sit after the finally block, so the name is restored even when a wait
            // fails. The first list keeping the old name shows that the second search built a new
            // list instead of changing the first.
            Assert.Equal(3, second.Count);
            Assert.Equal("Deposito novo", second.Single(d => d.ip == "127.0.0.3").name);
            Assert.Equal(before, first.Single(d => d.ip == "127.0.0.3").name);
        }

        [Fact]
        public void DoubleClickConnectsWithTheDefaultPasswordAndSearchesAgainAfter()
        {
            using (var frm = OpenFinder(out DataGridView grid, out Button search))
            {
                // Single throws unless exactly one row has this IP, so the row is found whatever
                // order the answers came in.
                int row = Enumerable.Range(0, 3).Single(i => Row(grid, i)[1] == "127.0.0.1");
                // The raised handler shows the control screen modally, so WithDialog checks it
                // from a timer while the dialog runs and then closes it.
                Ui.WithDialog<FrmMainInterface>(
                    () => Ui.Raise(frm, "dgDevices_CellMouseDoubleClick", Ui.RowMouse(row, MouseButtons.Left, 2)),
                    main =>
                    {
                        Label status = Ui.Find<Label>(main, "lblStatus");
                        // The status text is passed as the failure message, so a timeout shows the
                        // status that was reached.
                        Assert.True(Ui.Wait(() => status.Text.StartsWith("Modo: APP")), status.Text);
                        Assert.Equal("Conectado", Ui.Find<Label>(main, "lblConnection").Text);
                        Assert.Contains(Ui.Find<ListView>(main, "lvDevice").Items.Cast<ListViewItem>(),
                            i => i.SubItems[1].Text == "00A1B2C3");
                    });
                // Closing the control screen makes the finder start a new search, seen as the
                // button going disabled and then enabled again.
                Assert.False(search.Enabled);
                Assert.True(Ui.Wait(() => search.Enabled));
            }
        }

        [Fact]
        public void RightClickChangesThePasswordUsedByTheNextDoubleClick()
        {
            using (var frm = OpenFinder(out DataGridView grid, out Button search))
            {
                int row = Enumerable.Range(0, 3).Single(i => Row(grid, i)[1] == "127.0.0.2");
                // A right click opens the password dialog for that row, showing the device ID and
                // the default password. OK stores the new password for that row.
                Ui.WithDialog<FrmPassword>(
                    () => Ui.Raise(frm, "dgDevices_CellMouseClick", Ui.RowMouse(row, MouseButtons.Right, 1)),
                    dialog =>
                    {
                        Assert.Equal("00D4E5F6", Ui.Find<Label>(dialog, "lblIdValue").Text);
                        TextBox password = Ui.Find<TextBox>(dialog, "txtPassword");
                        Assert.Equal("DEFAULT_DEVICE_PASSWORD", password.Text);
                        password.Text = "portaria2024";
                        Ui.Find<Button>(dialog, "btnOk").PerformClick();
                    });
                Ui.WithDialog<FrmMainInterface>(
                    () => Ui.Raise(frm, "dgDevices_CellMouseDoubleClick", Ui.RowMouse(row, MouseButtons.Left, 2)),
                    main =>
                    {
                        Label status = Ui.Find<Label>(main, "lblStatus");
                        Assert.True(Ui.Wait(() => status.Text.StartsWith("Modo:")), Ui.Find<Label>(main, "lblMessage").Text);
                    });
                Assert.True(Ui.Wait(() => search.Enabled));
            }
        }

        [Fact]
        public void ManualDialogOpensTheControlScreenOnlyWhenConfirmed()
        {
            using (var frm = OpenFinder(out DataGridView grid, out Button search))
            {
                Button insert = Ui.Find<Button>(frm, "btnInsert");
                // Closing the manual dialog without OK opens no control screen and starts no new
                // search, so the button stays enabled.
                Ui.WithDialog<FrmManualConnect>(() => insert.PerformClick(), dialog => dialog.Close());
                Assert.Empty(Application.OpenForms.OfType<FrmMainInterface>());
                Assert.True(search.Enabled);

                // The dialogs are nested: the outer WithDialog watches for the control screen that
                // the inner manual dialog's OK leads to.
                Ui.WithDialog<FrmMainInterface>(
                    () => Ui.WithDialog<FrmManualConnect>(() => insert.PerformClick(), dialog =>
                    {
                        Assert.Equal(InterfaceProtocol.DEFAULT_PORT, (int)Ui.Find<NumericUpDown>(dialog, "nudPort").Value);
                        Ui.Find<TextBox>(dialog, "txtIp").Text = "127.0.0.2";
                        Ui.Find<TextBox>(dialog, "txtPassword").Text = "portaria2024";
                        Ui.Find<Button>(dialog, "btnOk").PerformClick();
                    }),
                    main =>
                    {
                        Label status = Ui.Find<Label>(main, "lblStatus");
                        Assert.True(Ui.Wait(() => status.Text.StartsWith("Modo:")), Ui.Find<Label>(main, "lblMessage").Text);
                        // A device entered by hand is listed as its IP and port joined by a colon.
                        Assert.Contains(Ui.Find<ListView>(main, "lvDevice").Items.Cast<ListViewItem>(),
                            i => i.SubItems[1].Text == "127.0.0.2:" + InterfaceProtocol.DEFAULT_PORT);
                    });
                Assert.True(Ui.Wait(() => search.Enabled));
            }
        }
    }
}
