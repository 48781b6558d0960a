using System;
using System.Windows.Forms;
using System.Drawing;

namespace EvdaRex.Forms
{
    public partial class frmStatistics : Form
    {
        private System.Windows.Forms.Label lblStartRunTime;
        private System.Windows.Forms.Label lblTotalSignedDocs;
        private System.Windows.Forms.Label lblTotalDocs;
        public System.Windows.Forms.TextBox txtStartRunTime;
        public System.Windows.Forms.TextBox txtTotalSignedDocs;
        public System.Windows.Forms.TextBox txtTotalDocs;
        public System.Windows.Forms.TextBox txtAvgSignDoc;
        public System.Windows.Forms.TextBox txtTotalSentDocs;
        private System.Windows.Forms.Label lblAvgSignDoc;
        private System.Windows.Forms.Label lblTotalSentDocs;

        public System.Windows.Forms.Button btnOpenLogDirectory;
        public System.Windows.Forms.Button btnClose;

        /// <summary>
        /// Public so the caller can append status lines directly.
        /// </summary>
        public System.Windows.Forms.TextBox txtStatus;

        /// <summary>
        /// Builds the controls; counter boxes are read-only so only code changes them.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStatistics));

            this.lblStartRunTime = new System.Windows.Forms.Label();
            this.txtStartRunTime = new System.Windows.Forms.TextBox();
            this.lblTotalSignedDocs = new System.Windows.Forms.Label();
            this.txtTotalSignedDocs = new System.Windows.Forms.TextBox();
            this.lblTotalDocs = new System.Windows.Forms.Label();
            this.txtTotalDocs = new System.Windows.Forms.TextBox();
            this.lblAvgSignDoc = new System.Windows.Forms.Label();
            this.txtAvgSignDoc = new System.Windows.Forms.TextBox();
            this.lblTotalSentDocs = new System.Windows.Forms.Label();
            this.txtTotalSentDocs = new System.Windows.Forms.TextBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnOpenLogDirectory = new System.Windows.Forms.Button();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblStartRunTime
            // 
            this.lblStartRunTime.AutoSize = true;
            this.lblStartRunTime.Location = new System.Drawing.Point(12, 9);
            this.lblStartRunTime.Name = "lblStartRunTime";
            this.lblStartRunTime.Size = new System.Drawing.Size(68, 13);
            this.lblStartRunTime.TabIndex = 0;
            this.lblStartRunTime.Text = "שעת התחלה";
            // 
            // txtStartRunTime
            // 
            this.txtStartRunTime.Location = new System.Drawing.Point(256, 9);
            this.txtStartRunTime.Name = "txtStartRunTime";
            this.txtStartRunTime.ReadOnly = true;
            this.txtStartRunTime.Size = new System.Drawing.Size(520, 20);
            this.txtStartRunTime.TabIndex = 2;
            // 
            // lblTotalSignedDocs
            // 
            this.lblTotalSignedDocs.AutoSize = true;
            this.lblTotalSignedDocs.Location = new System.Drawing.Point(12, 61);
            this.lblTotalSignedDocs.Name = "lblTotalSignedDocs";
            this.lblTotalSignedDocs.Size = new System.Drawing.Size(146, 13);
            this.lblTotalSignedDocs.TabIndex = 4;
            this.lblTotalSignedDocs.Text = "סה\"כ קבצים שנחתמו עד כה";
            // 
            // txtTotalSignedDocs
            // 
            this.txtTotalSignedDocs.Location = new System.Drawing.Point(256, 61);
            this.txtTotalSignedDocs.Name = "txtTotalSignedDocs";
            this.txtTotalSignedDocs.ReadOnly = true;
            this.txtTotalSignedDocs.Size = new System.Drawing.Size(520, 20);
            this.txtTotalSignedDocs.TabIndex = 5;
            // 
            // lblTotalDocs
            // 
            this.lblTotalDocs.AutoSize = true;
            this.lblTotalDocs.Location = new System.Drawing.Point(12, 35);
            this.lblTotalDocs.Name = "lblTotalDocs";
            this.lblTotalDocs.Size = new System.Drawing.Size(112, 13);
            this.lblTotalDocs.TabIndex = 6;
            this.lblTotalDocs.Text = "סה\"כ קבצים לחתימה";
            // 
            // txtTotalDocs
            // 
            this.txtTotalDocs.Location = new System.Drawing.Point(256, 35);
            this.txtTotalDocs.Name = "txtTotalDocs";
            this.txtTotalDocs.ReadOnly = true;
            this.txtTotalDocs.Size = new System.Drawing.Size(520, 20);
            this.txtTotalDocs.TabIndex = 7;
            // 
            // lblAvgSignDoc
            // 
            this.lblAvgSignDoc.AutoSize = true;
            this.lblAvgSignDoc.Location = new System.Drawing.Point(12, 87);
            this.lblAvgSignDoc.Name = "lblAvgSignDoc";
            this.lblAvgSignDoc.Size = new System.Drawing.Size(228, 13);
            this.lblAvgSignDoc.TabIndex = 8;
            this.lblAvgSignDoc.Text = "ממוצע (בשניות) זמן לחתימה של קובץ בודד";
            // 
            // txtAvgSignDoc
            // 
            this.txtAvgSignDoc.Location = new System.Drawing.Point(256, 87);
            this.txtAvgSignDoc.Name = "txtAvgSignDoc";
            this.txtAvgSignDoc.ReadOnly = true;
            this.txtAvgSignDoc.Size = new System.Drawing.Size(520, 20);
            this.txtAvgSignDoc.TabIndex = 9;
            // 
            // lblTotalSentDocs
            // 
            this.lblTotalSentDocs.AutoSize = true;
            this.lblTotalSentDocs.Location = new System.Drawing.Point(12, 113);
            this.lblTotalSentDocs.Name = "lblTotalSentDocs";
            this.lblTotalSentDocs.Size = new System.Drawing.Size(187, 13);
            this.lblTotalSentDocs.TabIndex = 10;
            this.lblTotalSentDocs.Text = "סה\"כ קבצים שנחתמו ונשלחו במייל";
            // 
            // txtTotalSentDocs
            // 
            this.txtTotalSentDocs.Location = new System.Drawing.Point(256, 113);
            this.txtTotalSentDocs.Name = "txtTotalSentDocs";
            this.txtTotalSentDocs.ReadOnly = true;
            this.txtTotalSentDocs.Size = new System.Drawing.Size(520, 20);
            this.txtTotalSentDocs.TabIndex = 11;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(264, 386);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(116, 23);
            this.btnClose.TabIndex = 22;
            this.btnClose.Text = "סגור טופס מעקב";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnOpenLogDirectory
            // 
            this.btnOpenLogDirectory.Location = new System.Drawing.Point(397, 386);
            this.btnOpenLogDirectory.Name = "btnOpenLogDirectory";
            this.btnOpenLogDirectory.Size = new System.Drawing.Size(151, 23);
            this.btnOpenLogDirectory.TabIndex = 26;
            this.btnOpenLogDirectory.Text = "פתח תיקיית LOGS";
            this.btnOpenLogDirectory.UseVisualStyleBackColor = true;
            this.btnOpenLogDirectory.Click += new System.EventHandler(this.btnOpenLogDirectory_Click);
            // 
            // txtStatus
            // 
            this.txtStatus.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.txtStatus.Location = new System.Drawing.Point(15, 149);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtStatus.Size = new System.Drawing.Size(761, 221);
            this.txtStatus.TabIndex = 27;
            this.txtStatus.TextChanged += new System.EventHandler(this.txtStatus_TextChanged);
            // 
            // frmStatistics
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(801, 430);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.btnOpenLogDirectory);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.txtTotalSentDocs);
            this.Controls.Add(this.lblTotalSentDocs);
            this.Controls.Add(this.txtAvgSignDoc);
            this.Controls.Add(this.lblAvgSignDoc);
            this.Controls.Add(this.txtTotalDocs);
            this.Controls.Add(this.lblTotalDocs);
            this.Controls.Add(this.txtTotalSignedDocs);
            this.Controls.Add(this.lblTotalSignedDocs);
            this.Controls.Add(this.txtStartRunTime);
            this.Controls.Add(this.lblStartRunTime);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmStatistics";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "מעקב אחר חתימת קבצים ושליחתם במייל";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
