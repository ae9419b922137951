/*
 * A Windows Forms window edits a package of named byte entries held in a Package object, with a
 * list view that mirrors it row by row through the Index column. Menu handlers open, save, import,
 * export, rename and remove entries, and each of them sets or clears the unsaved-changes flag that
 * CheckForChanges checks before a package is replaced or the window closes. A selection change is
 * debounced by a timer and then feeds ShowCompression, which asks Compression to identify the
 * selected entries, fills the compression panel and, for entries of a known picture size, calls
 * ShowPicture. ShowPicture turns 64000-byte or five-plane data into a 320 x 200 bitmap using a
 * palette chosen from a combo box that holds named palette entries and "<Internal>" palettes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Text;
using System.IO;

namespace PelriDor
{

	/// <summary>
	/// Main window; the list view rows and the package entries are kept in step by storing each
	/// entry's package index as the row's first (hidden) column.
	/// </summary>
	public class WT : Form
	{
		private System.ComponentModel.IContainer components = null;
		private StatusStrip statusBar;
		private ToolStripStatusLabel infoSB;
		private MenuStrip MenuBar;
		private ToolStripMenuItem fileToolStripMenuItem;
		private ToolStripMenuItem newPackageToolStripMenuItem;
		private ToolStripMenuItem openPackageToolStripMenuItem;
		private ToolStripMenuItem savePackageToolStripMenuItem;
		private ToolStripMenuItem savePackageAsToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem importFilesToolStripMenuItem;
		private ToolStripMenuItem exportFilesToolStripMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem exitToolStripMenuItem;
		private TabControl tabControl1;
		private TabPage overviewTP;
		private SplitContainer splitContainer1;
		private ListView packageLV;
		private ColumnHeader columnIndex;
		private ColumnHeader columnName;
		private ColumnHeader columnSize;
		private OpenFileDialog packageOFD;
		private ColumnHeader columnType;
		private ToolStripMenuItem editToolStripMenuItem;
		private ToolStripMenuItem renameFilesToolStripMenuItem;
		private ToolStripMenuItem removeFilesToolStripMenuItem;
		private SaveFileDialog packageSFD;
		private OpenFileDialog importOFD;
		private FolderBrowserDialog exportFBD;
		private GroupBox compressionGB;
		private ComboBox compressionMethodCBV;
		private Label compressionOriginalSizeLT;
		private Label compressionCompressedSizeLT;
		private Label compressionMethodLT;
		private Label compressionEfficiencyLT;
		private Label compressionOriginalSizeLV;
		private Label compressionCompressedSizeLV;
		private Label compressionEfficiencyLV;
		private GroupBox pictureGB;
		private PictureBox picturePB;
		private ComboBox paletteCBV;
		private Label picturePaletteLT;
		private Label pictureResolutionLT;
		private Label pictureTypeLT;
		private Label pictureResolutionLV;
		private Label pictureTypeLV;
		private ToolStripMenuItem helpToolStripMenuItem;
		private ToolStripMenuItem aboutToolStripMenuItem;

		/// <summary>
		/// Set by import, rename, remove and compression changes, and cleared by a successful save,
		/// by New and by Open; CheckForChanges only prompts while it is true.
		/// </summary>
		private bool changed;
		private ListViewColumnSorter lvwColumnSorter;
		/// <summary>
		/// Pending debounce timer for list selection changes; it is null whenever no update is
		/// queued.
		/// </summary>
		private Timer selectionTimer;

		/// <summary>
		/// Compression method text shown for the current selection; a method change uses it as the
		/// method to decompress from, and "None" or "" means the data is taken as stored.
		/// </summary>
		private string oldCompressionMethod = "";
		/// <summary>
		/// Full path of the package last opened; empty for a new package, which makes Save behave
		/// like Save As.
		/// </summary>
		private string openedFile = "";
		private Package package = new Package();

		/// <summary>
		/// The sorter starts on column 1 (Name), ascending, so a freshly filled list is ordered by
		/// file name rather than by index.
		/// </summary>
		public WT()
		{
			InitializeComponent();
			lvwColumnSorter = new ListViewColumnSorter();
			packageLV.ListViewItemSorter = lvwColumnSorter;
			lvwColumnSorter.SortColumn = 1;
			lvwColumnSorter.Order = SortOrder.Ascending;
		}

		protected override void Dispose(bool disposing){
			if(disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the controls. Other methods reach menu entries by position: in the File menu 2 is
		/// Save, 3 is Save As and 6 is Export; in the Edit menu 0 is Rename and 1 is Remove.
		/// Reordering these items changes which entries are enabled or disabled.
		/// </summary>
		private void InitializeComponent(){
			ComponentResourceManager resources =
				new ComponentResourceManager(typeof(WT));
			this.statusBar = new StatusStrip();
			this.infoSB = new ToolStripStatusLabel();
			this.MenuBar = new MenuStrip();
			this.fileToolStripMenuItem = new ToolStripMenuItem();
			this.newPackageToolStripMenuItem = new ToolStripMenuItem();
			this.openPackageToolStripMenuItem = new ToolStripMenuItem();
			this.savePackageToolStripMenuItem = new ToolStripMenuItem();
			this.savePackageAsToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.importFilesToolStripMenuItem = new ToolStripMenuItem();
			this.exportFilesToolStripMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.exitToolStripMenuItem = new ToolStripMenuItem();
			this.editToolStripMenuItem = new ToolStripMenuItem();
			this.renameFilesToolStripMenuItem = new ToolStripMenuItem();
			this.removeFilesToolStripMenuItem = new ToolStripMenuItem();
			this.helpToolStripMenuItem = new ToolStripMenuItem();
			this.aboutToolStripMenuItem = new ToolStripMenuItem();
			this.tabControl1 = new TabControl();
			this.overviewTP = new TabPage();
			this.pictureGB = new GroupBox();
			this.pictureResolutionLV = new Label();
			this.pictureTypeLV = new Label();
			this.pictureResolutionLT = new Label();
			this.pictureTypeLT = new Label();
			this.picturePaletteLT = new Label();
			this.paletteCBV = new ComboBox();
			this.picturePB = new PictureBox();
			this.compressionGB = new GroupBox();
			this.compressionOriginalSizeLV = new Label();
			this.compressionCompressedSizeLV = new Label();
			this.compressionEfficiencyLT = new Label();
			this.compressionEfficiencyLV = new Label();
			this.compressionOriginalSizeLT = new Label();
			this.compressionCompressedSizeLT = new Label();
			this.compressionMethodLT = new Label();
			this.compressionMethodCBV = new ComboBox();
			this.splitContainer1 = new SplitContainer();
			this.packageLV = new ListView();
			this.columnIndex = new ColumnHeader();
			this.columnName = new ColumnHeader();
			this.columnSize = new ColumnHeader();
			this.columnType = new ColumnHeader();
			this.packageOFD = new OpenFileDialog();
			this.packageSFD = new SaveFileDialog();
			this.importOFD = new OpenFileDialog();
			this.exportFBD = new FolderBrowserDialog();
			this.statusBar.SuspendLayout();
			this.MenuBar.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.overviewTP.SuspendLayout();
			this.pictureGB.SuspendLayout();
			((ISupportInitialize)(this.picturePB)).BeginInit();
			this.compressionGB.SuspendLayout();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.SuspendLayout();

			// statusBar
			this.statusBar.Items.AddRange(new ToolStripItem[] {
				this.infoSB
			});
			this.statusBar.Location = new Point(0, 471);
			this.statusBar.Name = "statusBar";
			this.statusBar.Size = new Size(736, 22);
			this.statusBar.TabIndex = 0;
			this.statusBar.Text = "statusStrip1";

			// infoSB
			this.infoSB.Name = "infoSB";
			this.infoSB.Size = new Size(0, 17);

			// MenuBar
			this.MenuBar.Items.AddRange(new ToolStripItem[] {
				this.fileToolStripMenuItem,
				this.editToolStripMenuItem,
				this.helpToolStripMenuItem
			});
			this.MenuBar.Location = new Point(0, 0);
			this.MenuBar.Name = "MenuBar";
			this.MenuBar.Size = new Size(736, 24);
			this.MenuBar.TabIndex = 1;
			this.MenuBar.Text = "menuStrip1";

			// fileToolStripMenuItem
			this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.newPackageToolStripMenuItem,
				this.openPackageToolStripMenuItem,
				this.savePackageToolStripMenuItem,
				this.savePackageAsToolStripMenuItem,
				this.toolStripSeparator1,
				this.importFilesToolStripMenuItem,
				this.exportFilesToolStripMenuItem,
				this.toolStripSeparator2,
				this.exitToolStripMenuItem
			});
			this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
			this.fileToolStripMenuItem.Size = new Size(35, 20);
			this.fileToolStripMenuItem.Text = "File";

			// newPackageToolStripMenuItem
			this.newPackageToolStripMenuItem.Name = "newPackageToolStripMenuItem";
			this.newPackageToolStripMenuItem.Size = new Size(179, 22);
			this.newPackageToolStripMenuItem.Text = "New Package";
			this.newPackageToolStripMenuItem.Click +=
				new EventHandler(this.newPackageToolStripMenuItem_Click);

			// openPackageToolStripMenuItem
			this.openPackageToolStripMenuItem.Name = "openPackageToolStripMenuItem";
			this.openPackageToolStripMenuItem.Size = new Size(179, 22);
			this.openPackageToolStripMenuItem.Text = "Open Package...";
			this.openPackageToolStripMenuItem.Click +=
				new EventHandler(this.openPackageToolStripMenuItem_Click);

			// savePackageToolStripMenuItem
			this.savePackageToolStripMenuItem.Enabled = false;
			this.savePackageToolStripMenuItem.Name = "savePackageToolStripMenuItem";
			this.savePackageToolStripMenuItem.Size = new Size(179, 22);
			this.savePackageToolStripMenuItem.Text = "Save Package";
			this.savePackageToolStripMenuItem.Click +=
				new EventHandler(this.savePackageToolStripMenuItem_Click);

			// savePackageAsToolStripMenuItem
			this.savePackageAsToolStripMenuItem.Enabled = false;
			this.savePackageAsToolStripMenuItem.Name = "savePackageAsToolStripMenuItem";
			this.savePackageAsToolStripMenuItem.Size = new Size(179, 22);
			this.savePackageAsToolStripMenuItem.Text = "Save Package As...";
			this.savePackageAsToolStripMenuItem.Click +=
				new EventHandler(this.savePackageAsToolStripMenuItem_Click);

			// toolStripSeparator1
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new Size(176, 6);

			// importFilesToolStripMenuItem
			this.importFilesToolStripMenuItem.Name = "importFilesToolStripMenuItem";
			this.importFilesToolStripMenuItem.Size = new Size(179, 22);
			this.importFilesToolStripMenuItem.Text = "Import File(s)...";
			this.importFilesToolStripMenuItem.Click +=
				new EventHandler(this.importFilesToolStripMenuItem_Click);

			// exportFilesToolStripMenuItem
			this.exportFilesToolStripMenuItem.Enabled = false;
			this.exportFilesToolStripMenuItem.Name = "exportFilesToolStripMenuItem";
			this.exportFilesToolStripMenuItem.Size = new Size(179, 22);
			this.exportFilesToolStripMenuItem.Text = "Export File(s)...";
			this.exportFilesToolStripMenuItem.Click +=
				new EventHandler(this.exportFilesToolStripMenuItem_Click);

			// toolStripSeparator2
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new Size(176, 6);

			// exitToolStripMenuItem
			this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
			this.exitToolStripMenuItem.Size = new Size(179, 22);
			this.exitToolStripMenuItem.Text = "Exit";
			this.exitToolStripMenuItem.Click +=
				new EventHandler(this.exitToolStripMenuItem_Click);

			// editToolStripMenuItem
			this.editToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.renameFilesToolStripMenuItem,
				this.removeFilesToolStripMenuItem
			});
			this.editToolStripMenuItem.Name = "editToolStripMenuItem";
			this.editToolStripMenuItem.Size = new Size(37, 20);
			this.editToolStripMenuItem.Text = "Edit";

			// renameFilesToolStripMenuItem
			this.renameFilesToolStripMenuItem.Enabled = false;
			this.renameFilesToolStripMenuItem.Name = "renameFilesToolStripMenuItem";
			this.renameFilesToolStripMenuItem.Size = new Size(168, 22);
			this.renameFilesToolStripMenuItem.Text = "Rename File(s)...";
			this.renameFilesToolStripMenuItem.Click +=
				new EventHandler(this.renameFilesToolStripMenuItem_Click);

			// removeFilesToolStripMenuItem
			this.removeFilesToolStripMenuItem.Enabled = false;
			this.removeFilesToolStripMenuItem.Name = "removeFilesToolStripMenuItem";
			this.removeFilesToolStripMenuItem.Size = new Size(168, 22);
			this.removeFilesToolStripMenuItem.Text = "Remove File(s)";
			this.removeFilesToolStripMenuItem.Click +=
				new EventHandler(this.removeFilesToolStripMenuItem_Click);

			// helpToolStripMenuItem
			this.helpToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.aboutToolStripMenuItem
			});
			this.helpToolStripMenuItem.Name = "helpToolStripMenuItem";
			this.helpToolStripMenuItem.Size = new Size(40, 20);
			this.helpToolStripMenuItem.Text = "Help";

			// aboutToolStripMenuItem
			this.aboutToolStripMenuItem.Name = "aboutToolStripMenuItem";
			this.aboutToolStripMenuItem.Size = new Size(114, 22);
			this.aboutToolStripMenuItem.Text = "About";
			this.aboutToolStripMenuItem.Click +=
				new EventHandler(this.aboutToolStripMenuItem_Click);

			// tabControl1
			this.tabControl1.Anchor =
				AnchorStyles.Top | AnchorStyles.Bottom |
				AnchorStyles.Left | AnchorStyles.Right;
			this.tabControl1.Controls.Add(this.overviewTP);
			this.tabControl1.Location = new Point(3, 3);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new Size(358, 434);
			this.tabControl1.TabIndex = 3;

			// overviewTP
			this.overviewTP.Controls.Add(this.pictureGB);
			this.overviewTP.Controls.Add(this.compressionGB);
			this.overviewTP.Location = new Point(4, 22);
			this.overviewTP.Name = "overviewTP";
			this.overviewTP.Padding = new Padding(3);
			this.overviewTP.Size = new Size(350, 408);
			this.overviewTP.TabIndex = 0;
			this.overviewTP.Text = "Overview";
			this.overviewTP.UseVisualStyleBackColor = true;

			// pictureGB
			this.pictureGB.Anchor =
				AnchorStyles.Top | AnchorStyles.Bottom |
				AnchorStyles.Left | AnchorStyles.Right;
			this.pictureGB.Controls.Add(this.pictureResolutionLV);
			this.pictureGB.Controls.Add(this.pictureTypeLV);
			this.pictureGB.Controls.Add(this.pictureResolutionLT);
			this.pictureGB.Controls.Add(this.pictureTypeLT);
			this.pictureGB.Controls.Add(this.picturePaletteLT);
			this.pictureGB.Controls.Add(this.paletteCBV);
			this.pictureGB.Controls.Add(this.picturePB);
			this.pictureGB.Enabled = false;
			this.pictureGB.Location = new Point(7, 114);
			this.pictureGB.Name = "pictureGB";
			this.pictureGB.Size = new Size(337, 279);
			this.pictureGB.TabIndex = 1;
			this.pictureGB.TabStop = false;
			this.pictureGB.Text = "Picture preview";

			// pictureResolutionLV
			this.pictureResolutionLV.Location = new Point(100, 51);
			this.pictureResolutionLV.Name = "pictureResolutionLV";
			this.pictureResolutionLV.Size = new Size(60, 13);
			this.pictureResolutionLV.TabIndex = 6;
			this.pictureResolutionLV.TextAlign = ContentAlignment.MiddleRight;

			// pictureTypeLV
			this.pictureTypeLV.Location = new Point(100, 27);
			this.pictureTypeLV.Name = "pictureTypeLV";
			this.pictureTypeLV.Size = new Size(60, 13);
			this.pictureTypeLV.TabIndex = 5;
			this.pictureTypeLV.TextAlign = ContentAlignment.MiddleRight;

			// pictureResolutionLT
			this.pictureResolutionLT.AutoSize = true;
			this.pictureResolutionLT.Location = new Point(5, 51);
			this.pictureResolutionLT.Name = "pictureResolutionLT";
			this.pictureResolutionLT.Size = new Size(60, 13);
			this.pictureResolutionLT.TabIndex = 4;
			this.pictureResolutionLT.Text = "Resolution:";

			// pictureTypeLT
			this.pictureTypeLT.AutoSize = true;
			this.pictureTypeLT.Location = new Point(5, 27);
			this.pictureTypeLT.Name = "pictureTypeLT";
			this.pictureTypeLT.Size = new Size(34, 13);
			this.pictureTypeLT.TabIndex = 3;
			this.pictureTypeLT.Text = "Type:";

			// picturePaletteLT
			this.picturePaletteLT.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.picturePaletteLT.AutoSize = true;
			this.picturePaletteLT.Location = new Point(225, 27);
			this.picturePaletteLT.Name = "picturePaletteLT";
			this.picturePaletteLT.Size = new Size(43, 13);
			this.picturePaletteLT.TabIndex = 2;
			this.picturePaletteLT.Text = "Palette:";

			// paletteCBV
			this.paletteCBV.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.paletteCBV.DropDownStyle = ComboBoxStyle.DropDownList;
			this.paletteCBV.FormattingEnabled = true;
			this.paletteCBV.Location = new Point(228, 43);
			this.paletteCBV.Name = "paletteCBV";
			this.paletteCBV.Size = new Size(100, 21);
			this.paletteCBV.TabIndex = 1;
			this.paletteCBV.SelectionChangeCommitted +=
				new EventHandler(this.paletteCBV_SelectionChangeCommitted);

			// picturePB
			this.picturePB.Anchor = AnchorStyles.None;
			this.picturePB.Location = new Point(8, 70);
			this.picturePB.Name = "picturePB";
			this.picturePB.Size = new Size(320, 200);
			this.picturePB.TabIndex = 0;
			this.picturePB.TabStop = false;

			// compressionGB
			this.compressionGB.Anchor =
				AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.compressionGB.Controls.Add(this.compressionOriginalSizeLV);
			this.compressionGB.Controls.Add(this.compressionCompressedSizeLV);
			this.compressionGB.Controls.Add(this.compressionEfficiencyLT);
			this.compressionGB.Controls.Add(this.compressionEfficiencyLV);
			this.compressionGB.Controls.Add(this.compressionOriginalSizeLT);
			this.compressionGB.Controls.Add(this.compressionCompressedSizeLT);
			this.compressionGB.Controls.Add(this.compressionMethodLT);
			this.compressionGB.Controls.Add(this.compressionMethodCBV);
			this.compressionGB.Enabled = false;
			this.compressionGB.Location = new Point(6, 6);
			this.compressionGB.Name = "compressionGB";
			this.compressionGB.Size = new Size(338, 102);
			this.compressionGB.TabIndex = 0;
			this.compressionGB.TabStop = false;
			this.compressionGB.Text = "Compression";

			// compressionOriginalSizeLV
			this.compressionOriginalSizeLV.Location = new Point(101, 29);
			this.compressionOriginalSizeLV.Name = "compressionOriginalSizeLV";
			this.compressionOriginalSizeLV.Size = new Size(60, 13);
			this.compressionOriginalSizeLV.TabIndex = 7;
			this.compressionOriginalSizeLV.TextAlign = ContentAlignment.MiddleRight;

			// compressionCompressedSizeLV
			this.compressionCompressedSizeLV.Location = new Point(101, 55);
			this.compressionCompressedSizeLV.Name = "compressionCompressedSizeLV";
			this.compressionCompressedSizeLV.Size = new Size(60, 13);
			this.compressionCompressedSizeLV.TabIndex = 6;
			this.compressionCompressedSizeLV.TextAlign = ContentAlignment.MiddleRight;

			// compressionEfficiencyLT
			this.compressionEfficiencyLT.AutoSize = true;
			this.compressionEfficiencyLT.Location = new Point(6, 81);
			this.compressionEfficiencyLT.Name = "compressionEfficiencyLT";
			this.compressionEfficiencyLT.Size = new Size(56, 13);
			this.compressionEfficiencyLT.TabIndex = 4;
			this.compressionEfficiencyLT.Text = "Efficiency:";

			// compressionEfficiencyLV
			this.compressionEfficiencyLV.Location = new Point(101, 81);
			this.compressionEfficiencyLV.Name = "compressionEfficiencyLV";
			this.compressionEfficiencyLV.Size = new Size(60, 13);
			this.compressionEfficiencyLV.TabIndex = 5;
			this.compressionEfficiencyLV.TextAlign = ContentAlignment.MiddleRight;

			// compressionOriginalSizeLT
			this.compressionOriginalSizeLT.AutoSize = true;
			this.compressionOriginalSizeLT.Location = new Point(6, 29);
			this.compressionOriginalSizeLT.Name = "compressionOriginalSizeLT";
			this.compressionOriginalSizeLT.Size = new Size(66, 13);
			this.compressionOriginalSizeLT.TabIndex = 3;
			this.compressionOriginalSizeLT.Text = "Original size:";

			// compressionCompressedSizeLT
			this.compressionCompressedSizeLT.AutoSize = true;
			this.compressionCompressedSizeLT.Location = new Point(6, 55);
			this.compressionCompressedSizeLT.Name = "compressionCompressedSizeLT";
			this.compressionCompressedSizeLT.Size = new Size(89, 13);
			this.compressionCompressedSizeLT.TabIndex = 2;
			this.compressionCompressedSizeLT.Text = "Compressed size:";

			// compressionMethodLT
			this.compressionMethodLT.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.compressionMethodLT.AutoSize = true;
			this.compressionMethodLT.Location = new Point(226, 55);
			this.compressionMethodLT.Name = "compressionMethodLT";
			this.compressionMethodLT.Size = new Size(46, 13);
			this.compressionMethodLT.TabIndex = 1;
			this.compressionMethodLT.Text = "Method:";

			// compressionMethodCBV
			this.compressionMethodCBV.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.compressionMethodCBV.DropDownStyle = ComboBoxStyle.DropDownList;
			this.compressionMethodCBV.FormattingEnabled = true;
			this.compressionMethodCBV.Items.AddRange(new object[] {
				"None",
				"0",
				"1",
				"2",
				"3",
				"4"
			});
			this.compressionMethodCBV.Location = new Point(229, 71);
			this.compressionMethodCBV.Name = "compressionMethodCBV";
			this.compressionMethodCBV.Size = new Size(100, 21);
			this.compressionMethodCBV.TabIndex = 0;
			this.compressionMethodCBV.SelectionChangeCommitted +=
				new EventHandler(this.compressionMethodCBV_SelectionChangeCommitted);

			// splitContainer1
			this.splitContainer1.Anchor =
				AnchorStyles.Top | AnchorStyles.Bottom |
				AnchorStyles.Left | AnchorStyles.Right;
			this.splitContainer1.Location = new Point(0, 28);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Panel1.Controls.Add(this.packageLV);
			this.splitContainer1.Panel2.Controls.Add(this.tabControl1);
			this.splitContainer1.Size = new Size(736, 440);
			this.splitContainer1.SplitterDistance = 368;
			this.splitContainer1.TabIndex = 4;

			// packageLV
			this.packageLV.Anchor =
				AnchorStyles.Top | AnchorStyles.Bottom |
				AnchorStyles.Left | AnchorStyles.Right;
			this.packageLV.Columns.AddRange(new ColumnHeader[] {
				this.columnIndex,
				this.columnName,
				this.columnSize,
				this.columnType
			});
			this.packageLV.FullRowSelect = true;
			this.packageLV.GridLines = true;
			this.packageLV.HideSelection = false;
			this.packageLV.Location = new Point(4, 4);
			this.packageLV.Name = "packageLV";
			this.packageLV.ShowGroups = false;
			this.packageLV.Size = new Size(361, 433);
			this.packageLV.TabIndex = 0;
			this.packageLV.UseCompatibleStateImageBehavior = false;
			this.packageLV.View = View.Details;
			this.packageLV.SelectedIndexChanged +=
				new EventHandler(this.packageLV_SelectedIndexChanged);
			this.packageLV.ColumnClick +=
				new ColumnClickEventHandler(this.packageLV_ColumnClick);

			// columnIndex
			this.columnIndex.Text = "Index";
			this.columnIndex.Width = 0;

			// columnName
			this.columnName.Text = "Name";
			this.columnName.Width = 150;

			// columnSize
			this.columnSize.Text = "Size";
			this.columnSize.TextAlign = HorizontalAlignment.Right;

			// columnType
			this.columnType.Text = "Type";

			// packageOFD
			this.packageOFD.Filter = "Packages (*.pak)|*.pak";

			// packageSFD
			this.packageSFD.DefaultExt = "pak";
			this.packageSFD.Filter = "Packages (*.pak)|*.pak";

			// importOFD
			this.importOFD.Filter = "All Files (*.*)|*.*";
			this.importOFD.Multiselect = true;
			this.importOFD.Title = "Import";

			// WT
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(736, 493);
			this.Controls.Add(this.statusBar);
			this.Controls.Add(this.MenuBar);
			this.Controls.Add(this.splitContainer1);
			this.Icon = (Icon)resources.GetObject("$this.Icon");
			this.MainMenuStrip = this.MenuBar;
			this.Name = "WT";
			this.Text = "Seldaro Eye of the Beholder Tool";
			this.FormClosing +=
				new FormClosingEventHandler(this.WT_FormClosing);
			this.statusBar.ResumeLayout(false);
			this.statusBar.PerformLayout();
			this.MenuBar.ResumeLayout(false);
			this.MenuBar.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.overviewTP.ResumeLayout(false);
			this.pictureGB.ResumeLayout(false);
			this.pictureGB.PerformLayout();
			((ISupportInitialize)(this.picturePB)).EndInit();
			this.compressionGB.ResumeLayout(false);
			this.compressionGB.PerformLayout();
			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// Starts an empty package after giving the user a chance to save.
		/// </summary>
		private void newPackageToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			// Yes saves first and stops here if that save fails or is cancelled; Cancel stops
			// without doing anything; No discards the changes.
			DialogResult result = CheckForChanges();
			if(result == DialogResult.Yes)
				if(!SavePackage())
					return;
			if(result == DialogResult.Cancel)
				return;

			packageLV.Items.Clear();
			package.New();
			paletteCBV.Items.Clear();
			packageSFD.FileName = "";
			openedFile = "";
			// Calling the selection handler queues a refresh, which disables the
			// selection-dependent menu entries and resets the panels now that the list is empty.
			packageLV_SelectedIndexChanged(sender, e);
			// Save and Save As stay disabled until the package has content again.
			fileToolStripMenuItem.DropDownItems[2].Enabled = false;
			fileToolStripMenuItem.DropDownItems[3].Enabled = false;
			changed = false;
			infoSB.Text = "New package created";
		}

		/// <summary>
		/// Replaces the current package with one read from disk, filling the list from the
		/// package's entries.
		/// </summary>
		private void openPackageToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			DialogResult dResult = CheckForChanges();
			if(dResult == DialogResult.Yes)
				if(!SavePackage())
					return;
			if(dResult == DialogResult.Cancel)
				return;

			// Pre-fills the dialog with the filter's pattern part, "*.pak", the second field of
			// the filter string.
			packageOFD.FileName = packageOFD.Filter.Split('|')[1];
			dResult = packageOFD.ShowDialog();
			if(dResult == DialogResult.Cancel)
				return;

			paletteCBV.Items.Clear();
			packageLV.Items.Clear();
			package.New();
			packageSFD.FileName = "";
			openedFile = packageOFD.FileName;

			// On a failed load the package is reset to empty so no partly read entries remain, and
			// the list has already been cleared above.
			if(!package.Open(packageOFD.FileName)){
				package.New();
				openedFile = "";
				changed = false;
				infoSB.Text = "Failed to load package";
				return;
			}

			Content content;

			// Entries are read by increasing index until Get returns a Content whose index is -1,
			// which marks the end of the package.
			int index = 0;
			for(;;){
				content = package.Get(index);
				if(content.index == -1)
					break;
				AddListViewItem(content);
				index++;
			}

			packageLV_SelectedIndexChanged(sender, e);
			fileToolStripMenuItem.DropDownItems[2].Enabled = true;
			fileToolStripMenuItem.DropDownItems[3].Enabled = true;
			changed = false;
			infoSB.Text = "Package opened";
		}

		private void savePackageToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			SavePackage();
		}

		private void savePackageAsToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			SavePackageAs();
		}

		/// <summary>
		/// Adds every file chosen in the multi-select dialog; files that cannot be opened or fully
		/// read are skipped, and the others are still imported.
		/// </summary>
		private void importFilesToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			DialogResult dResult = importOFD.ShowDialog();
			if(dResult == DialogResult.Cancel)
				return;

			int importCount = 0;
			for(int i = 0; i != importOFD.FileNames.Length; i++)
				if(Import(importOFD.FileNames[i]))
					importCount++;

			// The status bar reports a failure if any file was missed, otherwise the count; the
			// save entries and the changed flag are switched on if at least one file was added.
			if(importCount != importOFD.FileNames.Length)
				infoSB.Text = "Failed to import file(s)";
			else if(importCount == importOFD.FileNames.Length)
				infoSB.Text = importCount + " file(s) imported";
			if(importCount != 0){
				fileToolStripMenuItem.DropDownItems[2].Enabled = true;
				fileToolStripMenuItem.DropDownItems[3].Enabled = true;
				changed = true;
			}
		}

		/// <summary>
		/// Writes each selected entry to the chosen folder under its entry name, asking before
		/// overwriting an existing file.
		/// </summary>
		private void exportFilesToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			DialogResult dResult = exportFBD.ShowDialog();
			if(dResult == DialogResult.Cancel)
				return;

			int exportCount = 0;
			int skippedCount = 0;
			// No skips only that file and Cancel stops the whole export, so files written before
			// the cancel stay on disk.
			for(int i = 0; i != packageLV.SelectedItems.Count; i++){
				if(File.Exists(exportFBD.SelectedPath + '\\' +
					packageLV.SelectedItems[i].SubItems[1].Text)
				){
					dResult = MessageBox.Show(
						exportFBD.SelectedPath + '\\' +
						packageLV.SelectedItems[i].SubItems[1].Text +
						" already  exists.\n"+
						"Do you want to replace it?",
						Text,
						MessageBoxButtons.YesNoCancel,
						MessageBoxIcon.Warning
					);
					if(dResult == DialogResult.Cancel){
						infoSB.Text = "Export canceled";
						return;
					}
					if(dResult == DialogResult.No){
						skippedCount++;
						continue;
					}
				}

				// The package index comes from the row's Index column, not from the row's
				// position, because the list can be sorted.
				if(Export(
						Convert.ToInt32(
							packageLV.SelectedItems[i].SubItems[0].Text
						), exportFBD.SelectedPath
				))
					exportCount++;
			}

			// Skipped files count as handled, so the failure message appears only when Export
			// itself returned false for some entry.
			if((exportCount + skippedCount) != packageLV.SelectedItems.Count)
				infoSB.Text = "Failed to export file(s)";
			else
				infoSB.Text = exportCount + " file(s) exported";
		}

		private void exitToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			Application.Exit();
		}

		/// <summary>
		/// Renames the selected entries by applying a pattern in which '*' copies a run of the old
		/// name and '?' copies one character.
		/// </summary>
		private void renameFilesToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			if(packageLV.SelectedItems.Count == 0)
				return;

			// With a single selection the dialog is pre-filled with that name; with several it
			// starts empty.
			string oldFilename = "";
			if(packageLV.SelectedItems.Count == 1)
				oldFilename = packageLV.SelectedItems[0].SubItems[1].Text;

			string filepattern = InputBox.Show(
				"Rename selected file(s):",
				Form.ActiveForm.Text,
				oldFilename
			);
			// An empty answer, whether typed or from cancelling the dialog, leaves every name
			// unchanged.
			if(filepattern == "")
				return;

			/*
				Wildcards are not allowed in an actual filename, so they are
				replaced with a plain character before the name is checked
				for invalid characters.
			*/
			string newFilename = filepattern.Replace('*', 'x');
			newFilename = newFilename.Replace('?', 'x');
			// Only the check uses the copy with wildcards replaced; the pattern itself is still
			// applied with its wildcards.
			if(newFilename.IndexOfAny(Path.GetInvalidFileNameChars()) != -1){
				infoSB.Text = "Failed to rename file(s)";
				return;
			}

			ASCIIEncoding asciiEncoding = new ASCIIEncoding();

			byte[] filepatternByte = asciiEncoding.GetBytes(filepattern);

			for(int i = 0; i != packageLV.SelectedItems.Count; i++){
				byte[] oldFilenameByte =
					asciiEncoding.GetBytes(
						packageLV.SelectedItems[i].SubItems[1].Text
					);
				// Each pattern character writes at most one byte, and '*' copies at most the whole
				// old name, so old length plus pattern length is always enough room.
				byte[] newFilenameByte =
					new byte[
						packageLV.SelectedItems[i].SubItems[1].Text.Length +
						filepattern.Length
					];

				// The two cursors walk the new and old names; a literal pattern character writes
				// itself and also steps over one old character, so it replaces that character in
				// place.
				int newFilenameByteIndex = 0;
				int oldFilenameByteIndex = 0;
				for(int j = 0; j != filepatternByte.Length; j++){
					// Any '*' or '?' directly after a '*' is absorbed, so "*?" acts like "*". The
					// old name is then copied until its next character equals the pattern
					// character after the run, or to the end if the '*' is last. Example: pattern
					// "*.PAL" on "TEST.EGA" copies "TEST" and stops at '.', then the literals give
					// "TEST.PAL".
					if(filepatternByte[j] == '*'){
						for(;;){
							if(j + 1 == filepatternByte.Length)
								break;
							if(
								filepatternByte[j + 1] != '*' &&
								filepatternByte[j + 1] != '?'
							)
								break;
							j++;
						}
						while(oldFilenameByteIndex < oldFilenameByte.Length){
							if(j + 1 != filepatternByte.Length)
								if(
									oldFilenameByte[oldFilenameByteIndex] ==
									filepatternByte[j + 1]
								)
									break;
							newFilenameByte[newFilenameByteIndex] =
								oldFilenameByte[oldFilenameByteIndex];
							newFilenameByteIndex++;
							oldFilenameByteIndex++;
						}
					}else if(filepatternByte[j] == '?'){
						// Past the end of the old name '?' has nothing to copy.
						if(oldFilenameByteIndex >= oldFilenameByte.Length)
							continue;
						newFilenameByte[newFilenameByteIndex] =
							oldFilenameByte[oldFilenameByteIndex];
						newFilenameByteIndex++;
						oldFilenameByteIndex++;
					}else{
						newFilenameByte[newFilenameByteIndex] =
							filepatternByte[j];
						newFilenameByteIndex++;
						oldFilenameByteIndex++;
					}
				}

				// A renamed 768-byte palette keeps its place in the palette list under its new
				// name, whatever the new extension is.
				if(paletteCBV.Items.Contains(
					packageLV.SelectedItems[i].SubItems[1].Text)&&
					packageLV.SelectedItems[i].SubItems[2].Text == "   768"
				){
					paletteCBV.Items.Remove(
						packageLV.SelectedItems[i].SubItems[1].Text
					);
					paletteCBV.Items.Add(asciiEncoding.GetString(
						newFilenameByte, 0, newFilenameByteIndex)
					);
				}

				packageLV.SelectedItems[i].SubItems[1].Text =
					asciiEncoding.GetString(
						newFilenameByte,
						0,
						newFilenameByteIndex
				);

				/*
					Since the extension might have changed we need to set that
					as well
				*/
				string[] parsedNewFilename =
					packageLV.SelectedItems[i].SubItems[1].Text.Split('.');
				// The Type column is the text after the last '.', or the whole name if it has
				// none, matching AddListViewItem.
				packageLV.SelectedItems[i].SubItems[3].Text =
					parsedNewFilename[parsedNewFilename.Length - 1];

				// Only fileName is filled in, and the updated Content is handed to the package
				// entry at the row's index.
				Content item = new Content();
				item.fileName = packageLV.SelectedItems[i].SubItems[1].Text;

				package.Set(Convert.ToInt32(
					packageLV.SelectedItems[i].SubItems[0].Text, 10), item
				);
			}
			infoSB.Text = packageLV.SelectedItems.Count + " file(s) renamed";
			changed = true;
		}

		/// <summary>
		/// Deletes the selected entries from both the package and the list after a confirmation.
		/// </summary>
		private void removeFilesToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			if(packageLV.SelectedItems.Count == 0)
				return;
			int count = packageLV.SelectedItems.Count;
			if(MessageBox.Show(
				"Are you sure you want to remove the selected files " +
				"from the package?",
				Form.ActiveForm.Text,
				MessageBoxButtons.YesNo,
				MessageBoxIcon.Warning
			) == DialogResult.Yes){
				// Each pass removes the first selected row, which shrinks SelectedItems, until
				// nothing is selected.
				while(packageLV.SelectedItems.Count != 0){
					// A removed 768-byte palette entry is also dropped from the palette list so
					// the preview can no longer pick it.
					if(paletteCBV.Items.Contains(
						packageLV.SelectedItems[0].SubItems[1].Text) &&
						packageLV.SelectedItems[0].SubItems[2].Text == "   768"
					){
						paletteCBV.Items.Remove(
							packageLV.SelectedItems[0].SubItems[1].Text
						);
					}

					int index = Convert.ToInt32(
						packageLV.SelectedItems[0].Text, 10
					);
					package.Remove(index);
					packageLV.SelectedItems[0].Remove();
				}
				packageLV_SelectedIndexChanged(sender, e);

				infoSB.Text = count + " file(s) removed";
				// Emptying the package this way clears the changed flag and disables saving, the
				// same as New.
				if(packageLV.Items.Count != 0){
					packageLV.FocusedItem.Focused = false;
					changed = true;
				}else{
					fileToolStripMenuItem.DropDownItems[2].Enabled = false;
					fileToolStripMenuItem.DropDownItems[3].Enabled = false;
					changed = false;
				}
			}
		}

		private void aboutToolStripMenuItem_Click(
			object sender,
			EventArgs e
		){
			AboutBox aboutBox = new AboutBox();
			aboutBox.ShowDialog();
		}

		/// <summary>
		/// Clicking the column already sorted flips its order; clicking another column sorts it
		/// ascending.
		/// </summary>
		private void packageLV_ColumnClick(
			object sender,
			ColumnClickEventArgs e
		){
			if(e.Column == lvwColumnSorter.SortColumn){
				if(lvwColumnSorter.Order == SortOrder.Ascending)
					lvwColumnSorter.Order = SortOrder.Descending;
				else
					lvwColumnSorter.Order = SortOrder.Ascending;
			}else{
				lvwColumnSorter.SortColumn = e.Column;
				lvwColumnSorter.Order = SortOrder.Ascending;
			}
			this.packageLV.Sort();
		}

		/// <summary>
		/// Workaround for flicker with the package list view
		/// </summary>
		private void packageLV_SelectedIndexChanged(
			object sender,
			System.EventArgs e
		){
			//if we've allready queued something to do, we stop that and enqueue
			//our new action
			if(selectionTimer != null){
				selectionTimer.Stop();
				selectionTimer = null;
			}
			if(selectionTimer == null){
				selectionTimer = new Timer();
				selectionTimer.Interval = 100;
				selectionTimer.Tick += new EventHandler(UpdateListView);
				selectionTimer.Start();
			}
		}

		/// <summary>
		/// Runs once per debounce period: it drops the timer, then enables or disables Rename,
		/// Remove and Export by whether anything is selected, and refreshes or clears the panels.
		/// </summary>
		private void UpdateListView(object sender, EventArgs e){
			selectionTimer.Stop();
			selectionTimer = null;
			if(packageLV.SelectedItems.Count == 0){
				editToolStripMenuItem.DropDownItems[0].Enabled = false;
				editToolStripMenuItem.DropDownItems[1].Enabled = false;
				fileToolStripMenuItem.DropDownItems[6].Enabled = false;
				ResetTabs();
			}else{
				editToolStripMenuItem.DropDownItems[0].Enabled = true;
				editToolStripMenuItem.DropDownItems[1].Enabled = true;
				fileToolStripMenuItem.DropDownItems[6].Enabled = true;
				ShowCompression();
			}
		}

		/// <summary>
		/// Recompresses every selected entry with the method just chosen, going from the method in
		/// oldCompressionMethod to the new one.
		/// </summary>
		private void compressionMethodCBV_SelectionChangeCommitted(
			object sender,
			EventArgs e
		){
			// Choosing the method already in use does nothing, so entries are not recompressed
			// needlessly.
			if(compressionMethodCBV.Text == oldCompressionMethod)
				return;

			for(int i = 0; i != packageLV.SelectedItems.Count; i++){
				int index = Convert.ToInt32(packageLV.SelectedItems[i].Text);
				Content content = package.Get(index);
				Compression compression = new Compression();

				byte[] palette = null;
				// The palette stored with the old compressed data is read before decompressing and
				// passed back to Compress, so it carries over to the new form.
				if(oldCompressionMethod != "None"){
					palette = compression.GetPalette(content);
					content.data = compression.Decompress(content);
					// An entry that fails to decompress or compress is skipped and left as it was,
					// while the loop goes on with the others.
					if(content.data == null)
						continue;
				}

				if(compressionMethodCBV.Text != "None"){
					content.data = compression.Compress(
						content.data,
						Convert.ToInt32(compressionMethodCBV.Text),
						palette
					);
					if(content.data == null)
						continue;

					// A compressed 768-byte palette is taken out of the palette list, since its
					// stored bytes are no longer a plain palette.
					if(paletteCBV.Items.Contains(content.fileName) &&
						packageLV.SelectedItems[i].SubItems[2].Text == "   768"
					){
						paletteCBV.Items.Remove(
							packageLV.SelectedItems[i].SubItems[1].Text
						);
					}
				}

				package.Set(index, content);
				changed = true;
				packageLV.SelectedItems[i].SubItems[2].Text =
					string.Format("{0:### ### ### ###}", content.data.Length);
			}

			// Recorded only after the loop, so every selected entry was converted from the same
			// starting method.
			oldCompressionMethod = compressionMethodCBV.Text;

			ShowCompression();
		}

		/// <summary>
		/// Closing follows the same Yes/No/Cancel rules as New and Open, and a failed or cancelled
		/// save keeps the window open.
		/// </summary>
		private void WT_FormClosing(object sender, FormClosingEventArgs e){
			DialogResult result = CheckForChanges();
			if(result == DialogResult.Yes)
				if(!SavePackage())
					e.Cancel = true;
			if(result == DialogResult.Cancel)
				e.Cancel = true;
		}

		/// <summary>
		/// Returns No without asking when nothing has changed, so callers can treat No as "go ahead
		/// and discard".
		/// </summary>
		private DialogResult CheckForChanges(){
			DialogResult result = DialogResult.No;
			if(changed){
				result = MessageBox.Show(
					"The content of the package has changed.\n\n" +
					"Do you want to save the changes?",
					Form.ActiveForm.Text,
					MessageBoxButtons.YesNoCancel,
					MessageBoxIcon.Warning
				);
			}
			return result;
		}

		/// <summary>
		/// Adds a list row with the columns Index, Name, Size and Type; sizes are formatted with
		/// digit groups, so 768 bytes shows as "   768", which the palette checks elsewhere compare
		/// against.
		/// </summary>
		private void AddListViewItem(Content content){
			ListViewItem lvi = new ListViewItem();
			lvi.Text = content.index.ToString();
			ListViewItem.ListViewSubItem name =
				new ListViewItem.ListViewSubItem();
			name.Text = content.fileName;
			ListViewItem.ListViewSubItem size =
				new ListViewItem.ListViewSubItem();
			size.Text = string.Format(
				"{0:### ### ### ###}", content.data.Length
			);
			ListViewItem.ListViewSubItem type =
				new ListViewItem.ListViewSubItem();
			string[] parsedFilename = content.fileName.Split('.');
			type.Text = parsedFilename[parsedFilename.Length - 1];
			lvi.SubItems.Add(name);
			lvi.SubItems.Add(size);
			lvi.SubItems.Add(type);

			packageLV.Items.Add(lvi);

			// Only EGA, PAL or COL entries of exactly 768 bytes are offered as palettes, and each
			// name is listed once.
			if(type.Text == "EGA" || type.Text == "PAL" || type.Text == "COL")
				if(content.data.Length == 768)
					if(!paletteCBV.Items.Contains(content.fileName))
						paletteCBV.Items.Add(content.fileName);
		}

		/// <summary>
		/// A package that has never been opened from or saved to a file always goes through the
		/// Save As dialog.
		/// </summary>
		private bool SavePackage(){
			bool result;
			if(openedFile == "")
				result = SavePackageAs();
			else
				result = VerifySavePackage();
			return result;
		}

		/// <summary>
		/// The dialog is pre-filled with "*.pak" for a new package, or with the file name part of
		/// the opened path.
		/// </summary>
		private bool SavePackageAs(){
			if(openedFile == ""){
				packageSFD.FileName = packageSFD.Filter.Split('|')[1];
			}else{
				string[] parsedFile = openedFile.Split('\\');
				packageSFD.FileName = parsedFile[parsedFile.Length - 1];
			}
			DialogResult dResult = packageSFD.ShowDialog();
			if(dResult == DialogResult.Cancel)
				return false;

			return VerifySavePackage();
		}

		private bool VerifySavePackage(){
			bool result;
			// The dialog's file name wins whenever it is set; New and Open clear it, so a plain
			// Save after Open writes back to the opened file.
			if(openedFile == "" || packageSFD.FileName != "")
				result = package.Save(packageSFD.FileName);
			else
				result = package.Save(openedFile);
			if(result){
				infoSB.Text = "Package saved";
				changed = false;
			}else{
				infoSB.Text = "Failed to save package";
			}
			return result;
		}

		/// <summary>
		/// Reads the whole file into memory and appends it to the package; the index Add returns
		/// becomes the row's Index column.
		/// </summary>
		private bool Import(string fileName){
			FileStream file;

			try{
				file = File.Open(fileName, FileMode.Open, FileAccess.Read);
			}catch{
				return false;
			}

			byte[] data = new byte[file.Length];

			// A short read counts as a failure, so no partly read entry is ever added.
			if(file.Read(data, 0, (int)file.Length) != (int)file.Length){
				file.Close();
				return false;
			};

			Content content = new Content();
			content.fileName = Path.GetFileName(fileName);
			content.data = data;
			content.index = package.Add(content);

			AddListViewItem(content);

			file.Close();

			return true;
		}

		/// <summary>
		/// Writes one entry's bytes to a file of the same name inside path, returning false on any
		/// failure.
		/// </summary>
		private bool Export(int index, string path){
			Content content = package.Get(index);

			FileStream file;
			try{
				// The joined path is resolved in full and must lie strictly inside the chosen
				// folder. A name that resolves outside it, or to the folder itself, is rejected
				// and counted as an export failure.
				string baseDir = Path.GetFullPath(path);
				if(!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
					baseDir += Path.DirectorySeparatorChar;
				string target = Path.GetFullPath(path + '\\' + content.fileName);
				if(!target.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase) ||
					target.Length == baseDir.Length)
					return false;
				file = File.Open(
					target,
					FileMode.Create,
					FileAccess.Write
				);
			}catch{
				return false;
			}
			file.Write(content.data, 0, content.data.Length);
			file.Close();

			return true;
		}

		/// <summary>
		/// Clears the panels on the right, which currently means the compression view and the
		/// picture preview inside it.
		/// </summary>
		private void ResetTabs(){
			ResetCompressionView();
		}

		private void ResetCompressionView(){
			compressionOriginalSizeLV.Text = "";
			compressionCompressedSizeLV.Text = "";
			compressionEfficiencyLV.Text = "";

			// A DropDownList combo cannot be set to blank text directly, so a temporary "" item is
			// added, selected and removed, which leaves no item selected. The "Unknown" item
			// exists only while ShowCompression needs it.
			oldCompressionMethod = "";
			compressionMethodCBV.Items.Remove("Unknown");
			compressionMethodCBV.Items.Add("");
			compressionMethodCBV.SelectedItem = "";
			compressionMethodCBV.Items.Remove("");
			compressionGB.Enabled = false;

			// "<Internal>" items belong to the previously shown entry; removing them leaves only
			// the named palette entries.
			while(paletteCBV.Items.Contains("<Internal>"))
				paletteCBV.Items.Remove("<Internal>");
			// The same blanking is used only when no named palettes remain, so a chosen named
			// palette stays selected from one entry to the next.
			if(paletteCBV.Items.Count == 0){
				paletteCBV.Items.Add("");
				paletteCBV.SelectedItem = "";
				paletteCBV.Items.Remove("");
			}

			pictureGB.Enabled = false;
			picturePB.Image = null;
			pictureResolutionLV.Text = "";
			pictureTypeLV.Text = "";
		}

		/// <summary>
		/// Fills the compression and picture panels for the current selection, based on the type
		/// Compression.Detect reports for each selected entry.
		/// </summary>
		private void ShowCompression(){
			string type = "_unset";
			// The loop settles on a single type when every selected entry agrees, or stops at
			// "_differences" as soon as two differ; then nothing below applies and the panel stays
			// cleared.
			for(int i = 0; i != packageLV.SelectedItems.Count; i++){
				int index = Convert.ToInt32(packageLV.SelectedItems[i].Text);
				Content content = package.Get(index);
				string groupType = DetectFileType(content);
				if(
					type != "_unset" &&
					type != groupType
				){
					type = "_differences";
					break;
				}
				type = groupType;
			}

			// clear values previously set in the tab
			ResetTabs();

			// An unknown compression shows only the stored size and adds a temporary "Unknown"
			// method item, and there is no preview.
			if(type == "compressionUnknown"){
				if(packageLV.SelectedItems.Count == 1){
					compressionCompressedSizeLV.Text =
						packageLV.SelectedItems[0].SubItems[2].Text;
				}

				compressionMethodCBV.Items.Add("Unknown");
				compressionMethodCBV.SelectedItem = "Unknown";

				oldCompressionMethod = compressionMethodCBV.Text;
				return;
			}
			// Any other type containing "compression" names a method: with the word removed it
			// selects the matching combo item, for example "compression2" selects "2". Sizes and
			// the preview are only worked out when exactly one entry is selected.
			if(type.Contains("compression")){
				// only load this if there is 1 file selected
				if(packageLV.SelectedItems.Count == 1){
					int index =
						Convert.ToInt32(packageLV.SelectedItems[0].Text);

					Content content = package.Get(index);

					Compression compression = new Compression();
					byte[] decompressed = compression.Decompress(content);

					if(decompressed != null){
						byte[] palette = compression.GetPalette(content);
						if(palette != null){
							// A 768-byte stored palette adds one "<Internal>" item; any other
							// length adds one per 64 bytes, so a 192-byte palette adds three. They
							// are inserted at the top, ahead of the named palettes.
							if(palette.Length == 768){
								paletteCBV.Items.Insert(0, "<Internal>");
							}else{
								for(int j = 0; j != palette.Length; j += 64)
									paletteCBV.Items.Insert(0, "<Internal>");
							}
							if(paletteCBV.SelectedItem == null)
								paletteCBV.SelectedIndex = 0;
						}
						
						// 40064 bytes is five 8000-byte planes plus 64 trailing palette bytes.
						// That trailing palette's item is inserted last, so it ends up at index 0,
						// which is the order ShowPicture expects.
						if(decompressed.Length == 40064){
							paletteCBV.Items.Insert(0, "<Internal>");
							if(paletteCBV.SelectedItem == null)
								paletteCBV.SelectedIndex = 0;
						}
						
						compressionGB.Enabled = true;

						compressionOriginalSizeLV.Text =
							string.Format(
								"{0:### ### ### ###}",
								decompressed.Length
							);
						
						// Efficiency is the saving as a percentage of the original size, so 16000
						// stored bytes for 64000 decompressed gives 75%; data that grew is shown
						// as 0%.
						float efficiency =
							100 - 100 *
							(float)content.data.Length / decompressed.Length;
						if(efficiency < 0)
							efficiency = 0;

						compressionEfficiencyLV.Text = 
							efficiency.ToString("0.") + "%";
						
						// Only 64000 (320 x 200 at one byte per pixel), 40000 (five planes) and
						// 40064 (five planes plus palette) get a preview.
						if(
							decompressed.Length != 64000 &&
							decompressed.Length != 40000 &&
							decompressed.Length != 40064
						){
							pictureGB.Enabled = false;
							picturePB.Image = null;
							pictureResolutionLV.Text = "";
							pictureTypeLV.Text = "";
						}else{
							ShowPicture(content, decompressed);
						}
					}

					compressionCompressedSizeLV.Text =
						packageLV.SelectedItems[0].SubItems[2].Text;
				}else{
					compressionGB.Enabled = true;
				}

				compressionMethodCBV.SelectedItem =
					type.Replace("compression", "");

				oldCompressionMethod = compressionMethodCBV.Text;

				return;
			}
			// Every uncompressed entry is shown as method "None"; its stored size is its original
			// size, so the same size checks run on the raw data.
			if(type != "_differences"){
				if(packageLV.SelectedItems.Count == 1){
					int index =
						Convert.ToInt32(packageLV.SelectedItems[0].Text);

					Content content = package.Get(index);

					compressionOriginalSizeLV.Text =
						packageLV.SelectedItems[0].SubItems[2].Text;

					if(content.data.Length == 40064){
						paletteCBV.Items.Insert(0, "<Internal>");
						if(paletteCBV.SelectedItem == null)
							paletteCBV.SelectedIndex = 0;
					}

					if(
						content.data.Length != 64000 &&
						content.data.Length != 40000 &&
						content.data.Length != 40064
					){
						pictureGB.Enabled = false;
						picturePB.Image = null;
						pictureResolutionLV.Text = "";
						pictureTypeLV.Text = "";
					}else{
						ShowPicture(content, content.data);
					}
				}

				compressionMethodCBV.SelectedItem = "None";
				oldCompressionMethod = compressionMethodCBV.Text;
				compressionGB.Enabled = true;
			}
		}

		/// <summary>
		/// Creates a new Compression each time, so no detection state is kept between calls.
		/// </summary>
		private string DetectFileType(Content c){
			Compression compression = new Compression();
			return compression.Detect(c);
		}

		/// <summary>
		/// Builds a 320 x 200 preview from data using the palette chosen in the palette combo; data
		/// must be 64000, 40000 or 40064 bytes long. The palette is filled as 256 RGB triples in
		/// 768 bytes.
		/// </summary>
		private void ShowPicture(Content c, byte[] data){
			byte[] palette = new byte[768];
			// With no palette chosen, the built-in table is used, each value multiplied by four,
			// so 0x3F becomes 252.
			if(paletteCBV.SelectedItem == null){
				byte[] paletteEGA =
					{
						0x00, 0x00, 0x00,
						0x2A, 0x00, 0x2A,
						0x00, 0x2A, 0x2A,
						0x00, 0x2A, 0x00,
						0x15, 0x3F, 0x15,
						0x3F, 0x3F, 0x15,
						0x3F, 0x15, 0x15,
						0x2A, 0x15, 0x00,
						0x2A, 0x00, 0x00,
						0x15, 0x3F, 0x3F,
						0x14, 0x14, 0x3F,
						0x00, 0x00, 0x2A,
						0x00, 0x00, 0x00,
						0x15, 0x15, 0x15,
						0x2A, 0x2A, 0x2A,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x32, 0x19,
						0x3C, 0x12, 0x11,
						0x37, 0x0C, 0x0B,
						0x33, 0x07, 0x06,
						0x2E, 0x02, 0x02,
						0x3F, 0x19, 0x19,
						0x23, 0x01, 0x05,
						0x1C, 0x02, 0x08,
						0x15, 0x02, 0x09,
						0x0E, 0x02, 0x08,
						0x07, 0x01, 0x05,
						0x3F, 0x39, 0x28,
						0x3D, 0x33, 0x1E,
						0x39, 0x2F, 0x1A,
						0x34, 0x2A, 0x15,
						0x30, 0x25, 0x12,
						0x39, 0x24, 0x1D,
						0x34, 0x1E, 0x19,
						0x2F, 0x19, 0x15,
						0x28, 0x13, 0x11,
						0x22, 0x0E, 0x0E,
						0x1E, 0x0D, 0x0D,
						0x19, 0x0A, 0x0B,
						0x14, 0x08, 0x09,
						0x10, 0x06, 0x07,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3A, 0x30,
						0x2D, 0x22, 0x0F,
						0x3C, 0x3B, 0x11,
						0x38, 0x36, 0x0C,
						0x35, 0x31, 0x08,
						0x32, 0x2D, 0x04,
						0x31, 0x38, 0x23,
						0x2A, 0x33, 0x1E,
						0x24, 0x2F, 0x1A,
						0x1E, 0x2A, 0x16,
						0x18, 0x26, 0x13,
						0x13, 0x21, 0x0F,
						0x0E, 0x1D, 0x0D,
						0x0A, 0x19, 0x0A,
						0x36, 0x36, 0x3F,
						0x33, 0x33, 0x3F,
						0x2F, 0x2F, 0x3D,
						0x2E, 0x25, 0x03,
						0x29, 0x21, 0x03,
						0x24, 0x1D, 0x02,
						0x1F, 0x19, 0x02,
						0x1A, 0x14, 0x01,
						0x34, 0x3F, 0x34,
						0x13, 0x3A, 0x10,
						0x11, 0x35, 0x0D,
						0x10, 0x30, 0x0A,
						0x0F, 0x2C, 0x07,
						0x28, 0x3F, 0x28,
						0x00, 0x23, 0x04,
						0x01, 0x1D, 0x06,
						0x01, 0x17, 0x08,
						0x01, 0x11, 0x07,
						0x01, 0x0B, 0x06,
						0x3E, 0x33, 0x33,
						0x3D, 0x2B, 0x2B,
						0x3C, 0x24, 0x24,
						0x3F, 0x1D, 0x1D,
						0x33, 0x3B, 0x24,
						0x3F, 0x2B, 0x1A,
						0x3C, 0x28, 0x16,
						0x36, 0x24, 0x14,
						0x31, 0x21, 0x12,
						0x2C, 0x1E, 0x10,
						0x27, 0x1B, 0x0F,
						0x22, 0x17, 0x10,
						0x1D, 0x15, 0x10,
						0x19, 0x12, 0x10,
						0x14, 0x0F, 0x0E,
						0x0F, 0x0D, 0x0D,
						0x3F, 0x28, 0x33,
						0x3A, 0x1D, 0x2E,
						0x36, 0x13, 0x2B,
						0x31, 0x0B, 0x2A,
						0x2D, 0x04, 0x2A,
						0x36, 0x2C, 0x23,
						0x32, 0x28, 0x20,
						0x2E, 0x25, 0x1E,
						0x2A, 0x22, 0x1B,
						0x27, 0x1F, 0x19,
						0x23, 0x1C, 0x17,
						0x1F, 0x19, 0x14,
						0x1B, 0x15, 0x11,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3E, 0x2B, 0x34,
						0x21, 0x01, 0x25,
						0x1A, 0x02, 0x20,
						0x14, 0x02, 0x1B,
						0x0F, 0x03, 0x16,
						0x3F, 0x2D, 0x0B,
						0x3B, 0x29, 0x09,
						0x37, 0x25, 0x07,
						0x33, 0x22, 0x06,
						0x2F, 0x1F, 0x05,
						0x29, 0x1B, 0x07,
						0x23, 0x18, 0x09,
						0x1E, 0x15, 0x09,
						0x18, 0x11, 0x09,
						0x12, 0x0E, 0x09,
						0x0D, 0x0A, 0x07,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3D, 0x30, 0x28,
						0x38, 0x28, 0x21,
						0x33, 0x21, 0x1B,
						0x2B, 0x2D, 0x38,
						0x27, 0x28, 0x35,
						0x22, 0x24, 0x33,
						0x1F, 0x20, 0x31,
						0x19, 0x1A, 0x2D,
						0x14, 0x15, 0x29,
						0x0F, 0x10, 0x25,
						0x0B, 0x0C, 0x22,
						0x39, 0x31, 0x0E,
						0x32, 0x28, 0x0D,
						0x2B, 0x20, 0x0C,
						0x24, 0x19, 0x0B,
						0x1E, 0x13, 0x0A,
						0x32, 0x23, 0x1A,
						0x2A, 0x1E, 0x15,
						0x23, 0x18, 0x11,
						0x14, 0x31, 0x3F,
						0x14, 0x29, 0x3F,
						0x14, 0x22, 0x3F,
						0x14, 0x1B, 0x3F,
						0x29, 0x3F, 0x3F,
						0x0E, 0x0F, 0x37,
						0x08, 0x0A, 0x32,
						0x14, 0x38, 0x3F,
						0x00, 0x01, 0x20,
						0x00, 0x01, 0x16,
						0x00, 0x01, 0x0C,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x26, 0x1A, 0x13,
						0x1F, 0x14, 0x0F,
						0x18, 0x0F, 0x0B,
						0x3C, 0x3A, 0x3A,
						0x38, 0x36, 0x34,
						0x34, 0x31, 0x2F,
						0x2F, 0x2B, 0x29,
						0x29, 0x26, 0x24,
						0x23, 0x20, 0x20,
						0x1D, 0x1C, 0x1C,
						0x17, 0x17, 0x16,
						0x11, 0x11, 0x11,
						0x0B, 0x0B, 0x0B,
						0x06, 0x06, 0x06,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3D, 0x29, 0x1D,
						0x37, 0x25, 0x17,
						0x32, 0x21, 0x12,
						0x38, 0x38, 0x38,
						0x34, 0x34, 0x36,
						0x30, 0x31, 0x34,
						0x2D, 0x2E, 0x32,
						0x29, 0x29, 0x2E,
						0x25, 0x25, 0x2B,
						0x1F, 0x1F, 0x26,
						0x1B, 0x1B, 0x22,
						0x16, 0x16, 0x1D,
						0x11, 0x11, 0x18,
						0x0D, 0x0D, 0x14,
						0x09, 0x09, 0x0F,
						0x06, 0x06, 0x0B,
						0x2C, 0x1D, 0x10,
						0x25, 0x1B, 0x10,
						0x1F, 0x18, 0x0F,
						0x2E, 0x26, 0x26,
						0x2B, 0x22, 0x21,
						0x26, 0x1D, 0x1B,
						0x22, 0x18, 0x16,
						0x1D, 0x13, 0x11,
						0x19, 0x0F, 0x0D,
						0x15, 0x0C, 0x0A,
						0x0F, 0x08, 0x06,
						0x0A, 0x05, 0x03,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x1C, 0x16, 0x0E,
						0x18, 0x12, 0x0A,
						0x14, 0x0F, 0x07,
						0x0D, 0x0D, 0x14,
						0x04, 0x04, 0x07,
						0x14, 0x13, 0x1E,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x30, 0x10, 0x0D,
						0x2A, 0x0B, 0x0C,
						0x24, 0x09, 0x0C,
						0x1E, 0x07, 0x0D,
						0x18, 0x05, 0x0C,
						0x12, 0x05, 0x0C,
						0x0C, 0x02, 0x08,
						0x07, 0x01, 0x05,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x3F, 0x3F, 0x3F,
						0x35, 0x12, 0x0E,
						0x13, 0x14, 0x06,
						0x12, 0x10, 0x05,
						0x0F, 0x0D, 0x05,
						0x0B, 0x09, 0x04,
						0x07, 0x05, 0x02,
						0x19, 0x1A, 0x08,
						0x32, 0x27, 0x20,
						0x28, 0x1F, 0x1A,
						0x1F, 0x18, 0x15,
						0x16, 0x11, 0x0F,
						0x12, 0x0F, 0x0D,
						0x0F, 0x0C, 0x0B,
						0x0B, 0x09, 0x09,
						0x08, 0x07, 0x07,
						0x3F, 0x3F, 0x3F
					};

				for(int i = 0; i != 768; i++)
					palette[i] = (byte)(paletteEGA[i] * 4);
			}else if(paletteCBV.SelectedItem.ToString() == "<Internal>"){
				// The pixel data's own trailing 64 bytes give 32 colours of two bytes each: the
				// low nibble of the first byte is red, and the high and low nibbles of the second
				// are green and blue. Each nibble is multiplied by 0x11, so 0xF becomes 255.
				// Entries 32 and above are zeroed.
				if(data.Length == 40064 && paletteCBV.SelectedIndex == 0){
					for(int i = 96; i != 768; i++)
						palette[i] = 0;
					for(int i = 0; i != 32; i++){
						palette[i * 3] =
							(byte)((data[i * 2 + 40000] & 0x0F) * 0x11);
						palette[i * 3 + 1] =
							(byte)((data[i * 2 + 1 + 40000] >> 4) * 0x11);
						palette[i * 3 + 2] =
							(byte)((data[i * 2 + 1 + 40000] & 0x0F) * 0x11);
					}
				}else{
					Compression compression = new Compression();
					byte[] compPalette = compression.GetPalette(c);
					// The selected index is matched against the item order built by
					// ShowCompression. For 40064-byte data item 0 is the trailing palette, so the
					// stored palette's items start at 1. A 768-byte stored palette is scaled by
					// four; otherwise item n takes 64-byte block n.
					if(compPalette.Length == 768 &&(
						(data.Length != 40064 && paletteCBV.SelectedIndex == 0) ||
						(data.Length == 40064 && paletteCBV.SelectedIndex == 1)
					)){
						for(int i = 0; i != 768; i++)
							palette[i] = (byte)(compPalette[i] * 4);
					}else if(compPalette.Length >= 64 && (
						(data.Length != 40064 && paletteCBV.SelectedIndex == 0) ||
						(data.Length == 40064 && paletteCBV.SelectedIndex == 1)
					)){
						// Same 2-bytes-per-colour decoding as the trailing palette, here taken
						// from the first 64-byte block of the stored palette.
						for(int i = 96; i != 768; i++)
							palette[i] = 0;
						for(int i = 0; i != 32; i++){
							palette[i * 3] =
								(byte)((compPalette[i * 2] & 0x0F) * 0x11);
							palette[i * 3 + 1] =
								(byte)((compPalette[i * 2 + 1] >> 4) * 0x11);
							palette[i * 3 + 2] =
								(byte)((compPalette[i * 2 + 1] & 0x0F) * 0x11);
						}
					}else if(compPalette.Length >= 128 && (
						(data.Length != 40064 && paletteCBV.SelectedIndex == 1) ||
						(data.Length == 40064 && paletteCBV.SelectedIndex == 2)
					)){
						// Second 64-byte block, starting at byte 64 of the stored palette.
						for(int i = 96; i != 768; i++)
							palette[i] = 0;
						for(int i = 0; i != 32; i++){
							palette[i * 3] =
								(byte)((compPalette[i * 2 + 64] & 0x0F) * 0x11);
							palette[i * 3 + 1] =
								(byte)((compPalette[i * 2 + 1 + 64] >> 4) * 0x11);
							palette[i * 3 + 2] =
								(byte)((compPalette[i * 2 + 1 + 64] & 0x0F) * 0x11);
						}
					}else if(compPalette.Length >= 192 && (
						(data.Length != 40064 && paletteCBV.SelectedIndex == 2) ||
						(data.Length == 40064 && paletteCBV.SelectedIndex == 3)
					)){
						// Third 64-byte block, starting at byte 128.
						for(int i = 96; i != 768; i++)
							palette[i] = 0;
						for(int i = 0; i != 32; i++){
							palette[i * 3] =
								(byte)((compPalette[i * 2 + 128] & 0x0F) * 0x11);
							palette[i * 3 + 1] =
								(byte)((compPalette[i * 2 + 1 + 128] >> 4) * 0x11);
							palette[i * 3 + 2] =
								(byte)((compPalette[i * 2 + 1 + 128] & 0x0F) * 0x11);
						}
					}else if(compPalette.Length == 256 && (
						(data.Length != 40064 && paletteCBV.SelectedIndex == 3) ||
						(data.Length == 40064 && paletteCBV.SelectedIndex == 4)
					)){
						// Fourth block, starting at byte 192, only when the stored palette is
						// exactly 256 bytes.
						for(int i = 96; i != 768; i++)
							palette[i] = 0;
						for(int i = 0; i != 32; i++){
							palette[i * 3] =
								(byte)((compPalette[i * 2 + 192] & 0x0F) * 0x11);
							palette[i * 3 + 1] =
								(byte)((compPalette[i * 2 + 1 + 192] >> 4) * 0x11);
							palette[i * 3 + 2] =
								(byte)((compPalette[i * 2 + 1 + 192] & 0x0F) * 0x11);
						}
					}
				}
			}else{
				// A named palette is found by matching the list's Name column and its first 768
				// bytes are scaled by four. If no row matches, the palette stays all zero.
				int index = 0;
				while(index != packageLV.Items.Count && 
						packageLV.Items[index].SubItems[1].Text !=
						paletteCBV.SelectedItem.ToString())
					index++;
				if(index != packageLV.Items.Count){
					Content content = package.Get(
						Convert.ToInt32(packageLV.Items[index].Text)
					);
					for(int i = 0; i != 768; i++)
						palette[i] = (byte)(content.data[i] * 4);
				}
			}

			// 3 bytes per pixel for 320 x 200 pixels. A 960-byte row is already a multiple of
			// four, so the buffer matches the bitmap's row layout and can be copied in one block.
			byte[] rawData = new byte[320 * 200 * 3];

			// Bytes are written blue, green, red because a 24-bit bitmap stores each pixel in that
			// order.
			if(data.Length == 64000){
				// 256 color image
				for(int i = 0; i != data.Length; i++){
					rawData[i * 3] = palette[data[i] * 3 + 2];
					rawData[i * 3 + 1] = palette[data[i] * 3 + 1];
					rawData[i * 3 + 2] = palette[data[i] * 3];
				}
			}else{
				// 32 color EGA image
				int index = 0;
				int pIndex = 0;
				// Each of the 8000 bytes in a plane holds 8 pixels, most significant bit first,
				// since the mask 0x80 / bit runs 0x80 down to 0x01. Plane k, at offset k * 8000,
				// adds 2^k, so the five planes give a colour from 0 to 31. Any 64 trailing bytes
				// are not read as pixels.
				while(index != 8000){
					for(int bit = 1; bit != 256; bit *= 2){
						byte color = 0;
						if((data[index] & (0x80 / bit)) != 0)
							color += 1;
						if((data[index + 8000] & (0x80 / bit)) != 0)
							color += 2;
						if((data[index + 16000] & (0x80 / bit)) != 0)
							color += 4;
						if((data[index + 24000] & (0x80 / bit)) != 0)
							color += 8;
						if((data[index + 32000] & (0x80 / bit)) != 0)
							color += 16;
						rawData[pIndex * 3] = palette[color * 3 + 2];
						rawData[pIndex * 3 + 1] = palette[color * 3 + 1];
						rawData[pIndex * 3 + 2] = palette[color * 3];
						pIndex++;
					}
					index++;
				}
			}
			
			// The pixels are copied straight into the locked bitmap memory, and UnlockBits must
			// come before the bitmap is shown.
			Bitmap bmp =
				new Bitmap(320, 200, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			System.Drawing.Imaging.BitmapData bmpdata = bmp.LockBits(
				new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
				System.Drawing.Imaging.ImageLockMode.WriteOnly,
				bmp.PixelFormat
			);
			System.Runtime.InteropServices.Marshal.Copy(
				rawData, 0, bmpdata.Scan0, rawData.Length
			);
			bmp.UnlockBits(bmpdata);

			pictureGB.Enabled = true;

			picturePB.Image = bmp;
			pictureResolutionLV.Text = "320 x 200";
			pictureTypeLV.Text = "RAW";
		}

		/// <summary>
		/// Redraws the single selected entry with the newly chosen palette; with several selected
		/// there is no preview to update.
		/// </summary>
		private void paletteCBV_SelectionChangeCommitted(
			object sender,
			EventArgs e
		){
			if(packageLV.SelectedItems.Count == 1){
				int index = Convert.ToInt32(packageLV.SelectedItems[0].Text);
				Content content = package.Get(index);

				Compression compression = new Compression();
				byte[] decompressed = compression.Decompress(content);

				// An entry stored uncompressed is drawn from its own data.
				ShowPicture(content, decompressed ?? content.data);
			}
		}
	}
}
