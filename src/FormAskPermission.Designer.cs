namespace DeskUpdate.Notifier
{
    partial class FormAskPermission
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

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormAskPermission));
            this.lblAskForPermission = new System.Windows.Forms.Label();
            this.btnYes = new System.Windows.Forms.Button();
            this.btnNo = new System.Windows.Forms.Button();
            this.picPelvitia = new System.Windows.Forms.PictureBox();
            this.picDeskUpdate = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picPelvitia)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDeskUpdate)).BeginInit();
            this.SuspendLayout();
            // 
            // lblAskForPermission
            // 
            this.lblAskForPermission.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblAskForPermission.Location = new System.Drawing.Point(12, 65);
            this.lblAskForPermission.Name = "lblAskForPermission";
            this.lblAskForPermission.Size = new System.Drawing.Size(450, 229);
            this.lblAskForPermission.TabIndex = 0;
            this.lblAskForPermission.Text = resources.GetString("lblAskForPermission.Text");
            this.lblAskForPermission.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnYes
            // 
            this.btnYes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnYes.Location = new System.Drawing.Point(306, 297);
            this.btnYes.Name = "btnYes";
            this.btnYes.Size = new System.Drawing.Size(75, 23);
            this.btnYes.TabIndex = 1;
            this.btnYes.Text = "Ja";
            this.btnYes.UseVisualStyleBackColor = true;
            this.btnYes.Click += new System.EventHandler(this.btnYes_Click);
            // 
            // btnNo
            // 
            this.btnNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnNo.Location = new System.Drawing.Point(387, 297);
            this.btnNo.Name = "btnNo";
            this.btnNo.Size = new System.Drawing.Size(75, 23);
            this.btnNo.TabIndex = 2;
            this.btnNo.Text = "Nein";
            this.btnNo.UseVisualStyleBackColor = true;
            this.btnNo.Click += new System.EventHandler(this.btnNo_Click);
            // 
            // picPelvitia
            // 
            this.picPelvitia.Image = ((System.Drawing.Image)(resources.GetObject("picPelvitia.Image")));
            this.picPelvitia.Location = new System.Drawing.Point(12, 12);
            this.picPelvitia.Name = "picPelvitia";
            this.picPelvitia.Size = new System.Drawing.Size(104, 56);
            this.picPelvitia.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picPelvitia.TabIndex = 3;
            this.picPelvitia.TabStop = false;
            // 
            // picDeskUpdate
            // 
            this.picDeskUpdate.Image = global::DeskUpdate.Notifier.Properties.Resources.DeskUpdate;
            this.picDeskUpdate.Location = new System.Drawing.Point(366, 12);
            this.picDeskUpdate.Name = "picDeskUpdate";
            this.picDeskUpdate.Size = new System.Drawing.Size(96, 96);
            this.picDeskUpdate.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.picDeskUpdate.TabIndex = 4;
            this.picDeskUpdate.TabStop = false;
            // 
            // FormAskPermission
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(474, 332);
            this.Controls.Add(this.picDeskUpdate);
            this.Controls.Add(this.picPelvitia);
            this.Controls.Add(this.btnNo);
            this.Controls.Add(this.btnYes);
            this.Controls.Add(this.lblAskForPermission);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormAskPermission";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormAskPermission_FormClosing);
            this.Load += new System.EventHandler(this.FormAskPermission_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picPelvitia)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picDeskUpdate)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblAskForPermission;
        private System.Windows.Forms.Button btnYes;
        private System.Windows.Forms.Button btnNo;
        private System.Windows.Forms.PictureBox picPelvitia;
        private System.Windows.Forms.PictureBox picDeskUpdate;
    }
}
