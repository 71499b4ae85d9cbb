/*
 * Runs the main window of an NTFS partition recovery tool. After a splash delay, startup checks
 * and creation of working folders under the application path, it shows a welcome page. A scan
 * swaps in a DriveList, and picking a drive for one of three recovery modes swaps in a
 * PartitionData view. Toolbar buttons and menu items are shown, hidden, enabled or disabled as the
 * user moves between these views, and demo builds get extra activate and buy entries. Long-running
 * views raise events that turn the window's close item off and back on and re-enable the toolbar
 * and menu when their work ends. A close by the user asks for confirmation and then deletes the
 * working folders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PrinoVex.Gadgets;
using PrinoVex.UIFramework;
using System.Threading;
using PrinoVex.Recovery.NTFSPartition.Properties;
using log4net;
using System.Runtime.InteropServices;
using System.IO;

namespace PrinoVex.Recovery.NTFSPartition
{
    /// <summary>
    /// bodyPanel is the one area whose content is replaced on each view change: the home page, the
    /// drive list or a partition view.
    /// </summary>
    public class FrmPartition : Form
    {
        /// <summary>
        /// disable the X close button
        /// </summary>
        /// <param name="currentWindow"></param>
        /// <returns></returns>
        [DllImport("user32.dll")]
        public static extern int DrawMenuBar(IntPtr currentWindow);

        /// <summary>
        /// With bRevert false this returns the handle of the window's own system menu; callers cast
        /// the int result to IntPtr.
        /// </summary>
        [DllImport("user32", EntryPoint = "GetSystemMenu")]
        private static extern int GetSystemMenu(IntPtr hWnd, bool bRevert);

        [DllImport("user32", EntryPoint = "DeleteMenu")]
        private static extern bool DeleteMenu(int hMenu, int uPosition, int uFlags);

        /// <summary>
        /// Callers pass a position equal to the item count minus one, so this targets the last
        /// entry of the system menu.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern int RemoveMenu(int systemMenu, int itemPosition, int flag);

        [DllImport("user32.dll")]
        private static extern int EnableMenuItem(IntPtr hMenu, Int32 wIDEnableItem, Int32 wEnable);

        /// <summary>
        /// Supplies the item count from which the last entry's position is computed.
        /// </summary>
        [DllImport("user32", SetLastError = true, CharSet = CharSet.Unicode, ExactSpelling = true)]
        static extern Int32 GetMenuItemCount(IntPtr hMenu);

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStrip mainToolbar;
        private System.ComponentModel.BackgroundWorker readPartition;
        private System.Windows.Forms.ToolStripMenuItem actionToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem recoverToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem extractToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem2;
        private System.Windows.Forms.ToolStripMenuItem helpContentsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutUSToolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem partToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem part2ToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem exitToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem searchToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem activateProductToolStripMenuItem;
        public System.Windows.Forms.MenuStrip menuStrip1;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStrip mainToolStrip;
        private System.Windows.Forms.ToolStripSeparator searchtoolStripSeparator;
        private System.Windows.Forms.ToolStripButton activetoolStripButton;
        private System.Windows.Forms.ToolStripSeparator acivetoolStripSeparator;
        private System.Windows.Forms.ToolStripButton buytoolStripButton;
        private System.Windows.Forms.ToolStripSeparator buytoolStripSeparator;
        private System.Windows.Forms.ToolStripSeparator supporttoolStripSeparator;
        private System.Windows.Forms.ToolStripButton toolStripButton_Exit;
        private System.Windows.Forms.Panel bodyPanel;
        private System.Windows.Forms.ToolStripButton supporttoolStripButton;
        internal System.Windows.Forms.ToolStripButton searchtoolStripButton;
        private System.Windows.Forms.ToolStripSeparator savetoolStripSeparator;
        internal System.Windows.Forms.ToolStripButton hometoolStripButton;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ToolStripMenuItem extractFoldersToolStripMenuItem;
        private System.Windows.Forms.MenuStrip mainMenu;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem scanToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem aboutUsToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem helpToolStripMenuItem1;
        public System.Windows.Forms.ImageList appImages;
        private PrinoVex.UIFramework.WelCome HomePage;
        private System.Windows.Forms.ToolStripMenuItem visitWebsiteToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem saveToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem folderToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem fileToolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripMenuItem onlineSupportToolStripMenuItem;
        private System.Windows.Forms.StatusStrip mainstatusStrip;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabel;
        private System.Windows.Forms.ToolStripSeparator hometoolStripSeparator;
        internal System.Windows.Forms.ToolStripButton scantoolStripButton;
        private System.Windows.Forms.ToolStripSeparator scantoolStripSeparator;
        internal System.Windows.Forms.ToolStripButton savetoolStripButton;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripMenuItem buytoolStripMenuItem;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripMenuItem closeToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hometoolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem ToolStripMenuItem_exit;
        /// <summary>
        /// Sender and arguments from the latest save click; overwritten on every click.
        /// </summary>
        private object m_sender;
        private EventArgs m_e;
        /// <summary>
        /// Refreshed by both close-button handlers just before it is used, so it holds no value
        /// between calls.
        /// </summary>
        private int m_itemCount;
        /// <summary>
        /// Set to 1 in the constructor and passed as the RemoveMenu flag by enableCloseButton;
        /// m_disable is set to 2 and passed by disableCloseButton.
        /// </summary>
        private int m_enable;
        private int m_disable;
        /// <summary>
        /// Created empty in Init.
        /// </summary>
        public ArrayList m_seletedDrive;

        #region Variable Declaration

        /// <summary>
        /// After Init this points to the designer's HomePage, so going home re-adds that same
        /// control rather than a new one.
        /// </summary>
        public WelCome g_homePage;


        /// <summary>
        /// Created once in Init and reused by every scan; each of its three recovery events leads
        /// to recoverPartition.
        /// </summary>
        public DriveList g_objDriveList;

        /// <summary>
        /// Null until the first recovery; each later recovery disposes it and replaces it, and
        /// going home does not clear it.
        /// </summary>
        public PartitionData g_PartitionCtrl;

        public bool closeclick = false;

        private IntPtr systemMenu;

        public Progress g_progress;

        private SerializeData g_objSerial;

        private Drive g_partitionData;

        /// <summary>
        /// Static logger used by OnFormClosing to record failed folder deletes.
        /// </summary>
        public static ILog m_objLogFile = LogManager.GetLogger(" class");

        public delegate void SearchEvent(object send, EventArgs e);

        public static event SearchEvent searchEvent;

        public delegate void CloseEvent();

        public static event CloseEvent closeEvent;

        private BackgroundWorker m_backgroundThread;

        //---Variable to maintain  UI Controls
        internal ToolStrip g_mainToolStrip;
        #endregion

        #region Win Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components holds the ImageList created with it; controls still parented to the form
            // are disposed by base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify the contents
        /// of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmPartition));
            this.label1 = new System.Windows.Forms.Label();
            this.mainToolbar = new System.Windows.Forms.ToolStrip();
            this.readPartition = new System.ComponentModel.BackgroundWorker();
            this.actionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.recoverToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.extractToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.extractFoldersToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.searchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.exitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
            this.helpContentsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutUSToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.activateProductToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.partToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.part2ToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.mainToolStrip = new System.Windows.Forms.ToolStrip();
            this.hometoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.hometoolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.scantoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.scantoolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.savetoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.savetoolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.searchtoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.searchtoolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.activetoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.acivetoolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.buytoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.buytoolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.supporttoolStripButton = new System.Windows.Forms.ToolStripButton();
            this.supporttoolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.toolStripButton_Exit = new System.Windows.Forms.ToolStripButton();
            this.bodyPanel = new System.Windows.Forms.Panel();
            this.HomePage = new PrinoVex.UIFramework.WelCome();
            this.mainstatusStrip = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.mainMenu = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.hometoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.scanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.saveToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.folderToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.fileToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.closeToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ToolStripMenuItem_exit = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.aboutUsToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.helpToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.buytoolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.visitWebsiteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.onlineSupportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.appImages = new System.Windows.Forms.ImageList(this.components);
            this.mainToolStrip.SuspendLayout();
            this.bodyPanel.SuspendLayout();
            this.mainstatusStrip.SuspendLayout();
            this.mainMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 24);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(0, 13);
            this.label1.TabIndex = 1;
            // 
            // mainToolbar
            // 
            this.mainToolbar.Location = new System.Drawing.Point(0, 24);
            this.mainToolbar.Name = "mainToolbar";
            this.mainToolbar.Size = new System.Drawing.Size(892, 25);
            this.mainToolbar.TabIndex = 5;
            this.mainToolbar.Text = "toolStrip1";
            this.mainToolbar.Visible = false;
            // 
            // readPartition
            // 
            this.readPartition.WorkerReportsProgress = true;
            this.readPartition.WorkerSupportsCancellation = true;
            // 
            // actionToolStripMenuItem
            // 
            this.actionToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.recoverToolStripMenuItem,
            this.extractToolStripMenuItem,
            this.extractFoldersToolStripMenuItem,
            this.searchToolStripMenuItem,
            this.exitToolStripMenuItem});
            this.actionToolStripMenuItem.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
            this.actionToolStripMenuItem.Name = "actionToolStripMenuItem";
            this.actionToolStripMenuItem.Size = new System.Drawing.Size(60, 20);
            this.actionToolStripMenuItem.Text = "Actions";
            // 
            // recoverToolStripMenuItem
            // 
            this.recoverToolStripMenuItem.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.recoverToolStripMenuItem.Image = global::PrinoVex.Recovery.NTFSPartition.Properties.Resources.Hard_disk;
            this.recoverToolStripMenuItem.Name = "recoverToolStripMenuItem";
            this.recoverToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.recoverToolStripMenuItem.Text = "Recover";
            // 
            // extractToolStripMenuItem
            // 
            this.extractToolStripMenuItem.BackColor = System.Drawing.Color.White;
            this.extractToolStripMenuItem.Enabled = false;
            this.extractToolStripMenuItem.Image = global::PrinoVex.Recovery.NTFSPartition.Properties.Resources.filesave;
            this.extractToolStripMenuItem.Name = "extractToolStripMenuItem";
            this.extractToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.extractToolStripMenuItem.Text = "Extract Selected File(s)";
            // 
            // extractFoldersToolStripMenuItem
            // 
            this.extractFoldersToolStripMenuItem.BackColor = System.Drawing.Color.White;
            this.extractFoldersToolStripMenuItem.Enabled = false;
            this.extractFoldersToolStripMenuItem.Name = "extractFoldersToolStripMenuItem";
            this.extractFoldersToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.extractFoldersToolStripMenuItem.Text = "Extract Selected Folder(s)";
            // 
            // searchToolStripMenuItem
            // 
            this.searchToolStripMenuItem.Enabled = false;
            this.searchToolStripMenuItem.Name = "searchToolStripMenuItem";
            this.searchToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.searchToolStripMenuItem.Text = "Search";
            // 
            // exitToolStripMenuItem
            // 
            this.exitToolStripMenuItem.BackColor = System.Drawing.Color.White;
            this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
            this.exitToolStripMenuItem.Size = new System.Drawing.Size(222, 22);
            this.exitToolStripMenuItem.Text = "Exit";
            // 
            // helpToolStripMenuItem2
            // 
            this.helpToolStripMenuItem2.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.helpContentsToolStripMenuItem,
            this.aboutUSToolStripMenuItem1,
            this.activateProductToolStripMenuItem});
            this.helpToolStripMenuItem2.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
            this.helpToolStripMenuItem2.Name = "helpToolStripMenuItem2";
            this.helpToolStripMenuItem2.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem2.Text = "Help";
            // 
            // helpContentsToolStripMenuItem
            // 
            this.helpContentsToolStripMenuItem.BackColor = System.Drawing.Color.White;
            this.helpContentsToolStripMenuItem.Name = "helpContentsToolStripMenuItem";
            this.helpContentsToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.helpContentsToolStripMenuItem.Text = "Help Contents";
            // 
            // aboutUSToolStripMenuItem1
            // 
            this.aboutUSToolStripMenuItem1.BackColor = System.Drawing.Color.White;
            this.aboutUSToolStripMenuItem1.Name = "aboutUSToolStripMenuItem1";
            this.aboutUSToolStripMenuItem1.Size = new System.Drawing.Size(167, 22);
            this.aboutUSToolStripMenuItem1.Text = "About Us";
            // 
            // activateProductToolStripMenuItem
            // 
            this.activateProductToolStripMenuItem.Name = "activateProductToolStripMenuItem";
            this.activateProductToolStripMenuItem.Size = new System.Drawing.Size(167, 22);
            this.activateProductToolStripMenuItem.Text = "Activate Product";
            // 
            // partToolStripMenuItem
            // 
            this.partToolStripMenuItem.Name = "partToolStripMenuItem";
            this.partToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // part2ToolStripMenuItem
            // 
            this.part2ToolStripMenuItem.Name = "part2ToolStripMenuItem";
            this.part2ToolStripMenuItem.Size = new System.Drawing.Size(32, 19);
            // 
            // mainToolStrip
            // 
            this.mainToolStrip.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hometoolStripButton,
            this.hometoolStripSeparator,
            this.scantoolStripButton,
            this.scantoolStripSeparator,
            this.savetoolStripButton,
            this.savetoolStripSeparator,
            this.searchtoolStripButton,
            this.searchtoolStripSeparator,
            this.activetoolStripButton,
            this.acivetoolStripSeparator,
            this.buytoolStripButton,
            this.buytoolStripSeparator,
            this.supporttoolStripButton,
            this.supporttoolStripSeparator,
            this.toolStripButton_Exit});
            this.mainToolStrip.Location = new System.Drawing.Point(0, 110);
            this.mainToolStrip.Name = "mainToolStrip";
            this.mainToolStrip.Size = new System.Drawing.Size(892, 38);
            this.mainToolStrip.TabIndex = 8;
            // 
            // hometoolStripButton
            // 
            this.hometoolStripButton.AutoSize = false;
            this.hometoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("hometoolStripButton.Image")));
            this.hometoolStripButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.hometoolStripButton.Name = "hometoolStripButton";
            this.hometoolStripButton.Size = new System.Drawing.Size(55, 35);
            this.hometoolStripButton.Text = "Home";
            this.hometoolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.hometoolStripButton.Visible = false;
            this.hometoolStripButton.Click += new System.EventHandler(this.hometoolStripButton_Click);
            // 
            // hometoolStripSeparator
            // 
            this.hometoolStripSeparator.Name = "hometoolStripSeparator";
            this.hometoolStripSeparator.Size = new System.Drawing.Size(6, 38);
            this.hometoolStripSeparator.Visible = false;
            // 
            // scantoolStripButton
            // 
            this.scantoolStripButton.AutoSize = false;
            this.scantoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("scantoolStripButton.Image")));
            this.scantoolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.scantoolStripButton.Name = "scantoolStripButton";
            this.scantoolStripButton.Size = new System.Drawing.Size(65, 35);
            this.scantoolStripButton.Text = "Scan Disk";
            this.scantoolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.scantoolStripButton.Click += new System.EventHandler(this.scantoolStripButton_Click);
            // 
            // scantoolStripSeparator
            //
            this.scantoolStripSeparator.Name = "scantoolStripSeparator";
            this.scantoolStripSeparator.Size = new System.Drawing.Size(6, 38);
            // 
            // savetoolStripButton
            // 
            this.savetoolStripButton.AutoSize = false;
            this.savetoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("savetoolStripButton.Image")));
            this.savetoolStripButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.savetoolStripButton.Name = "savetoolStripButton";
            this.savetoolStripButton.Size = new System.Drawing.Size(55, 35);
            this.savetoolStripButton.Text = "Save";
            this.savetoolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.savetoolStripButton.Visible = false;
            this.savetoolStripButton.Click += new System.EventHandler(this.savetoolStripButton_Click);
            // 
            // savetoolStripSeparator
            // 
            this.savetoolStripSeparator.Name = "savetoolStripSeparator";
            this.savetoolStripSeparator.Size = new System.Drawing.Size(6, 38);
            this.savetoolStripSeparator.Visible = false;
            // 
            // searchtoolStripButton
            // 
            this.searchtoolStripButton.AutoSize = false;
            this.searchtoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("searchtoolStripButton.Image")));
            this.searchtoolStripButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.searchtoolStripButton.Name = "searchtoolStripButton";
            this.searchtoolStripButton.Size = new System.Drawing.Size(55, 35);
            this.searchtoolStripButton.Text = "Search";
            this.searchtoolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.searchtoolStripButton.Visible = false;
            this.searchtoolStripButton.Click += new System.EventHandler(this.searchtoolStripButton_Click);
            // 
            // searchtoolStripSeparator
            // 
            this.searchtoolStripSeparator.Name = "searchtoolStripSeparator";
            this.searchtoolStripSeparator.Size = new System.Drawing.Size(6, 38);
            this.searchtoolStripSeparator.Visible = false;
            // 
            // activetoolStripButton
            // 
            this.activetoolStripButton.AutoSize = false;
            this.activetoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("activetoolStripButton.Image")));
            this.activetoolStripButton.ImageTransparentColor = System.Drawing.Color.White;
            this.activetoolStripButton.Name = "activetoolStripButton";
            this.activetoolStripButton.Size = new System.Drawing.Size(55, 35);
            this.activetoolStripButton.Text = "Activate";
            this.activetoolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.activetoolStripButton.Click += new System.EventHandler(this.activetoolStripButton_Click);
            // 
            // acivetoolStripSeparator
            // 
            this.acivetoolStripSeparator.Name = "acivetoolStripSeparator";
            this.acivetoolStripSeparator.Size = new System.Drawing.Size(6, 38);
            // 
            // buytoolStripButton
            // 
            this.buytoolStripButton.AutoSize = false;
            this.buytoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("buytoolStripButton.Image")));
            this.buytoolStripButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.buytoolStripButton.Name = "buytoolStripButton";
            this.buytoolStripButton.Size = new System.Drawing.Size(55, 35);
            this.buytoolStripButton.Text = "Buy";
            this.buytoolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.buytoolStripButton.Visible = false;
            this.buytoolStripButton.Click += new System.EventHandler(this.buytoolStripButton_Click);
            // 
            // buytoolStripSeparator
            // 
            this.buytoolStripSeparator.Name = "buytoolStripSeparator";
            this.buytoolStripSeparator.Size = new System.Drawing.Size(6, 38);
            this.buytoolStripSeparator.Visible = false;
            // 
            // supporttoolStripButton
            // 
            this.supporttoolStripButton.AutoSize = false;
            this.supporttoolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("supporttoolStripButton.Image")));
            this.supporttoolStripButton.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.supporttoolStripButton.Name = "supporttoolStripButton";
            this.supporttoolStripButton.Size = new System.Drawing.Size(55, 35);
            this.supporttoolStripButton.Text = "Support";
            this.supporttoolStripButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.supporttoolStripButton.Click += new System.EventHandler(this.supporttoolStripButton_Click);
            // 
            // supporttoolStripSeparator
            // 
            this.supporttoolStripSeparator.Name = "supporttoolStripSeparator";
            this.supporttoolStripSeparator.Size = new System.Drawing.Size(6, 38);
            // 
            // toolStripButton_Exit
            // 
            this.toolStripButton_Exit.AutoSize = false;
            this.toolStripButton_Exit.Image = ((System.Drawing.Image)(resources.GetObject("toolStripButton_Exit.Image")));
            this.toolStripButton_Exit.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.toolStripButton_Exit.Name = "toolStripButton_Exit";
            this.toolStripButton_Exit.Size = new System.Drawing.Size(55, 35);
            this.toolStripButton_Exit.Text = "Exit";
            this.toolStripButton_Exit.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.toolStripButton_Exit.Click += new System.EventHandler(this.toolStripButton_Exit_Click);
            // 
            // bodyPanel
            // 
            this.bodyPanel.Controls.Add(this.HomePage);
            this.bodyPanel.Controls.Add(this.mainstatusStrip);
            this.bodyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.bodyPanel.Location = new System.Drawing.Point(0, 148);
            this.bodyPanel.Margin = new System.Windows.Forms.Padding(0);
            this.bodyPanel.Name = "bodyPanel";
            this.bodyPanel.Size = new System.Drawing.Size(892, 488);
            this.bodyPanel.TabIndex = 10;
            // 
            // HomePage
            // 
            this.HomePage.Dock = System.Windows.Forms.DockStyle.Fill;
            this.HomePage.FifthLink = null;
            this.HomePage.FifthLinkText = null;
            this.HomePage.FirstLink = "Scan Disk(s)";
            this.HomePage.FirstLinkText = "Scan the corrupted partition for the Hard Disk.";
            this.HomePage.Location = new System.Drawing.Point(0, 0);
            this.HomePage.Margin = new System.Windows.Forms.Padding(0);
            this.HomePage.Name = "HomePage";
            this.HomePage.SecondLink = null;
            this.HomePage.SecondLinkText = "Read about PrinoVex Hard Disk Drive Recovery.";
            this.HomePage.Size = new System.Drawing.Size(892, 466);
            this.HomePage.TabIndex = 4;
            this.HomePage.Visible = false;
            this.HomePage.Load += new EventHandler(this.HomePage_Load);
            this.HomePage.SendHelpLinkEvent += new PrinoVex.UIFramework.WelCome.SendEventHandler(this.HomePage_SendHelpLinkEvent);
            this.HomePage.SendProductLinkEvent += new PrinoVex.UIFramework.WelCome.SendEventHandler(this.HomePage_SendProductLinkEvent);
            // 
            // mainstatusStrip
            // 
            this.mainstatusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabel});
            this.mainstatusStrip.Location = new System.Drawing.Point(0, 466);
            this.mainstatusStrip.Name = "mainstatusStrip";
            this.mainstatusStrip.Size = new System.Drawing.Size(892, 22);
            this.mainstatusStrip.TabIndex = 2;
            this.mainstatusStrip.Text = "statusStrip1";
            // 
            // toolStripStatusLabel
            // 
            this.toolStripStatusLabel.Name = "toolStripStatusLabel";
            this.toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // panel3
            // 
            this.panel3.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("panel3.BackgroundImage")));
            this.panel3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 24);
            this.panel3.Margin = new System.Windows.Forms.Padding(0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(892, 86);
            this.panel3.TabIndex = 7;
            // 
            // mainMenu
            // 
            this.mainMenu.BackColor = System.Drawing.SystemColors.ButtonFace;
            this.mainMenu.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
            this.mainMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.helpToolStripMenuItem});
            this.mainMenu.Location = new System.Drawing.Point(0, 0);
            this.mainMenu.Name = "mainMenu";
            this.mainMenu.Size = new System.Drawing.Size(892, 24);
            this.mainMenu.TabIndex = 4;
            this.mainMenu.Text = "menuStrip1";
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.hometoolStripMenuItem,
            this.scanToolStripMenuItem,
            this.saveToolStripMenuItem,
            this.toolStripSeparator6,
            this.closeToolStripMenuItem,
            this.ToolStripMenuItem_exit});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(38, 20);
            this.toolStripMenuItem1.Text = "File";
            // 
            // hometoolStripMenuItem
            //
            this.hometoolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("hometoolStripMenuItem.Image")));
            this.hometoolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.hometoolStripMenuItem.Name = "hometoolStripMenuItem";
            this.hometoolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.hometoolStripMenuItem.Text = "Ho&me";
            this.hometoolStripMenuItem.Visible = false;
            this.hometoolStripMenuItem.Click += new System.EventHandler(this.hometoolStripMenuItem_Click);
            //
            // scanToolStripMenuItem
            // 
            this.scanToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("scanToolStripMenuItem.Image")));
            this.scanToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.scanToolStripMenuItem.Name = "scanToolStripMenuItem";
            this.scanToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.scanToolStripMenuItem.Text = "Scan &Disk";
            this.scanToolStripMenuItem.Click += new System.EventHandler(this.scanToolStripMenuItem_Click);
            // 
            // saveToolStripMenuItem
            // 
            this.saveToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.folderToolStripMenuItem,
            this.fileToolStripMenuItem});
            this.saveToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("saveToolStripMenuItem.Image")));
            this.saveToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
            this.saveToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.saveToolStripMenuItem.Text = "&Save";
            this.saveToolStripMenuItem.Visible = false;
            // 
            // folderToolStripMenuItem
            // 
            this.folderToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("folderToolStripMenuItem.Image")));
            this.folderToolStripMenuItem.Name = "folderToolStripMenuItem";
            this.folderToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.folderToolStripMenuItem.Text = "Folder(s)";
            this.folderToolStripMenuItem.Click += new System.EventHandler(this.folderToolStripMenuItem_Click);
            // 
            // fileToolStripMenuItem
            // 
            this.fileToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("fileToolStripMenuItem.Image")));
            this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
            this.fileToolStripMenuItem.Size = new System.Drawing.Size(125, 22);
            this.fileToolStripMenuItem.Text = "File(s)";
            this.fileToolStripMenuItem.Click += new System.EventHandler(this.fileToolStripMenuItem_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(149, 6);
            // 
            // closeToolStripMenuItem
            //
            this.closeToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("closeToolStripMenuItem.Image")));
            this.closeToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.closeToolStripMenuItem.Name = "closeToolStripMenuItem";
            this.closeToolStripMenuItem.Size = new System.Drawing.Size(152, 22);
            this.closeToolStripMenuItem.Text = "&Close";
            this.closeToolStripMenuItem.Visible = false;
            // 
            // ToolStripMenuItem_exit
            // 
            this.ToolStripMenuItem_exit.Image = ((System.Drawing.Image)(resources.GetObject("ToolStripMenuItem_exit.Image")));
            this.ToolStripMenuItem_exit.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.ToolStripMenuItem_exit.Name = "ToolStripMenuItem_exit";
            this.ToolStripMenuItem_exit.Size = new System.Drawing.Size(152, 22);
            this.ToolStripMenuItem_exit.Text = "E&xit";
            this.ToolStripMenuItem_exit.Click += new System.EventHandler(this.ToolStripMenuItem_exit_Click);
            // 
            // helpToolStripMenuItem
            // 
            this.helpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.aboutUsToolStripMenuItem,
            this.helpToolStripMenuItem1,
            this.toolStripSeparator9,
            this.buytoolStripMenuItem,
            this.visitWebsiteToolStripMenuItem,
            this.toolStripSeparator10,
            this.onlineSupportToolStripMenuItem});
            this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
            this.helpToolStripMenuItem.Size = new System.Drawing.Size(44, 20);
            this.helpToolStripMenuItem.Text = "Help";
            this.helpToolStripMenuItem.Click += new System.EventHandler(this.helpToolStripMenuItem_Click);
            //
            // aboutUsToolStripMenuItem
            // 
            this.aboutUsToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("aboutUsToolStripMenuItem.Image")));
            this.aboutUsToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.aboutUsToolStripMenuItem.Name = "aboutUsToolStripMenuItem";
            this.aboutUsToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.aboutUsToolStripMenuItem.Text = "About Us";
            this.aboutUsToolStripMenuItem.Click += new System.EventHandler(this.aboutUsToolStripMenuItem_Click);
            // 
            // helpToolStripMenuItem1
            // 
            this.helpToolStripMenuItem1.Image = ((System.Drawing.Image)(resources.GetObject("helpToolStripMenuItem1.Image")));
            this.helpToolStripMenuItem1.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.helpToolStripMenuItem1.Name = "helpToolStripMenuItem1";
            this.helpToolStripMenuItem1.Size = new System.Drawing.Size(159, 22);
            this.helpToolStripMenuItem1.Text = "Help Contents";
            this.helpToolStripMenuItem1.Click += new System.EventHandler(this.helpToolStripMenuItem1_Click);
            //
            // toolStripSeparator9
            //
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(156, 6);
            // 
            // buytoolStripMenuItem
            // 
            this.buytoolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("buytoolStripMenuItem.Image")));
            this.buytoolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.buytoolStripMenuItem.Name = "buytoolStripMenuItem";
            this.buytoolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.buytoolStripMenuItem.Text = "Buy Online";
            this.buytoolStripMenuItem.Click += new System.EventHandler(this.buytoolStripMenuItem_Click);
            // 
            // visitWebsiteToolStripMenuItem
            // 
            this.visitWebsiteToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("visitWebsiteToolStripMenuItem.Image")));
            this.visitWebsiteToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.visitWebsiteToolStripMenuItem.Name = "visitWebsiteToolStripMenuItem";
            this.visitWebsiteToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.visitWebsiteToolStripMenuItem.Text = "Visit Website";
            this.visitWebsiteToolStripMenuItem.Click += new System.EventHandler(this.visitWebsiteToolStripMenuItem_Click);
            // 
            // toolStripSeparator10
            //
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(156, 6);
            //
            // onlineSupportToolStripMenuItem
            // 
            this.onlineSupportToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("onlineSupportToolStripMenuItem.Image")));
            this.onlineSupportToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Transparent;
            this.onlineSupportToolStripMenuItem.Name = "onlineSupportToolStripMenuItem";
            this.onlineSupportToolStripMenuItem.Size = new System.Drawing.Size(159, 22);
            this.onlineSupportToolStripMenuItem.Text = "Online Support";
            this.onlineSupportToolStripMenuItem.Click += new System.EventHandler(this.onlineSupportToolStripMenuItem_Click);
            // 
            // appImages
            // 
            this.appImages.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("appImages.ImageStream")));
            this.appImages.TransparentColor = System.Drawing.Color.Transparent;
            this.appImages.Images.SetKeyName(0, "Preview File.ico");
            this.appImages.Images.SetKeyName(1, "XP Drive Fixed.ico");
            this.appImages.Images.SetKeyName(2, "XP Folder Close.ico");
            this.appImages.Images.SetKeyName(3, "Open.ico");
            this.appImages.Images.SetKeyName(4, "DeletedItems.ico");
            this.appImages.Images.SetKeyName(5, "EXIT.ico");
            this.appImages.Images.SetKeyName(6, "Abouts.ico");
            this.appImages.Images.SetKeyName(7, "DeletedIcon.ico");
            this.appImages.Images.SetKeyName(8, "Open.ico");
            this.appImages.Images.SetKeyName(9, "Hard-disk.ico");
            this.appImages.Images.SetKeyName(10, "System-icon.png");
            // 
            // FrmPartition
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.BackgroundImage = global::PrinoVex.Recovery.NTFSPartition.Properties.Resources.back;
            this.ClientSize = new System.Drawing.Size(892, 636);
            this.Controls.Add(this.bodyPanel);
            this.Controls.Add(this.mainToolStrip);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.mainToolbar);
            this.Controls.Add(this.mainMenu);
            this.Font = new Font("Verdana", 8.25F, FontStyle.Regular, GraphicsUnit.Point, ((System.Byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this.mainMenu;
            this.Name = "FrmPartition";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.mainToolStrip.ResumeLayout(false);
            this.mainToolStrip.PerformLayout();
            this.bodyPanel.ResumeLayout(false);
            this.bodyPanel.PerformLayout();
            this.mainstatusStrip.ResumeLayout(false);
            this.mainstatusStrip.PerformLayout();
            this.mainMenu.ResumeLayout(false);
            this.mainMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        #region Constructor

        /// <summary>
        /// Class constructor.
        /// </summary>
        public FrmPartition()
        {
            // The flag values are set first so they are in place before Init wires the
            // close-button events.
            m_enable = 1;
            m_disable = 2;
            // Blocks the UI thread for the splash display before any control of this form exists.
            doSplash();
            // Must run before checkForVersionType and Init, because both set properties of
            // designer-created controls.
            InitializeComponent();
            checkPreRequisites();
            checkForVersionType();
            // Creates the folders that OnFormClosing deletes when the user confirms quitting.
            initiateAppDirectory();
            Init();
        }

        #endregion

        #region  Methods
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            // A message with id 164 returns here without reaching base.WndProc, so the form's
            // default handling never runs for it; every other message passes through.
            if (m.Msg == 164)
            {
                return;
            }
            base.WndProc(ref m);
        }
        /// <summary>
        /// Show the splash screen
        /// </summary>
        private void doSplash()
        {
            Splash splash = new Splash();
            // Update forces a paint because the message loop is not yet running; Sleep then holds
            // the splash for 5000 ms before Close removes it.
            splash.Show();
            splash.Opacity = 1;
            splash.Update();
            System.Threading.Thread.Sleep(5000);
            splash.Close();
        }

        private void checkPreRequisites()
        {
            Requisite req = new Requisite();
            req.AccessToFileSystem = true;
            // The true argument is what sets this apart from the menu-triggered check, which
            // passes false.
            Util.CheckPrerequisite(req, true);
        }

        private void Init()
        {
            this.HomePage.Visible = true;
            this.g_homePage = new WelCome();
            // The instance created on the line above is discarded at once; only the designer's
            // HomePage is kept.
            this.g_homePage = this.HomePage;
            this.g_mainToolStrip = this.mainToolStrip;
            this.g_objDriveList = new DriveList();
            this.g_objDriveList.RecoverFormat += new DriveList.OnRecoverFormat(this.g_objDriveList_RecoverFormat);
            this.g_objDriveList.RecoverWithDeleted += new DriveList.OnRecoverWithDeleted(this.g_objDriveList_RecoverWithDeleted);
            this.g_objDriveList.RecoverWithoutDeleted += new DriveList.OnRecoverWithoutDeleted(this.g_objDriveList_RecoverWithoutDeleted);
            this.g_objDriveList.DisableCloseButton += new DriveList.OnDisableCloseButton(this.disableCloseButton);
            // These are static events, so an instance of any of these four classes that raises
            // them reaches this form's close-button handlers.
            PartitionData.DisableCloseButton += new PartitionData.OnDisableCloseButton(this.disableCloseButton);
            PartitionData.EnableCloseButton += new PartitionData.OnEnableCloseButton(this.enableCloseButton);
            Progress.EnableCloseButton += new Progress.OnEnableCloseButton(this.enableCloseButton);
            ProgressDlg.EnableCloseButton += new ProgressDlg.OnEnableCloseButton(this.enableCloseButton);
            NTFSFileManager.EnableCloseButton += new NTFSFileManager.OnEnableCloseButton(this.enableCloseButton);
            this.m_seletedDrive = new ArrayList();
            // Logging configuration is loaded last, after the splash, the checks and the folder
            // creation.
            log4net.Config.XmlConfigurator.Configure();
        }

        private void checkForVersionType()
        {
            // Both branches set the same window and dialog captions; only the version label and
            // the visibility of the activate, buy and Actions entries differ. FrmSearch later
            // reads Message.VERSIONTYPE for its title.
            if (Util.IsFullVersion())
            {
                Message.VERSIONTYPE = "Full Version";

                this.Text = Message.TITLE + " - " + Message.VERSIONTYPE;

                DllImportClass.DIALOGCAPTION = Message.TITLE;

                activetoolStripButton.Visible = false;
                acivetoolStripSeparator.Visible = false;
                actionToolStripMenuItem.Visible = false;
                buytoolStripButton.Visible = false;
                buytoolStripSeparator.Visible = false;
                buytoolStripMenuItem.Visible = false;
            }

            else
            {
                Message.VERSIONTYPE = "Demo Version";

                this.Text = Message.TITLE + " - " + Message.VERSIONTYPE;

                DllImportClass.DIALOGCAPTION = Message.TITLE;
                
                activetoolStripButton.Visible = true;
                acivetoolStripSeparator.Visible = true;
                actionToolStripMenuItem.Visible = true;
                buytoolStripButton.Visible = true;
                buytoolStripSeparator.Visible = true;
                buytoolStripMenuItem.Visible = true;
            }
        }

        /// <summary>
        /// Method to initiate temp, SaveFiles and ICONS folder
        /// </summary>
        private void initiateAppDirectory()
        {
            // temp\sys_hdd_rec is nested, and DirectoryInfo.Create builds every missing level of
            // the path.
            DirectoryInfo objDirInfo = new DirectoryInfo(Application.StartupPath + "\\temp\\sys_hdd_rec");
            if (!objDirInfo.Exists)
            {
                objDirInfo.Create();
            }

            objDirInfo = new DirectoryInfo(Application.StartupPath + "\\ICONS");
            if (!objDirInfo.Exists)
            {
                objDirInfo.Create();
            }

            objDirInfo = new DirectoryInfo(Application.StartupPath + "\\SaveFiles");
            if (!objDirInfo.Exists)
            {
                objDirInfo.Create();
            }

            objDirInfo = null;

            FileInfo objFileInfo = new FileInfo(Application.StartupPath + "\\ICONS\\NTFSManager.c");
            if (!objFileInfo.Exists)
            {
                // Create opens a stream on the new empty file; Dispose closes it so the file is
                // not left open.
                objFileInfo.Create().Dispose();
            }
        }

        /// <summary>
        /// Partition Data model object instatiation
        /// </summary>
        private void recoverPartition(Drive p_driveInfo)
        {
            // Brings back Scan, which the scan handler hid, then locks the toolbar and menu until
            // the new PartitionData raises enableMainFormContols.
            this.scantoolStripButton.Visible = true;
            this.scantoolStripSeparator.Visible = true;
            this.disableControls();
            // The previous view is off screen since Scan showed the drive list.
            if (this.g_PartitionCtrl != null)
            {
                this.g_PartitionCtrl.Dispose();
            }
            this.g_PartitionCtrl = new PartitionData(p_driveInfo);
            // Lets the partition view open the same search dialog as the toolbar button.
            this.g_PartitionCtrl.searchEvent += new PartitionData.doSearch(this.searchtoolStripButton_Click);
            this.g_PartitionCtrl.enableMainFormContols += new PartitionData.doEnable(this.enableControls);
            // Reading starts before the control is placed in bodyPanel; the panel swap happens
            // afterwards.
            this.g_PartitionCtrl.ReadSelectedPartition();
            g_PartitionCtrl.Dock = DockStyle.Fill;
            this.bodyPanel.Controls.Clear();
            this.bodyPanel.Controls.Add(this.g_PartitionCtrl);
        }

        /// <summary>
        /// Disable controls
        /// </summary>
        private void disableControls()
        {
            this.mainToolStrip.Enabled = false;
            this.mainMenu.Enabled = false;
        }

        /// <summary>
        ///  Re-enable tool Bar
        /// </summary>
        /// <param name="isEnable"></param>
        private void enableControls(bool isEnable)
        {
            // False hides File > Save and disables both bars. True shows Save, and that is the
            // only way its Folder(s) and File(s) items become reachable.
            this.saveToolStripMenuItem.Visible = isEnable;
            this.mainToolStrip.Enabled = isEnable;
            this.mainMenu.Enabled = isEnable;
        }
        #endregion

        /// <summary>
        /// Raised by DriveList and by the static PartitionData event; the same menu id 0xF060 is
        /// passed with flag 2 here and flag 0 in enableCloseButton.
        /// </summary>
        private void disableCloseButton(object sender, EventArgs e)
        {      	
        	//Disabling the X button of the parent from Form1
            EnableMenuItem((IntPtr)GetSystemMenu(this.Handle, false),  0xF060, 0x00000002);
            // systemMenu and m_itemCount are overwritten on every call. No state carries over between
            // the disable path and the enable path.
            systemMenu = (IntPtr)GetSystemMenu(this.Handle, false);
            m_itemCount = GetMenuItemCount(systemMenu);
            // Position m_itemCount - 1 is the last entry; with 7 items, for example, it targets
            // position 6.
            RemoveMenu(systemMenu.ToInt32(), m_itemCount - 1, m_disable);
            //Calling API to refresh the menu bar
            DrawMenuBar(this.Handle);
        }

        /// <summary>
        /// This is raised by PartitionData, Progress, ProgressDlg and NTFSFileManager when their
        /// work ends. Its steps mirror disableCloseButton and differ only in the flag values.
        /// </summary>
        private void enableCloseButton()
        {
            //Enabling the X button of the parent
            EnableMenuItem((IntPtr)GetSystemMenu(this.Handle, false), 0xF060, 0x00000000);
            //Getting the handle of the system menu
            systemMenu = (IntPtr)GetSystemMenu(this.Handle, false);
            //Getting the number of item in system menu
            m_itemCount = GetMenuItemCount(systemMenu);
            //Removing the "Close" menu item from the system menu
            RemoveMenu(systemMenu.ToInt32(), m_itemCount - 1, m_enable);
            //Calling API to refresh the menu bar
            DrawMenuBar(this.Handle);
        }

        /// <summary>
        /// Event Handler for scan button
        /// </summary>
        /// <param name="sender">Scan menu Item</param>
        /// <param name="e">Event Arguments</param>
        private void scantoolStripButton_Click(object sender, EventArgs e)
        {
            // Also reached from the Scan menu item and from the home page product link, which both
            // forward their arguments unchanged.
            mainMenu.Enabled = true;
            HomePage.Visible = false;
            this.scantoolStripButton.Visible = false;
            scantoolStripSeparator.Visible = false;
            this.scanToolStripMenuItem.Visible = false;
            this.saveToolStripMenuItem.Visible = false;
            this.savetoolStripButton.Visible = false;
            this.savetoolStripSeparator.Visible = false;
            this.saveToolStripMenuItem.Visible = false;
            this.searchtoolStripButton.Visible = false;
            this.searchtoolStripSeparator.Visible = false;
            this.searchToolStripMenuItem.Visible = false;
            // Clear removes every child, HomePage included, without disposing them, so HomePage
            // stays usable through g_homePage.
            this.bodyPanel.Controls.Clear();
            g_objDriveList.Dock = DockStyle.Fill;
            this.bodyPanel.Controls.Add(this.g_objDriveList);
            this.mainMenu.Visible = true;
            // Home becomes the way back to the welcome page once the drive list is showing.
            this.hometoolStripButton.Visible = true;
            this.hometoolStripSeparator.Visible = true;
            this.hometoolStripMenuItem.Visible = true;
        }

        /// <summary>
        /// Each of the three recovery modes runs the same steps here, so any difference between
        /// them lies inside Drive or PartitionData. Save and Search become visible only after
        /// recoverPartition has set g_PartitionCtrl.
        /// </summary>
        private void g_objDriveList_RecoverWithoutDeleted(Drive p_selectedDrive)
        {
           
            this.recoverPartition(p_selectedDrive);
            this.savetoolStripButton.Visible = true;
            this.savetoolStripSeparator.Visible = true;
            this.searchtoolStripButton.Visible = true;
            this.searchtoolStripSeparator.Visible = true;
        }

        /// <summary>
        /// Same sequence as the handler for recovery without deleted items.
        /// </summary>
        private void g_objDriveList_RecoverWithDeleted(Drive p_selectedDrive)
        {
         
            this.recoverPartition(p_selectedDrive);
            this.savetoolStripButton.Visible = true;
            this.savetoolStripSeparator.Visible = true;
            this.searchtoolStripButton.Visible = true;
            this.searchtoolStripSeparator.Visible = true;
        }

        /// <summary>
        /// Same sequence again, for the format recovery event.
        /// </summary>
        private void g_objDriveList_RecoverFormat(Drive selectedDrive)
        {

            this.recoverPartition(selectedDrive);
            this.savetoolStripButton.Visible = true;
            this.savetoolStripSeparator.Visible = true;
            this.searchtoolStripButton.Visible = true;
            this.searchtoolStripSeparator.Visible = true;
        }

        private void hometoolStripButton_Click(object sender, EventArgs e)
        {
            // g_PartitionCtrl is left alive here; it is disposed only when the next recovery
            // replaces it.
            mainMenu.Enabled = true;
            this.hometoolStripButton.Visible = false;
            this.hometoolStripSeparator.Visible = false;
            this.hometoolStripMenuItem.Visible = false;
            this.recoverToolStripMenuItem.Visible = false;
            this.savetoolStripButton.Visible = false;
            this.savetoolStripSeparator.Visible = false;
            this.saveToolStripMenuItem.Visible = false;
            this.searchtoolStripButton.Visible = false;
            this.searchtoolStripSeparator.Visible = false;
            this.bodyPanel.Controls.Clear();
            // HomePage may have been left hidden by a scan, so it is made visible again before it
            // is re-added.
            g_homePage.Visible = true;
            g_homePage.Dock = DockStyle.Fill;
            this.bodyPanel.Controls.Add(g_homePage);
            this.scantoolStripButton.Visible = true;
            this.scantoolStripSeparator.Visible = true;

            this.scanToolStripMenuItem.Visible = true;
        }

        private void scanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.scantoolStripButton_Click(sender, e);
        }

        /// <summary>
        /// Event call to Handle Scan operation
        /// </summary>
        /// <param name="sender">Sender object</param>
        /// <param name="e">Link Event Arguments</param>
        private void HomePage_SendProductLinkEvent(object sender, LinkEventArgs e)
        {
            // LinkEventArgs passes as EventArgs; the scan handler uses neither argument.
            this.scantoolStripButton_Click(sender, e);
        }

        /// <summary>
        /// Close Form
        /// </summary>
        /// <param name="p_sender">Sender object</param>
        /// <param name="p_e">Event Agruments</param>
        private void closeToolStripMenuItem_Click(object p_sender, EventArgs p_e)
        {
            // Close goes through OnFormClosing, so the user is asked to confirm.
            this.Close();
        }

        private void toolStripButton_Exit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void hometoolStripMenuItem_Click(object sender, EventArgs e)
        {
            hometoolStripButton_Click(sender, e);
        }
        private void ToolStripMenuItem_exit_Click(object p_sender, EventArgs p_e)
        {
            Close();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {

            // Only user-initiated closes prompt and clean up; any other close reason skips both.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                DialogResult confirmResult = Util.ShowAlert(DllImportClass.DIALOGCAPTION, "Do you want to quit the application?", Choice.YESNO);
                if (confirmResult == DialogResult.No)
                {
                    Application.DoEvents();
                    // Setting Cancel keeps the form open, and no folders are touched.
                    e.Cancel = true;
                }
                else
                {
                    try
                    {
                        // Each delete is recursive and removes the whole tree, including temp
                        // rather than only temp\sys_hdd_rec. If one throws, the remaining deletes
                        // are skipped and the error is only logged; a locked file under temp, for
                        // example, leaves SaveFiles and ICONS in place while the close still
                        // proceeds.
                        Directory.Delete(Application.StartupPath + "\\temp\\", true);
                        Directory.Delete(Application.StartupPath + "\\SaveFiles\\", true);
                        Directory.Delete(Application.StartupPath + "\\ICONS\\", true);
                    }
                    catch (Exception exp)
                    {
                        m_objLogFile.Error(exp.ToString());
                    }
                }
    
            } 
            // Called on every path, so FormClosing subscribers see whatever Cancel value was set
            // above.
            base.OnFormClosing(e);
        }
        private void aboutUsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Util.ShowAboutUs(Message.PRODUCTNAME, Message.VERSIONNUMBER, Message.WEBSITE);
        }

        private void helpToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            // Opens the help file named by Message.HELPFILENAME, with this form as the parent.
            Help.ShowHelp(this, Message.HELPFILENAME);
        }

        private void buytoolStripMenuItem_Click(object sender, EventArgs e)
        {
            Util.LaunchWebsite(Message.ONLINEBUYSITE);
        }

        private void visitWebsiteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Util.LaunchWebsite(Message.WEBSITE);
        }

        private void onlineSupportToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Util.LaunchWebsite(Message.SUPPORT);
        }

        private void checkPreRequisitesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Requisite req = new Requisite();
            req.AccessToFileSystem = true;
            // Same check as at startup, but with false as the second argument.
            Util.CheckPrerequisite(req, false);
        }

        /// <summary>
        /// Search object instance
        /// </summary>
        /// <param name="sender">sender object</param>
        /// <param name="e">Event Arguments</param>
        public void searchtoolStripButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Does nothing before the first recovery, when no partition view exists.
                if (g_PartitionCtrl != null)
                {
                    FrmSearch frmSearch = new FrmSearch(g_PartitionCtrl);
                    frmSearch.Text = Message.CAPTION + " - " + Message.VERSIONTYPE;
                    // The dialog gets the partition view and its file-info data set, so searches
                    // run over the data that view already read.
                    frmSearch.DiskData = g_PartitionCtrl.FileInfoDataSet;
                    frmSearch.ShowDialog(this);
                    // A form shown with ShowDialog is not disposed when it closes, so it is
                    // disposed here.
                    frmSearch.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }

        private void savetoolStripButton_Click(object sender, EventArgs e)
        {
            m_sender = sender;
            m_e = e;
      
            // The version is checked again on every click instead of reusing the startup result.
            if (Util.IsFullVersion())
            {
                this.g_PartitionCtrl.frmMain_saveToolStripMenuItem_Click(sender, e);
            }
            else
            {
                Util.ShowAlert(DllImportClass.DIALOGCAPTION, "This feature is available in Registered Version.");
            }
        }

        
        private void folderToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Reachable only under File > Save, which enableControls shows, so g_PartitionCtrl is
            // set by then. Folder(s) maps to the view's recoverToolStripMenuItem_Click.
            this.g_PartitionCtrl.recoverToolStripMenuItem_Click(sender, e);
        }

        private void fileToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // File(s) maps to the view's saveToolStripMenuItem_Click.
            this.g_PartitionCtrl.saveToolStripMenuItem_Click(sender, e);
        }

        private void buytoolStripButton_Click(object sender, EventArgs e)
        {
            // Forwards to the menu handler so the toolbar button and the Buy Online menu item open
            // the same page.
            this.buytoolStripMenuItem_Click(sender, e);
        }

        private void activetoolStripButton_Click(object sender, EventArgs e)
        {
            // Hands product activation to Util, with the message caption as its title.
            Util.ActivateProduct(Message.CAPTION);
        }

        private void supporttoolStripButton_Click(object sender, EventArgs e)
        {
            // Forwards to the Online Support menu handler.
            this.onlineSupportToolStripMenuItem_Click(sender, e);
        }

        private void HomePage_SendHelpLinkEvent(object sender, LinkEventArgs e)
        {
            // The home page's help link opens the same help file as Help Contents.
            this.helpToolStripMenuItem1_Click(sender, e);
        }

        private void helpToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void HomePage_Load(object sender, EventArgs e)
        {

        }
    }
}
