using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.Diagnostics;
using System.Reflection;
using DorlaTor.Properties;
using System.Resources;
using System.ComponentModel;

namespace DorlaTor
{
    /// <summary>
    /// This class renders a product information dialog box.
    /// </summary>
    public class frmAbout : System.Windows.Forms.Form
    {
        #region Private Members

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// About dialog tab page control.
        /// </summary>
        private System.Windows.Forms.TabControl tabAboutPages;

        /// <summary>
        /// General tab page.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageGeneral;

        /// <summary>
        /// Computer tab page.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageComputer;

        /// <summary>
        /// Copyrights tab page.
        /// </summary>
        private System.Windows.Forms.TabPage tabPageCopyrights;

        /// <summary>
        /// OK button.
        /// </summary>
        private System.Windows.Forms.Button buttonOK;

        /// <summary>
        /// Copy computer information to the clipboard button.
        /// </summary>
        private System.Windows.Forms.Button buttonCopyInfo;

        /// <summary>
        /// Product logo.
        /// </summary>
        private System.Windows.Forms.PictureBox pictureBoxLogo;

        /// <summary>
        /// Label.
        /// </summary>
        private System.Windows.Forms.Label labelInfo;

        /// <summary>
        /// Link label.
        /// </summary>
        private System.Windows.Forms.LinkLabel linkLabelSite;

        /// <summary>
        /// Law notice label.
        /// </summary>
        private System.Windows.Forms.Label labelLawsNotice;

        /// <summary>
        /// Computer information.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxComputer;

        /// <summary>
        /// Copyright notices.
        /// </summary>
        private System.Windows.Forms.WebBrowser webBrowserCopyrights;

        #endregion

        #region Constructor
        /// <summary>
        /// Default class constructor. It initializes all the required fields.
        /// </summary>
        public frmAbout()
        {
            // Must run first, because every later line uses controls that this call creates;
            // before it those fields are null.
            InitializeComponent();

            Assembly        ExecAssembly;
            System.Version  AssemblyVersion;
            DateTime        ReleaseDate;

            // Get the product version
            ExecAssembly    = Assembly.GetExecutingAssembly();
            AssemblyVersion = ExecAssembly.GetName().Version;
            // Reads the version resource of the assembly file on disk. The label shows these
            // file-version parts, while the date below comes from the assembly version, so the two
            // can disagree.
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);

            // Approximate product release date
            ReleaseDate = (new DateTime(2000, 1, 1)).AddDays(AssemblyVersion.Build).AddSeconds(AssemblyVersion.Revision * 2);

            // The release date is a fixed base date plus Build days plus Revision two-second
            // steps. For example, Build 4000 and Revision 21600 give the base plus 4000 days and
            // 43200 seconds, which is twelve hours into that day.
            labelInfo.Text = String.Format("AV MIDI Converter\n" +
                                           "Freeware\n\n" +
                                           "Product information:\n    Build: {0}.{1}.{2}\n    Release date: {3}\n\nCopyright © 2011-2013 AlbeNor Corp. (VN). All rights reserved",
                                            fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, ReleaseDate.ToShortDateString());

            // Attach to the events
            tabAboutPages.Selected += new TabControlEventHandler(tabAboutPages_Selected);
            // Navigation is left to Load so that the browser is loaded only when the form is
            // shown.
            Load += new EventHandler(frmAbout_Load);
            webBrowserCopyrights.Navigating += new WebBrowserNavigatingEventHandler(webBrowserCopyrights_Navigating);
            linkLabelSite.Click += new EventHandler(linkLabelSite_Click);
            buttonCopyInfo.Click += new EventHandler(buttonCopyInfo_Click);

            // Filled once at construction; if the native call throws, the tab is left empty.
            textBoxComputer.Text = GetComputerInfo();
        }

        #endregion

        #region Native Windows Methods

        /// <summary>
        /// Writes text into the caller's buffer; the only caller passes the same count it used to
        /// size that buffer.
        /// </summary>
        [DllImport("AVInfo.dll", EntryPoint = "GetCompInfo")]
        public static extern void GetCompInfo(IntPtr msg, uint len);

        #endregion

        #region Event Handlers
        /// <summary>
        /// HideSelection is false, so the selection stays visible after the button takes focus.
        /// </summary>
        private void buttonCopyInfo_Click(object sender, EventArgs e)
        {
            textBoxComputer.SelectAll();
            textBoxComputer.Copy();
        }

        private void linkLabelSite_Click(object sender, EventArgs e)
        {
            // Opens the site with the shell's default handler for the URL.
            Process.Start("http://www.midiconverter.example"); 
        }

        private void frmAbout_Load(object sender, EventArgs e)
        {
            CopyrightsUrl = "file:///" + AppDomain.CurrentDomain.BaseDirectory + "copyrights/index.html";
            CopyrightsUrl = CopyrightsUrl.ToLower().Replace('\\', '/');

            webBrowserCopyrights.Navigate(CopyrightsUrl);
        }

        /// <summary>
        /// Set in the Load handler and read only there.
        /// </summary>
        private string CopyrightsUrl;

        /// <summary>
        /// Called when something has to be displayed in the web browser control. It prevents navigating
        /// away from our copyrights pages.
        /// </summary>
        /// <param name="sender">Object that sent the event.</param>
        /// <param name="e">Event data.</param>
        private void webBrowserCopyrights_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            // Every non-file URL is cancelled. Ones starting with http, which includes https, open
            // in the default browser; schemes such as mailto are dropped.
            if (!e.Url.ToString().StartsWith("file"))
            {
                e.Cancel = true;

                if (e.Url.ToString().StartsWith("http")) Process.Start(e.Url.ToString());
            }
        }

        private void tabAboutPages_Selected(object sender, TabControlEventArgs e)
        {
            // Index 1 is the Computer tab, because of the order in which the tabs are added; the
            // button starts hidden.
            buttonCopyInfo.Visible = (e.TabPageIndex == 1);
        }

        private void pictureBoxLogo_Paint(object sender, PaintEventArgs e)
        {
            Graphics graph = e.Graphics;

            // Drawn at the picture box's 48 by 48 size; the icon is disposed after each paint.
            using (Icon ico = new Icon(Resources.MidiConverter, new Size(48, 48)))
            {
                graph.DrawIcon(ico, 0, 0);
            }
        }
        #endregion

        #region Auxiliary Methods
        /// <summary>
        /// Calls the native function and copies the computer information to the dialog's edit box.
        /// </summary>
        /// <returns>Returns the Computer Information extracted from the native call.</returns>
        private string GetComputerInfo()
        {
            // A buffer of 10240 null characters. StringToHGlobalUni copies it to unmanaged memory
            // with a terminator, so the native code has room to write.
            string str = new string('\0', 1024*10);
            IntPtr ptr = Marshal.StringToHGlobalUni(str);
            try
            {
                GetCompInfo(ptr, 1024 * 10);
                // Reads up to the first null; on Windows, Auto means Unicode, which matches how
                // the buffer was allocated.
                str = Marshal.PtrToStringAuto(ptr);
            }
            catch (Exception)
            {
                // Covers a missing library or entry point, which P/Invoke reports as exceptions.
                str = "";
            }
            finally
            {
                // Frees the unmanaged buffer on both the success and failure paths.
                Marshal.FreeHGlobal(ptr);
            }

            return str;
        }
        #endregion

        /// <summary>
        /// Releases the designer container only when disposing explicitly, then lets the base form
        /// dispose the controls.
        /// </summary>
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
        /// This method is required for Windows Forms designer support. Do not change
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAbout));
            this.tabAboutPages = new System.Windows.Forms.TabControl();
            this.tabPageGeneral = new System.Windows.Forms.TabPage();
            this.labelLawsNotice = new System.Windows.Forms.Label();
            this.labelInfo = new System.Windows.Forms.Label();
            this.linkLabelSite = new System.Windows.Forms.LinkLabel();
            this.pictureBoxLogo = new System.Windows.Forms.PictureBox();
            this.tabPageComputer = new System.Windows.Forms.TabPage();
            this.textBoxComputer = new System.Windows.Forms.TextBox();
            this.tabPageCopyrights = new System.Windows.Forms.TabPage();
            this.webBrowserCopyrights = new System.Windows.Forms.WebBrowser();
            this.buttonOK = new System.Windows.Forms.Button();
            this.buttonCopyInfo = new System.Windows.Forms.Button();
            this.tabAboutPages.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).BeginInit();
            this.tabPageComputer.SuspendLayout();
            this.tabPageCopyrights.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabAboutPages
            // 
            this.tabAboutPages.Controls.Add(this.tabPageGeneral);
            this.tabAboutPages.Controls.Add(this.tabPageComputer);
            this.tabAboutPages.Controls.Add(this.tabPageCopyrights);
            this.tabAboutPages.Location = new System.Drawing.Point(12, 11);
            this.tabAboutPages.Name = "tabAboutPages";
            this.tabAboutPages.SelectedIndex = 0;
            this.tabAboutPages.Size = new System.Drawing.Size(449, 259);
            this.tabAboutPages.TabIndex = 0;
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.labelLawsNotice);
            this.tabPageGeneral.Controls.Add(this.labelInfo);
            this.tabPageGeneral.Controls.Add(this.linkLabelSite);
            this.tabPageGeneral.Controls.Add(this.pictureBoxLogo);
            this.tabPageGeneral.Location = new System.Drawing.Point(4, 22);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageGeneral.Size = new System.Drawing.Size(441, 233);
            this.tabPageGeneral.TabIndex = 0;
            this.tabPageGeneral.Text = "General";
            this.tabPageGeneral.UseVisualStyleBackColor = true;
            // 
            // labelLawsNotice
            // 
            this.labelLawsNotice.Location = new System.Drawing.Point(17, 169);
            this.labelLawsNotice.Name = "labelLawsNotice";
            this.labelLawsNotice.Size = new System.Drawing.Size(418, 52);
            this.labelLawsNotice.TabIndex = 3;
            this.labelLawsNotice.Text = resources.GetString("labelLawsNotice.Text");
            // 
            // labelInfo
            // 
            this.labelInfo.Location = new System.Drawing.Point(81, 24);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new System.Drawing.Size(354, 106);
            this.labelInfo.TabIndex = 2;
            // 
            // linkLabelSite
            // 
            this.linkLabelSite.AutoSize = true;
            this.linkLabelSite.LinkArea = new System.Windows.Forms.LinkArea(48, 24);
            this.linkLabelSite.Location = new System.Drawing.Point(81, 139);
            this.linkLabelSite.Name = "linkLabelSite";
            this.linkLabelSite.Size = new System.Drawing.Size(357, 17);
            this.linkLabelSite.TabIndex = 1;
            this.linkLabelSite.TabStop = true;
            this.linkLabelSite.Text = "For the latest product information, visit us at http://www.midiconverter.example";
            this.linkLabelSite.UseCompatibleTextRendering = true;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Location = new System.Drawing.Point(20, 26);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new System.Drawing.Size(48, 48);
            this.pictureBoxLogo.TabIndex = 0;
            this.pictureBoxLogo.TabStop = false;
            this.pictureBoxLogo.Paint += new System.Windows.Forms.PaintEventHandler(this.pictureBoxLogo_Paint);
            // 
            // tabPageComputer
            // 
            this.tabPageComputer.Controls.Add(this.textBoxComputer);
            this.tabPageComputer.Location = new System.Drawing.Point(4, 22);
            this.tabPageComputer.Name = "tabPageComputer";
            this.tabPageComputer.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageComputer.Size = new System.Drawing.Size(441, 233);
            this.tabPageComputer.TabIndex = 1;
            this.tabPageComputer.Text = "Computer";
            this.tabPageComputer.UseVisualStyleBackColor = true;
            // 
            // textBoxComputer
            // 
            this.textBoxComputer.HideSelection = false;
            this.textBoxComputer.Location = new System.Drawing.Point(0, 0);
            this.textBoxComputer.Multiline = true;
            this.textBoxComputer.Name = "textBoxComputer";
            this.textBoxComputer.ReadOnly = true;
            this.textBoxComputer.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.textBoxComputer.Size = new System.Drawing.Size(441, 233);
            this.textBoxComputer.TabIndex = 0;
            // 
            // tabPageCopyrights
            // 
            this.tabPageCopyrights.Controls.Add(this.webBrowserCopyrights);
            this.tabPageCopyrights.Location = new System.Drawing.Point(4, 22);
            this.tabPageCopyrights.Name = "tabPageCopyrights";
            this.tabPageCopyrights.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCopyrights.Size = new System.Drawing.Size(441, 233);
            this.tabPageCopyrights.TabIndex = 2;
            this.tabPageCopyrights.Text = "Copyrights";
            this.tabPageCopyrights.UseVisualStyleBackColor = true;
            // 
            // webBrowserCopyrights
            // 
            this.webBrowserCopyrights.AllowWebBrowserDrop = false;
            this.webBrowserCopyrights.Dock = System.Windows.Forms.DockStyle.Fill;
            this.webBrowserCopyrights.IsWebBrowserContextMenuEnabled = false;
            this.webBrowserCopyrights.Location = new System.Drawing.Point(3, 3);
            this.webBrowserCopyrights.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserCopyrights.Name = "webBrowserCopyrights";
            this.webBrowserCopyrights.Size = new System.Drawing.Size(435, 227);
            this.webBrowserCopyrights.TabIndex = 0;
            this.webBrowserCopyrights.WebBrowserShortcutsEnabled = false;
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(359, 280);
            this.buttonOK.Name = "buttonOK";
            this.buttonOK.Size = new System.Drawing.Size(102, 23);
            this.buttonOK.TabIndex = 1;
            this.buttonOK.Text = "OK";
            this.buttonOK.UseVisualStyleBackColor = true;
            // 
            // buttonCopyInfo
            // 
            this.buttonCopyInfo.Location = new System.Drawing.Point(151, 280);
            this.buttonCopyInfo.Name = "buttonCopyInfo";
            this.buttonCopyInfo.Size = new System.Drawing.Size(169, 23);
            this.buttonCopyInfo.TabIndex = 2;
            this.buttonCopyInfo.Text = "Select All && &Copy to Clipboard";
            this.buttonCopyInfo.UseVisualStyleBackColor = true;
            this.buttonCopyInfo.Visible = false;
            // 
            // frmAbout
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(471, 313);
            this.Controls.Add(this.buttonCopyInfo);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.tabAboutPages);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAbout";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AV MIDI Converter";
            this.tabAboutPages.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBoxLogo)).EndInit();
            this.tabPageComputer.ResumeLayout(false);
            this.tabPageComputer.PerformLayout();
            this.tabPageCopyrights.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

    }
}
