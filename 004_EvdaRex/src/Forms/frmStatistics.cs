/*
 * Progress window for a signing run. Counters are kept as text in read-only text boxes, and each
 * update method parses the text, increments it and writes it back. After each update the form
 * calls Refresh and Application.DoEvents, so it repaints while the caller's loop runs on the same
 * thread. Every public update method swallows its exceptions. The average uses StartRunTime, which
 * Reset and the constructor do not set, so callers must assign it before signing begins.
 */
using System;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Windows.Forms;

using EvdaRex.Classes;

namespace EvdaRex.Forms
{
    public partial class frmStatistics : Form
    {
        private IContainer components = null;

        DateTime _startRunTime;
        public DateTime StartRunTime
        {
            get { return _startRunTime; }
            set { _startRunTime = value; }
        }

        int _totalDocuments;
        public int TotalDocuments
        {
            get { return _totalDocuments; }
            set { _totalDocuments = value; }
        }

        public frmStatistics(int totalDocs)
        {
            InitializeComponent();
            // Reset fills only the text boxes; the TotalDocuments property is set separately on
            // the next line.
            Reset(totalDocs);
            TotalDocuments = totalDocs;
            btnClose.Focus();
        }

        public void Reset(int totalDocs)
        {
            try
            {
                this.txtTotalDocs.Text = totalDocs.ToString();
                this.txtAvgSignDoc.Text = "0";
                this.txtTotalSentDocs.Text = "0";
                this.txtTotalSignedDocs.Text = "0";
                // The displayed start time is the wall clock at reset and is independent of the
                // StartRunTime property.
                this.txtStartRunTime.Text = DateTime.Now.ToString("HH:mm:ss");
                // DoEvents pumps pending window messages, so user clicks such as Close can be
                // handled during this call.
                this.Refresh(); Application.DoEvents();
            }
            catch { }
        }

        public void AddSigned()
        {
            try
            {
                // An empty box counts as 0. Any other non-numeric text makes int.Parse throw, the
                // catch swallows it, and the count stays unchanged.
                if (txtTotalSignedDocs.Text == string.Empty) txtTotalSignedDocs.Text = "0";
                this.txtTotalSignedDocs.Text = (int.Parse(this.txtTotalSignedDocs.Text) + 1).ToString();
                // The average is recomputed after each signed file, using the new count as the
                // divisor.
                CalcAverageSignedDocs();

                this.Refresh(); Application.DoEvents();
            }
            catch { }
        }

        public void SetCurrentFile(int file_no)
        {
            try
            {
                this.Refresh(); Application.DoEvents();
            }
            catch { }
        }

        public void AddSent()
        {
            try
            {
                if (txtTotalSentDocs.Text == string.Empty) txtTotalSentDocs.Text = "0";
                // Same parse-and-increment pattern as AddSigned, but without recomputing the
                // average.
                this.txtTotalSentDocs.Text = (int.Parse(this.txtTotalSentDocs.Text) + 1).ToString();
                this.Refresh(); Application.DoEvents();
            }
            catch { }
        }

        public void CalcAverageSignedDocs()
        {
            try
            {
                // A total of 0 skips the average and leaves the box as it was.
                if (this.txtTotalDocs.Text == "0") return;
                float totalSeconds = (float)DateTime.Now.Subtract(StartRunTime).TotalSeconds;
                // For example, 90 seconds since StartRunTime and 3 signed files give 30, shown as
                // "30.00".
                float avg = totalSeconds / float.Parse(this.txtTotalSignedDocs.Text);
                this.txtAvgSignDoc.Text = avg.ToString("f2");
                this.Refresh(); Application.DoEvents();
            }
            catch { }
        }

        // CLOSE
        private void btnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        // OPEN LOG DIRECTORY
        private void btnOpenLogDirectory_Click(object sender, EventArgs e)
        {
            string logPath = ConfigurationManager.AppSettings["Directory.Logs"];

            // Uses the same "Directory.Logs" setting as the log writer. The folder is created if
            // missing, so opening it does not fail on a fresh install.
            if (!Directory.Exists(logPath))
                Directory.CreateDirectory(logPath);

            Utils.OpenProcess(logPath, false);
        }

        // DISPOSE FORM
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void txtStatus_TextChanged(object sender, EventArgs e)
        {
            // Moving the caret to the end and scrolling to it keeps the latest appended status
            // text in view.
            txtStatus.SelectionStart = txtStatus.Text.Length;
            txtStatus.ScrollToCaret();
        }
    }
}
