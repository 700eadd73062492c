namespace QuaroLio
{
    partial class FrmMainInterface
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
            this.lvDevice = new System.Windows.Forms.ListView();
            this.clField = new System.Windows.Forms.ColumnHeader();
            this.clValue = new System.Windows.Forms.ColumnHeader();
            this.lblConnection = new System.Windows.Forms.Label();
            this.lblStatus = new System.Windows.Forms.Label();
            this.lblMessage = new System.Windows.Forms.Label();
            this.btnSysInfo = new System.Windows.Forms.Button();
            this.btnReadConfig = new System.Windows.Forms.Button();
            this.btnWriteConfig = new System.Windows.Forms.Button();
            this.btnReset = new System.Windows.Forms.Button();
            this.btnRestart = new System.Windows.Forms.Button();
            this.btnFirmware = new System.Windows.Forms.Button();
            this.pgData = new System.Windows.Forms.PropertyGrid();
            this.cbMode = new System.Windows.Forms.ComboBox();
            this.pbFirmware = new System.Windows.Forms.ProgressBar();
            this.lblProgress = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // lvDevice
            // 
            this.lvDevice.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.clField,
            this.clValue});
            this.lvDevice.FullRowSelect = true;
            this.lvDevice.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvDevice.Location = new System.Drawing.Point(12, 12);
            this.lvDevice.Name = "lvDevice";
            this.lvDevice.Size = new System.Drawing.Size(260, 160);
            this.lvDevice.TabIndex = 0;
            this.lvDevice.UseCompatibleStateImageBehavior = false;
            this.lvDevice.View = System.Windows.Forms.View.Details;
            // 
            // clField
            // 
            this.clField.Text = "Campo";
            this.clField.Width = 70;
            // 
            // clValue
            // 
            this.clValue.Text = "Valor";
            this.clValue.Width = 180;
            // 
            // lblConnection
            // 
            this.lblConnection.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblConnection.Location = new System.Drawing.Point(12, 180);
            this.lblConnection.Name = "lblConnection";
            this.lblConnection.Size = new System.Drawing.Size(260, 22);
            this.lblConnection.TabIndex = 1;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 205);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(260, 20);
            this.lblStatus.TabIndex = 2;
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 228);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(260, 40);
            this.lblMessage.TabIndex = 3;
            // 
            // btnSysInfo
            // 
            this.btnSysInfo.Location = new System.Drawing.Point(12, 280);
            this.btnSysInfo.Name = "btnSysInfo";
            this.btnSysInfo.Size = new System.Drawing.Size(112, 28);
            this.btnSysInfo.TabIndex = 4;
            this.btnSysInfo.Text = "Info. do sistema";
            this.btnSysInfo.UseVisualStyleBackColor = true;
            this.btnSysInfo.Click += new System.EventHandler(this.btnSysInfo_Click);
            // 
            // btnReadConfig
            // 
            this.btnReadConfig.Location = new System.Drawing.Point(130, 280);
            this.btnReadConfig.Name = "btnReadConfig";
            this.btnReadConfig.Size = new System.Drawing.Size(112, 28);
            this.btnReadConfig.TabIndex = 5;
            this.btnReadConfig.Text = "Ler configuração";
            this.btnReadConfig.UseVisualStyleBackColor = true;
            this.btnReadConfig.Click += new System.EventHandler(this.btnReadConfig_Click);
            // 
            // btnWriteConfig
            // 
            this.btnWriteConfig.Location = new System.Drawing.Point(248, 280);
            this.btnWriteConfig.Name = "btnWriteConfig";
            this.btnWriteConfig.Size = new System.Drawing.Size(112, 28);
            this.btnWriteConfig.TabIndex = 6;
            this.btnWriteConfig.Text = "Gravar configuração";
            this.btnWriteConfig.UseVisualStyleBackColor = true;
            this.btnWriteConfig.Click += new System.EventHandler(this.btnWriteConfig_Click);
            // 
            // btnReset
            // 
            this.btnReset.Location = new System.Drawing.Point(366, 280);
            this.btnReset.Name = "btnReset";
            this.btnReset.Size = new System.Drawing.Size(112, 28);
            this.btnReset.TabIndex = 7;
            this.btnReset.Text = "Restaurar padrão";
            this.btnReset.UseVisualStyleBackColor = true;
            this.btnReset.Click += new System.EventHandler(this.btnReset_Click);
            // 
            // btnRestart
            // 
            this.btnRestart.Location = new System.Drawing.Point(130, 315);
            this.btnRestart.Name = "btnRestart";
            this.btnRestart.Size = new System.Drawing.Size(112, 28);
            this.btnRestart.TabIndex = 8;
            this.btnRestart.Text = "Reiniciar";
            this.btnRestart.UseVisualStyleBackColor = true;
            this.btnRestart.Click += new System.EventHandler(this.btnRestart_Click);
            // 
            // btnFirmware
            // 
            this.btnFirmware.Location = new System.Drawing.Point(248, 315);
            this.btnFirmware.Name = "btnFirmware";
            this.btnFirmware.Size = new System.Drawing.Size(112, 28);
            this.btnFirmware.TabIndex = 9;
            this.btnFirmware.Text = "Atualizar firmware";
            this.btnFirmware.UseVisualStyleBackColor = true;
            this.btnFirmware.Click += new System.EventHandler(this.btnFirmware_Click);
            // 
            // pgData
            // 
            this.pgData.HelpVisible = false;
            this.pgData.Location = new System.Drawing.Point(284, 12);
            this.pgData.Name = "pgData";
            this.pgData.Size = new System.Drawing.Size(300, 256);
            this.pgData.TabIndex = 10;
            this.pgData.ToolbarVisible = false;
            // 
            // cbMode
            // 
            this.cbMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbMode.Items.AddRange(new object[] {
            "APP",
            "CONFIG",
            "UPDATER"});
            this.cbMode.Location = new System.Drawing.Point(12, 319);
            this.cbMode.Name = "cbMode";
            this.cbMode.Size = new System.Drawing.Size(112, 21);
            this.cbMode.TabIndex = 11;
            // 
            // pbFirmware
            // 
            this.pbFirmware.Location = new System.Drawing.Point(12, 352);
            this.pbFirmware.Name = "pbFirmware";
            this.pbFirmware.Size = new System.Drawing.Size(352, 20);
            this.pbFirmware.TabIndex = 12;
            // 
            // lblProgress
            // 
            this.lblProgress.Location = new System.Drawing.Point(370, 355);
            this.lblProgress.Name = "lblProgress";
            this.lblProgress.Size = new System.Drawing.Size(214, 20);
            this.lblProgress.TabIndex = 13;
            // 
            // FrmMainInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(596, 384);
            this.Controls.Add(this.lvDevice);
            this.Controls.Add(this.lblConnection);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.pgData);
            this.Controls.Add(this.cbMode);
            this.Controls.Add(this.btnSysInfo);
            this.Controls.Add(this.btnReadConfig);
            this.Controls.Add(this.btnWriteConfig);
            this.Controls.Add(this.btnReset);
            this.Controls.Add(this.btnRestart);
            this.Controls.Add(this.btnFirmware);
            this.Controls.Add(this.pbFirmware);
            this.Controls.Add(this.lblProgress);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "FrmMainInterface";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Dispositivo";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FrmMainInterface_FormClosing);
            this.Load += new System.EventHandler(this.FrmMainInterface_Load);
            this.ResumeLayout(false);

        }

        #endregion
        private System.Windows.Forms.ListView lvDevice;
        private System.Windows.Forms.ColumnHeader clField;
        private System.Windows.Forms.ColumnHeader clValue;
        private System.Windows.Forms.Label lblConnection;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Label lblMessage;
        private System.Windows.Forms.Button btnSysInfo;
        private System.Windows.Forms.Button btnReadConfig;
        private System.Windows.Forms.Button btnWriteConfig;
        private System.Windows.Forms.Button btnReset;
        private System.Windows.Forms.Button btnRestart;
        private System.Windows.Forms.Button btnFirmware;
        private System.Windows.Forms.PropertyGrid pgData;
        private System.Windows.Forms.ComboBox cbMode;
        private System.Windows.Forms.ProgressBar pbFirmware;
        private System.Windows.Forms.Label lblProgress;
    }
}
