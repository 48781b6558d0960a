namespace EvdaRex
{
    partial class frmMain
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMain));
            this.btnSettings = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnRemoteSupport = new System.Windows.Forms.Button();
            this.btnOpenFolderOUT = new System.Windows.Forms.Button();
            this.btnOpenFolderIn = new System.Windows.Forms.Button();
            this.btnShowBatch = new System.Windows.Forms.Button();
            this.btnContactUS = new System.Windows.Forms.Button();
            this.btnSignDirectory = new System.Windows.Forms.Button();
            this.Logo = new System.Windows.Forms.PictureBox();
            this.lblTitleTop = new System.Windows.Forms.Label();
            this.lblTitle = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.Logo)).BeginInit();
            this.SuspendLayout();
            // 
            // btnSettings
            // 
            this.btnSettings.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnSettings.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Bisque;
            this.btnSettings.FlatAppearance.MouseOverBackColor = System.Drawing.Color.AliceBlue;
            this.btnSettings.Image = ((System.Drawing.Image)(resources.GetObject("btnSettings.Image")));
            this.btnSettings.Location = new System.Drawing.Point(67, 169);
            this.btnSettings.Name = "btnSettings";
            this.btnSettings.Size = new System.Drawing.Size(44, 44);
            this.btnSettings.TabIndex = 17;
            this.btnSettings.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSettings.UseVisualStyleBackColor = true;
            this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
            // 
            // panel1
            // 
            this.panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panel1.Controls.Add(this.btnRemoteSupport);
            this.panel1.Controls.Add(this.btnOpenFolderOUT);
            this.panel1.Controls.Add(this.btnOpenFolderIn);
            this.panel1.Controls.Add(this.btnShowBatch);
            this.panel1.Controls.Add(this.btnSettings);
            this.panel1.Controls.Add(this.btnContactUS);
            this.panel1.Controls.Add(this.btnSignDirectory);
            this.panel1.Location = new System.Drawing.Point(128, 127);
            this.panel1.Margin = new System.Windows.Forms.Padding(20);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(393, 221);
            this.panel1.TabIndex = 6;
            // 
            // btnRemoteSupport
            // 
            this.btnRemoteSupport.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.btnRemoteSupport.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Bisque;
            this.btnRemoteSupport.FlatAppearance.MouseOverBackColor = System.Drawing.Color.AliceBlue;
            this.btnRemoteSupport.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoteSupport.Image")));
            this.btnRemoteSupport.Location = new System.Drawing.Point(117, 169);
            this.btnRemoteSupport.Name = "btnRemoteSupport";
            this.btnRemoteSupport.Size = new System.Drawing.Size(48, 44);
            this.btnRemoteSupport.TabIndex = 24;
            this.btnRemoteSupport.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnRemoteSupport.UseVisualStyleBackColor = true;
            this.btnRemoteSupport.Click += new System.EventHandler(this.btnRemoteSupport_Click);
            // 
            // btnOpenFolderOUT
            // 
            this.btnOpenFolderOUT.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnOpenFolderOUT.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Bisque;
            this.btnOpenFolderOUT.FlatAppearance.MouseOverBackColor = System.Drawing.Color.AliceBlue;
            this.btnOpenFolderOUT.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenFolderOUT.Image")));
            this.btnOpenFolderOUT.Location = new System.Drawing.Point(211, 169);
            this.btnOpenFolderOUT.Name = "btnOpenFolderOUT";
            this.btnOpenFolderOUT.Size = new System.Drawing.Size(44, 44);
            this.btnOpenFolderOUT.TabIndex = 23;
            this.btnOpenFolderOUT.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnOpenFolderOUT.UseVisualStyleBackColor = true;
            this.btnOpenFolderOUT.Click += new System.EventHandler(this.btnOpenFolderOUT_Click);
            // 
            // btnOpenFolderIn
            // 
            this.btnOpenFolderIn.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnOpenFolderIn.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Bisque;
            this.btnOpenFolderIn.FlatAppearance.MouseOverBackColor = System.Drawing.Color.AliceBlue;
            this.btnOpenFolderIn.Image = ((System.Drawing.Image)(resources.GetObject("btnOpenFolderIn.Image")));
            this.btnOpenFolderIn.Location = new System.Drawing.Point(163, 169);
            this.btnOpenFolderIn.Name = "btnOpenFolderIn";
            this.btnOpenFolderIn.Size = new System.Drawing.Size(44, 44);
            this.btnOpenFolderIn.TabIndex = 22;
            this.btnOpenFolderIn.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnOpenFolderIn.UseVisualStyleBackColor = true;
            this.btnOpenFolderIn.Click += new System.EventHandler(this.btnOpenFolderIn_Click);
            // 
            // btnShowBatch
            // 
            this.btnShowBatch.Image = ((System.Drawing.Image)(resources.GetObject("btnShowBatch.Image")));
            this.btnShowBatch.Location = new System.Drawing.Point(259, 169);
            this.btnShowBatch.Name = "btnShowBatch";
            this.btnShowBatch.Size = new System.Drawing.Size(44, 44);
            this.btnShowBatch.TabIndex = 6;
            this.btnShowBatch.UseVisualStyleBackColor = true;
            this.btnShowBatch.Click += new System.EventHandler(this.btnShowBatch_Click);
            // 
            // btnContactUS
            // 
            this.btnContactUS.Font = new System.Drawing.Font("Arial", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btnContactUS.Image = ((System.Drawing.Image)(resources.GetObject("btnContactUS.Image")));
            this.btnContactUS.Location = new System.Drawing.Point(14, 13);
            this.btnContactUS.Name = "btnContactUS";
            this.btnContactUS.Size = new System.Drawing.Size(171, 150);
            this.btnContactUS.TabIndex = 5;
            this.btnContactUS.Text = "פנה אלינו";
            this.btnContactUS.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnContactUS.UseVisualStyleBackColor = true;
            this.btnContactUS.Click += new System.EventHandler(this.btnTechSupport_Click);
            // 
            // btnSignDirectory
            // 
            this.btnSignDirectory.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btnSignDirectory.Image = ((System.Drawing.Image)(resources.GetObject("btnSignDirectory.Image")));
            this.btnSignDirectory.Location = new System.Drawing.Point(207, 13);
            this.btnSignDirectory.Name = "btnSignDirectory";
            this.btnSignDirectory.Size = new System.Drawing.Size(171, 150);
            this.btnSignDirectory.TabIndex = 4;
            this.btnSignDirectory.Text = "חתימה מרובת מסמכי PDF";
            this.btnSignDirectory.TextAlign = System.Drawing.ContentAlignment.BottomCenter;
            this.btnSignDirectory.UseVisualStyleBackColor = true;
            this.btnSignDirectory.Click += new System.EventHandler(this.btnSignDirectory_Click);
            // 
            // Logo
            // 
            this.Logo.ErrorImage = null;
            this.Logo.Image = ((System.Drawing.Image)(resources.GetObject("Logo.Image")));
            this.Logo.InitialImage = null;
            this.Logo.Location = new System.Drawing.Point(2, 1);
            this.Logo.Name = "Logo";
            this.Logo.Size = new System.Drawing.Size(672, 47);
            this.Logo.TabIndex = 9;
            this.Logo.TabStop = false;
            this.Logo.Click += new System.EventHandler(this.Logo_Click);
            // 
            // lblTitleTop
            // 
            this.lblTitleTop.AutoSize = true;
            this.lblTitleTop.Font = new System.Drawing.Font("Arial", 14.25F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblTitleTop.ForeColor = System.Drawing.Color.Black;
            this.lblTitleTop.Location = new System.Drawing.Point(124, 58);
            this.lblTitleTop.Name = "lblTitleTop";
            this.lblTitleTop.Size = new System.Drawing.Size(403, 23);
            this.lblTitleTop.TabIndex = 22;
            this.lblTitleTop.Text = "חתימה אלקטרונית מאושרת עבור ריבוי מסמכי PDF";
            // 
            // lblTitle
            // 
            this.lblTitle.Font = new System.Drawing.Font("Arial", 24F, ((System.Drawing.FontStyle)((System.Drawing.FontStyle.Bold | System.Drawing.FontStyle.Italic))), System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblTitle.ForeColor = System.Drawing.Color.DarkRed;
            this.lblTitle.Location = new System.Drawing.Point(2, 89);
            this.lblTitle.Name = "lblTitle";
            this.lblTitle.Size = new System.Drawing.Size(672, 36);
            this.lblTitle.TabIndex = 18;
            this.lblTitle.Text = "Zenviren - Printer -B Trial Version";
            this.lblTitle.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // frmMain
            // 
            this.AllowDrop = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.BackColor = System.Drawing.Color.LightGray;
            this.ClientSize = new System.Drawing.Size(674, 355);
            this.Controls.Add(this.lblTitleTop);
            this.Controls.Add(this.lblTitle);
            this.Controls.Add(this.Logo);
            this.Controls.Add(this.panel1);
            this.HelpButton = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.Name = "frmMain";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Zenviren-Printer-B";
            this.Load += new System.EventHandler(this.frmMain_Load);
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.Logo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Panel panel1;

        private System.Windows.Forms.Button btnSignDirectory;
        private System.Windows.Forms.Button btnContactUS;
        private System.Windows.Forms.PictureBox Logo;
        private System.Windows.Forms.Button btnSettings;
        private System.Windows.Forms.Button btnShowBatch;
        private System.Windows.Forms.Label lblTitleTop;
        private System.Windows.Forms.Label lblTitle;
        private System.Windows.Forms.Button btnOpenFolderIn;
        private System.Windows.Forms.Button btnOpenFolderOUT;
        private System.Windows.Forms.Button btnRemoteSupport;
    }
}
