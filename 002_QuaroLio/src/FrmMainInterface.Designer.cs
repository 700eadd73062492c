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
            // FrmMainInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(284, 276);
            this.Controls.Add(this.lvDevice);
            this.Controls.Add(this.lblConnection);
            this.Controls.Add(this.lblStatus);
            this.Controls.Add(this.lblMessage);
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
    }
}
