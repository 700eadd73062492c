/*
 * Looks up devices on the network, lists them in a grid and opens a device window for the one
 * picked. The constructor and the search button both call runFinder, whose callbacks fill the
 * shared devices list and the grid rows in the same order, so a grid row index is also an index
 * into devices. The password cache is shared by the right-click editor and the double-click
 * opener: an edited entry is the one passed when that device is next opened.
 */
using ObviNix;
using BINProtocol;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Timers;
using System.Windows.Forms;

namespace QuaroLio
{
    public partial class FrmDeviceFinder : Form
    {
        /// <summary>
        /// Set only when a search returns at least one device, so an empty or failed search leaves
        /// the previous list in place.
        /// </summary>
        private List<FinderDevice> devices;
        /// <summary>
        /// Cache of passwords per device, kept in memory only for the life of this form.
        /// </summary>
        private List<Passwords> passwords = new List<Passwords>();

        public FrmDeviceFinder()
        {
            InitializeComponent();
            this.Text = "BT Finder v" + Assembly.GetEntryAssembly().GetName().Version;

            // The search starts as soon as the form is built, with no click needed.
            runFinder();
        }

        private void runFinder()
        {
            FinderProtocol finder = new FinderProtocol();
            dgDevices.Rows.Clear();
            dgDevices.Update();
            // The search button stays off until a callback or a failed start puts it back, so two
            // searches cannot overlap from this form.
            btnSearch.Enabled = false;
            lblFinding.ForeColor = Color.Blue;
            lblFinding.Text = "Procurando dispositivos...";
            lblFinding.Show();

            // searchDevices takes a result callback and an error callback; a false return means
            // the search did not start, which is handled below.
            if (!finder.searchDevices
                ((devices) =>
                    {
                        btnSearch.Enabled = true;
                        if (devices.Count > 0)
                        {
                            this.devices = devices;

                            lblFinding.Text = "";
                            lblFinding.Hide();
                            // Rows are added in list order, so devices[i] stays matched to row i.
                            for (int i = 0; i < devices.Count; i++)
                            {
                                dgDevices.Rows.Add(new object[]
                                {
                                    devices[i].type,
                                    devices[i].ip,
                                    devices[i].name,
                                    devices[i].subtype
                                });
                            }

                            dgDevices.Update();
                        }
                        else
                        {
                            lblFinding.ForeColor = Color.Red;
                            lblFinding.Text = "Nenhum dispositivo encontrado!";
                            lblFinding.Show();
                        }
                    },
                    (error) =>
                    {
                        btnSearch.Enabled = true;
                        lblFinding.ForeColor = Color.Red;
                        lblFinding.Text = "Nenhum dispositivo encontrado!";
                        lblFinding.Show();
                        MessageBox.Show(error, "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                ))
            {
                lblFinding.ForeColor = Color.Red;
                lblFinding.Text = "Nenhum dispositivo encontrado!";
                lblFinding.Show();
                MessageBox.Show("Tente novamente!", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnSearch_Click(object sender, EventArgs e)
        {
            runFinder();
        }

        private void dgDevices_CellMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            // The bounds check covers header clicks (row -1) and a devices list that is null or
            // shorter than the grid.
            if (devices == null || e.RowIndex < 0 || e.RowIndex >= devices.Count)
                return;

            Passwords p = findPassword(devices[e.RowIndex].id, devices[e.RowIndex].type);

            FrmMainInterface frm = new FrmMainInterface(
                devices[e.RowIndex].id,
                devices[e.RowIndex].type,
                devices[e.RowIndex].subtype,
                devices[e.RowIndex].name,
                devices[e.RowIndex].ip,
                devices[e.RowIndex].mac,
                devices[e.RowIndex].version,
                p.password
                );

            frm.ShowDialog();
            // Searching again after the modal window closes refreshes the list with any change
            // made there.
            runFinder();
        }

        private void dgDevices_CellMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                if (devices == null || e.RowIndex < 0 || e.RowIndex >= devices.Count)
                    return;

                Passwords pass = findPassword(devices[e.RowIndex].id, devices[e.RowIndex].type);

                FrmPassword frm = new FrmPassword(
                    pass.id,
                    pass.password,
                    (p) =>
                    {
                        // pass is the same object held in passwords, so setting its field here
                        // updates the cache entry in place.
                        if (!p.Equals(pass.password))
                            pass.password = p;
                    }
                    );
                frm.ShowDialog();
            }
        }

        private void btnInsert_Click(object sender, EventArgs e)
        {
            // ok turns true only if FrmManualConnect invokes the callback; closing it without that
            // opens nothing.
            bool ok = false;
            string ip = "";
            int port = 0;
            string pass = "";
            FrmManualConnect frm = new FrmManualConnect(
                (_ip, _port, _pass) => {
                    ip = _ip;
                    port = _port;
                    pass = _pass;
                    ok = true;

                });
            frm.ShowDialog();

            if (ok)
            {
                FrmMainInterface frmInterface = new FrmMainInterface(ip, port, pass);
                frmInterface.ShowDialog();
                runFinder();
            }
        }

        private Passwords findPassword(string id, string type)
        {
            // Linear search matching on both id and type; for example, the same id with another
            // type counts as a different entry.
            for (int i = 0; i < passwords.Count; i++)
            {
                if (passwords[i].id.Equals(id) && passwords[i].type.Equals(type))
                    return passwords[i];
            }

            // A missing entry is created with a fixed default password and stored, so later calls
            // return this same object.
            Passwords s = new Passwords();
            s.id = id;
            s.type = type;
            s.password = "DEFAULT_DEVICE_PASSWORD";
            passwords.Add(s);

            return s;
        }

        /// <summary>
        /// A class, not a struct, so callers that change password change the cached entry.
        /// </summary>
        private class Passwords
        {
            public string id;
            public string type;
            public string password;
        }
    }
}
