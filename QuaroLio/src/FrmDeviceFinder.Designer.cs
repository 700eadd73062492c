namespace QuaroLio
{
    partial class FrmDeviceFinder
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle4 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmDeviceFinder));
            this.dgDevices = new System.Windows.Forms.DataGridView();
            this.clType = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clIP = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.clSubtype = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.lblFinding = new System.Windows.Forms.Label();
            this.dataGridViewImageColumn1 = new System.Windows.Forms.DataGridViewImageColumn();
            this.btnConfig = new System.Windows.Forms.Button();
            this.btnInsert = new System.Windows.Forms.Button();
            this.btnSearch = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dgDevices)).BeginInit();
            this.SuspendLayout();
            // 
            // dgDevices
            // 
            this.dgDevices.AllowUserToAddRows = false;
            this.dgDevices.AllowUserToDeleteRows = false;
            this.dgDevices.AllowUserToResizeColumns = false;
            this.dgDevices.AllowUserToResizeRows = false;
            this.dgDevices.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgDevices.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dgDevices.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.dgDevices.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgDevices.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.clType,
            this.clIP,
            this.clName,
            this.clSubtype});
            this.dgDevices.Location = new System.Drawing.Point(2, 2);
            this.dgDevices.MultiSelect = false;
            this.dgDevices.Name = "dgDevices";
            this.dgDevices.ReadOnly = true;
            this.dgDevices.RowHeadersVisible = false;
            this.dgDevices.RowHeadersWidth = 51;
            this.dgDevices.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgDevices.Size = new System.Drawing.Size(613, 274);
            this.dgDevices.StandardTab = true;
            this.dgDevices.TabIndex = 0;
            this.dgDevices.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgDevices_CellMouseClick);
            this.dgDevices.CellMouseDoubleClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgDevices_CellMouseDoubleClick);
            // 
            // clType
            // 
            dataGridViewCellStyle1.NullValue = "JE03A";
            this.clType.DefaultCellStyle = dataGridViewCellStyle1;
            this.clType.HeaderText = "Tipo";
            this.clType.MaxInputLength = 16;
            this.clType.MinimumWidth = 6;
            this.clType.Name = "clType";
            this.clType.ReadOnly = true;
            this.clType.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clType.Width = 40;
            // 
            // clIP
            // 
            dataGridViewCellStyle2.NullValue = "255.255.255.255";
            this.clIP.DefaultCellStyle = dataGridViewCellStyle2;
            this.clIP.HeaderText = "IP";
            this.clIP.MaxInputLength = 32;
            this.clIP.MinimumWidth = 6;
            this.clIP.Name = "clIP";
            this.clIP.ReadOnly = true;
            this.clIP.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clIP.Width = 90;
            // 
            // clName
            // 
            dataGridViewCellStyle3.NullValue = "ABCDEFGHIJKLMNOPQRSTUWYXZ1234567";
            this.clName.DefaultCellStyle = dataGridViewCellStyle3;
            this.clName.HeaderText = "Nome";
            this.clName.MaxInputLength = 64;
            this.clName.MinimumWidth = 6;
            this.clName.Name = "clName";
            this.clName.ReadOnly = true;
            this.clName.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clName.Width = 240;
            // 
            // clSubtype
            // 
            dataGridViewCellStyle4.NullValue = "ABCDEFGHIJKLMNOPQRSTUWYXZ1234567";
            this.clSubtype.DefaultCellStyle = dataGridViewCellStyle4;
            this.clSubtype.HeaderText = "Subtipo";
            this.clSubtype.MaxInputLength = 64;
            this.clSubtype.MinimumWidth = 6;
            this.clSubtype.Name = "clSubtype";
            this.clSubtype.ReadOnly = true;
            this.clSubtype.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.clSubtype.Width = 240;
            // 
            // lblFinding
            // 
            this.lblFinding.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lblFinding.BackColor = System.Drawing.SystemColors.Control;
            this.lblFinding.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblFinding.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.lblFinding.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblFinding.Location = new System.Drawing.Point(191, 140);
            this.lblFinding.Name = "lblFinding";
            this.lblFinding.Size = new System.Drawing.Size(235, 42);
            this.lblFinding.TabIndex = 4;
            this.lblFinding.Text = "Procurando Dispositivos...";
            this.lblFinding.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dataGridViewImageColumn1
            // 
            this.dataGridViewImageColumn1.HeaderText = "S";
            this.dataGridViewImageColumn1.MinimumWidth = 6;
            this.dataGridViewImageColumn1.Name = "dataGridViewImageColumn1";
            this.dataGridViewImageColumn1.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridViewImageColumn1.Width = 20;
            // 
            // btnConfig
            // 
            this.btnConfig.Image = global::QuaroLio.Properties.Resources.settings32;
            this.btnConfig.Location = new System.Drawing.Point(570, 282);
            this.btnConfig.Name = "btnConfig";
            this.btnConfig.Size = new System.Drawing.Size(45, 39);
            this.btnConfig.TabIndex = 7;
            this.btnConfig.UseVisualStyleBackColor = true;
            // 
            // btnInsert
            // 
            this.btnInsert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnInsert.Image = global::QuaroLio.Properties.Resources.manual;
            this.btnInsert.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnInsert.Location = new System.Drawing.Point(296, 282);
            this.btnInsert.Name = "btnInsert";
            this.btnInsert.Size = new System.Drawing.Size(115, 39);
            this.btnInsert.TabIndex = 6;
            this.btnInsert.Text = "Manualmente";
            this.btnInsert.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnInsert.UseVisualStyleBackColor = true;
            this.btnInsert.Click += new System.EventHandler(this.btnInsert_Click);
            // 
            // btnSearch
            // 
            this.btnSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSearch.Image = global::QuaroLio.Properties.Resources.search32;
            this.btnSearch.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.btnSearch.Location = new System.Drawing.Point(114, 282);
            this.btnSearch.Name = "btnSearch";
            this.btnSearch.Size = new System.Drawing.Size(92, 39);
            this.btnSearch.TabIndex = 5;
            this.btnSearch.Text = "Procurar";
            this.btnSearch.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.btnSearch.UseVisualStyleBackColor = true;
            this.btnSearch.Click += new System.EventHandler(this.btnSearch_Click);
            // 
            // FrmDeviceFinder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(616, 331);
            this.Controls.Add(this.btnConfig);
            this.Controls.Add(this.btnInsert);
            this.Controls.Add(this.btnSearch);
            this.Controls.Add(this.lblFinding);
            this.Controls.Add(this.dgDevices);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(632, 370);
            this.MinimumSize = new System.Drawing.Size(632, 370);
            this.Name = "FrmDeviceFinder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "---";
            ((System.ComponentModel.ISupportInitialize)(this.dgDevices)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.DataGridView dgDevices;
        private System.Windows.Forms.Label lblFinding;
        private System.Windows.Forms.Button btnSearch;
        private System.Windows.Forms.Button btnInsert;
        private System.Windows.Forms.DataGridViewImageColumn dataGridViewImageColumn1;
        private System.Windows.Forms.Button btnConfig;
        private System.Windows.Forms.DataGridViewTextBoxColumn clType;
        private System.Windows.Forms.DataGridViewTextBoxColumn clIP;
        private System.Windows.Forms.DataGridViewTextBoxColumn clName;
        private System.Windows.Forms.DataGridViewTextBoxColumn clSubtype;
    }
}
