/*
 * Moves files from one or more source folder trees into a target folder, keeping each file's path
 * relative to its source root. A file whose name is already taken in the target is renamed with a
 * number if its content differs, and deleted from the source if it matches by size and, when
 * enabled, by MD5 hash; folders left empty are then removed. Form1_Load restores settings from the
 * current user's registry key, GO starts StartProcessing on a background thread, and that thread
 * walks each source through ProcessDirectory. UI updates go back through Invoke by way of
 * AddStatus, ReplaceStatus, ShowStats, SetCaption and EnableButtons, and Form1_Closed writes the
 * settings back. The run counters and flags are fields shared by the worker thread and the UI
 * thread.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using System.Security.Cryptography;

namespace SmartMover
{
	/// <summary>
	/// Media Mover v1.0
	/// </summary>
	public class Form1 : System.Windows.Forms.Form
	{
		// Constants
		private const string c_sRegKey = @"Software\Northwind Tools\SmartMover";

        /// <summary>
        /// Dialog 1 picks source folders to add to the list; dialog 2 picks the single target
        /// folder.
        /// </summary>
        private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox SourceFolders;
		private Button btnSourceFolders;
		private TextBox TargetFolder;
		private GroupBox groupBox1;
		private Button btnGo;
		private StatusBar statusBar1;
		private StatusBarPanel statusBarPanel1;
		private Button btnRemoveFolder;
		private Button btnTargetFolder;
		
		private System.ComponentModel.Container components = null;
		private CheckBox chkSimulate;
		private ListView lvStatus;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ContextMenu contextMenu1;
		private MenuItem menuItem1;

		Label label3;
		TextBox FolderFilter;
        CheckBox chkAutoScroll;
		ComboBox cbFilter;
		Button btnAbort;

		/// <summary>
		/// Run counters, reset at the start of each run and raised only by the worker thread.
		/// ShowStats reads them on the UI thread to build the status bar text.
		/// </summary>
		private int nFilesMoved = 0;
		private int nFilesDeleted = 0;
		private int nDirectoriesCreated = 0;
		private int nFilesRenamed = 0;
		private int nErrors = 0;
		private int nSkipped = 0;

		private long nBytesMoved = 0;
		private long nBytesDeleted = 0;

		private Thread						oThread;
		/// <summary>
		/// True when files are really changed. When false the run only logs what it would do, and
		/// status rows point at the source paths, since no target file exists yet.
		/// </summary>
		private bool						bWrite = false;
		/// <summary>
		/// When false, IsSameCRC reports every pair as equal, so an existing target file of equal
		/// size counts as a duplicate. It is loaded from the registry, defaulting to true, and
		/// saved on close.
		/// </summary>
		private bool						bComputeCRC = false;
		/// <summary>
		/// Time of the last status bar refresh, used by ShowStats to limit unforced refreshes.
		/// </summary>
		private DateTime					dLastUpdate = DateTime.Now;
		private HashAlgorithm				md5Hasher;
		/// <summary>
		/// Row last added by AddStatus, so ReplaceStatus can rewrite it in place.
		/// </summary>
		private ListViewItem lvPreviousItem;

		public Form1()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			// One hasher is created here and reused for every comparison made during a run.
			md5Hasher = MD5.Create();
		}
		//*******************************************************************************
		// METHOD:	Main()
		//
		// DESC:	Application entry point.
		//*******************************************************************************
		[STAThread]
		private static void Main()
		{	
    	    Application.Run(new Form1());
		}
		
		//*******************************************************************************
		// METHOD:	Dispose()
		//
		// DESC:	Standard cleanup
		//*******************************************************************************
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		//*******************************************************************************
		// METHOD:	InitializeComponent()
		//
		// DESC:	Required method for Designer support - do not modify
		//			the contents of this method with the code editor.
		//*******************************************************************************
		private void InitializeComponent()
		{
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.folderBrowserDialog2 = new System.Windows.Forms.FolderBrowserDialog();
			this.btnSourceFolders = new System.Windows.Forms.Button();
			this.TargetFolder = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.btnTargetFolder = new System.Windows.Forms.Button();
			this.SourceFolders = new System.Windows.Forms.ListBox();
			this.btnGo = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lvStatus = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.contextMenu1 = new System.Windows.Forms.ContextMenu();
			this.btnRemoveFolder = new System.Windows.Forms.Button();
			this.statusBar1 = new System.Windows.Forms.StatusBar();
			this.statusBarPanel1 = new System.Windows.Forms.StatusBarPanel();
			this.btnAbort = new System.Windows.Forms.Button();
			this.chkSimulate = new System.Windows.Forms.CheckBox();
			this.menuItem1 = new System.Windows.Forms.MenuItem();
			this.FolderFilter = new System.Windows.Forms.TextBox();
			this.label3 = new System.Windows.Forms.Label();
			this.chkAutoScroll = new System.Windows.Forms.CheckBox();
			this.cbFilter = new System.Windows.Forms.ComboBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).BeginInit();
			this.SuspendLayout();
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			// 
			// folderBrowserDialog2
			// 
			this.folderBrowserDialog2.ShowNewFolderButton = false;
			// 
			// btnSourceFolders
			// 
			this.btnSourceFolders.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSourceFolders.Location = new System.Drawing.Point(934, 8);
			this.btnSourceFolders.Name = "btnSourceFolders";
			this.btnSourceFolders.Size = new System.Drawing.Size(24, 23);
			this.btnSourceFolders.TabIndex = 0;
			this.btnSourceFolders.Text = "+";
			this.btnSourceFolders.Click += new System.EventHandler(this.btnSourceFolders_Click);
			// 
			// TargetFolder
			// 
			this.TargetFolder.AllowDrop = true;
			this.TargetFolder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.TargetFolder.Location = new System.Drawing.Point(96, 64);
			this.TargetFolder.Name = "TargetFolder";
			this.TargetFolder.Size = new System.Drawing.Size(830, 20);
			this.TargetFolder.TabIndex = 1;
			this.TargetFolder.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Source folders:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 66);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(72, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Target folder:";
			// 
			// btnTargetFolder
			// 
			this.btnTargetFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnTargetFolder.Location = new System.Drawing.Point(934, 64);
			this.btnTargetFolder.Name = "btnTargetFolder";
			this.btnTargetFolder.Size = new System.Drawing.Size(24, 23);
			this.btnTargetFolder.TabIndex = 4;
			this.btnTargetFolder.Text = "...";
			this.btnTargetFolder.Click += new System.EventHandler(this.btnTargetFolder_Click);
			// 
			// SourceFolders
			// 
			this.SourceFolders.AllowDrop = true;
			this.SourceFolders.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.SourceFolders.Location = new System.Drawing.Point(96, 8);
			this.SourceFolders.Name = "SourceFolders";
			this.SourceFolders.Size = new System.Drawing.Size(830, 43);
			this.SourceFolders.TabIndex = 5;
			// 
			// btnGo
			// 
			this.btnGo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnGo.Enabled = false;
			this.btnGo.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.btnGo.Location = new System.Drawing.Point(966, 8);
			this.btnGo.Name = "btnGo";
			this.btnGo.Size = new System.Drawing.Size(80, 48);
			this.btnGo.TabIndex = 6;
			this.btnGo.Text = "GO!";
			this.btnGo.Click += new System.EventHandler(this.btnGo_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.AddRange(new System.Windows.Forms.Control[] {
																					this.lvStatus});
			this.groupBox1.Location = new System.Drawing.Point(8, 128);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(1038, 184);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Status";
			// 
			// lvStatus
			// 
			this.lvStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.lvStatus.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
																					   this.columnHeader1,
																					   this.columnHeader2});
			this.lvStatus.ContextMenu = this.contextMenu1;
			this.lvStatus.FullRowSelect = true;
			this.lvStatus.GridLines = true;
			this.lvStatus.LabelWrap = false;
			this.lvStatus.Location = new System.Drawing.Point(8, 16);
			this.lvStatus.MultiSelect = false;
			this.lvStatus.Name = "lvStatus";
			this.lvStatus.Size = new System.Drawing.Size(1022, 161);
			this.lvStatus.TabIndex = 1;
			this.lvStatus.View = System.Windows.Forms.View.Details;
			this.lvStatus.DoubleClick += new System.EventHandler(this.lvStatus_DoubleClick);
			this.lvStatus.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ColumnClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Action";
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Message";
			this.columnHeader2.Width = 425;
			// 
			// contextMenu1
			// 
			this.contextMenu1.Popup += new System.EventHandler(this.contextMenu1_Popup);
			// 
			// btnRemoveFolder
			// 
			this.btnRemoveFolder.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnRemoveFolder.Location = new System.Drawing.Point(934, 32);
			this.btnRemoveFolder.Name = "btnRemoveFolder";
			this.btnRemoveFolder.Size = new System.Drawing.Size(24, 23);
			this.btnRemoveFolder.TabIndex = 8;
			this.btnRemoveFolder.Text = "-";
			this.btnRemoveFolder.Click += new System.EventHandler(this.btnRemoveFolder_Click);
			// 
			// statusBar1
			// 
			this.statusBar1.Location = new System.Drawing.Point(0, 320);
			this.statusBar1.Name = "statusBar1";
			this.statusBar1.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
																						  this.statusBarPanel1});
			this.statusBar1.ShowPanels = true;
			this.statusBar1.Size = new System.Drawing.Size(1056, 22);
			this.statusBar1.TabIndex = 9;
			this.statusBar1.DrawItem += new System.Windows.Forms.StatusBarDrawItemEventHandler(this.statusBar_DrawItem);
			// 
			// statusBarPanel1
			// 
			this.statusBarPanel1.AutoSize = System.Windows.Forms.StatusBarPanelAutoSize.Spring;
			this.statusBarPanel1.Style = System.Windows.Forms.StatusBarPanelStyle.OwnerDraw;
			this.statusBarPanel1.Text = "Ready";
			this.statusBarPanel1.Width = 1040;
			// 
			// btnAbort
			// 
			this.btnAbort.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.btnAbort.Enabled = false;
			this.btnAbort.Location = new System.Drawing.Point(966, 64);
			this.btnAbort.Name = "btnAbort";
			this.btnAbort.Size = new System.Drawing.Size(80, 23);
			this.btnAbort.TabIndex = 10;
			this.btnAbort.Text = "Abort";
			this.btnAbort.Click += new System.EventHandler(this.btnAbort_Click);
			// 
			// chkSimulate
			// 
			this.chkSimulate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkSimulate.Location = new System.Drawing.Point(968, 96);
			this.chkSimulate.Name = "chkSimulate";
			this.chkSimulate.Size = new System.Drawing.Size(80, 16);
			this.chkSimulate.TabIndex = 11;
			this.chkSimulate.Text = "Simulate";
			// 
			// menuItem1
			// 
			this.menuItem1.DefaultItem = true;
			this.menuItem1.Index = -1;
			this.menuItem1.Text = "&Open";
			this.menuItem1.Click += new System.EventHandler(this.menuItem1_Click);
			// 
			// FolderFilter
			// 
			this.FolderFilter.AllowDrop = true;
			this.FolderFilter.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.FolderFilter.Location = new System.Drawing.Point(248, 96);
			this.FolderFilter.Name = "FolderFilter";
			this.FolderFilter.Size = new System.Drawing.Size(678, 20);
			this.FolderFilter.TabIndex = 12;
			this.FolderFilter.Text = "";
			this.FolderFilter.WordWrap = false;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 98);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 16);
			this.label3.TabIndex = 13;
			this.label3.Text = "Folder filter:";
			// 
			// chkAutoScroll
			// 
			this.chkAutoScroll.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.chkAutoScroll.Location = new System.Drawing.Point(968, 112);
			this.chkAutoScroll.Name = "chkAutoScroll";
			this.chkAutoScroll.Size = new System.Drawing.Size(80, 16);
			this.chkAutoScroll.TabIndex = 14;
			this.chkAutoScroll.Text = "Auto-scroll";
			// 
			// cbFilter
			// 
			this.cbFilter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.cbFilter.Items.AddRange(new object[] {
														  "Only folders containing",
														  "All but folders containing"});
			this.cbFilter.Location = new System.Drawing.Point(96, 96);
			this.cbFilter.Name = "cbFilter";
			this.cbFilter.Size = new System.Drawing.Size(144, 21);
			this.cbFilter.TabIndex = 15;
			// 
			// Form1
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(1056, 342);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.cbFilter,
																		  this.chkAutoScroll,
																		  this.label3,
																		  this.FolderFilter,
																		  this.chkSimulate,
																		  this.btnAbort,
																		  this.statusBar1,
																		  this.btnRemoveFolder,
																		  this.groupBox1,
																		  this.btnGo,
																		  this.SourceFolders,
																		  this.btnTargetFolder,
																		  this.label2,
																		  this.label1,
																		  this.TargetFolder,
																		  this.btnSourceFolders});
			this.MinimumSize = new System.Drawing.Size(440, 260);
			this.Name = "Form1";
			this.Text = "Smart Mover - Ready";
			this.Load += new System.EventHandler(this.Form1_Load);
			this.Closed += new System.EventHandler(this.Form1_Closed);
			this.groupBox1.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.statusBarPanel1)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion

		//*******************************************************************************
		// METHOD:	statusBar_DrawItem()
		//
		// DESC:	Custom drawing to highlight the current status.
		//*******************************************************************************
		private void statusBar_DrawItem(object sender, System.Windows.Forms.StatusBarDrawItemEventArgs sbdevent)
		{
			if (sbdevent.Panel == statusBarPanel1)
			{
				// The panel's style is owner-draw, so its text only appears because this handler
				// draws it, in the form's fore colour and font.
				using (SolidBrush oBrush = new SolidBrush(this.ForeColor))
					sbdevent.Graphics.DrawString( statusBarPanel1.Text, this.Font, oBrush, sbdevent.Bounds );
			}
		}

		//*******************************************************************************
		// METHOD:	Form1_Load()
		//
		// DESC:	Initialize any settings.
		//*******************************************************************************
		private void Form1_Load(object sender, System.EventArgs e)
		{
			RegistryKey rkSettings;
			
			// Read settings from the registry
			rkSettings = Registry.CurrentUser;
			// CreateSubKey opens the key, or creates it on first run, so the reads below return
			// null or their defaults instead of failing.
			rkSettings = rkSettings.CreateSubKey( c_sRegKey );

			string [] sFolders;
			int i;
				
			// Source folders
			string sSourcefolders = (string)rkSettings.GetValue( "SourceFolders" );
			if (sSourcefolders != null)
			{ 
				// The list is saved as one semicolon-joined string by Form1_Closed. Entries of
				// zero or one non-blank character are dropped, and the rest are added untrimmed.
				sFolders = sSourcefolders.Split(';');
				for (i = 0; i < sFolders.GetLength(0); i++)
				{
					if (sFolders[i].Trim().Length > 1)
					{ 
						SourceFolders.Items.Add( sFolders[i] );
					}
				}
			}
			
			// Target folder
			TargetFolder.Text = (string)rkSettings.GetValue( "TargetFolder");
			
			// Filter
			FolderFilter.Text = (string)rkSettings.GetValue( "FolderFilter" );
			
			// Simulate
			if ((string)rkSettings.GetValue( "Simulate", "True") == "True") chkSimulate.Checked = true;

			// AutoScroll
			if ((string)rkSettings.GetValue( "AutoScroll") == "True") chkAutoScroll.Checked = true;
			
			// Index of active filter mode
			cbFilter.SelectedIndex = (int)rkSettings.GetValue( "FilterMode", 0 );
			
			// Get the CRC comparison setting
			if ((string)rkSettings.GetValue( "ComputeCRC", "True") == "True") bComputeCRC = true;


			// Window settings
			try
			{
				// A missing value comes back as null and its int cast throws, which jumps to the
				// catch. The size, position, column widths and window state then keep their
				// designer values. On a first run none of these are stored, so all of them are
				// skipped.
				int nClientWidth = (int)rkSettings.GetValue( "MainWindowWidth");
				int nClientHeight = (int)rkSettings.GetValue( "MainWindowHeight");
				int nLocationX = (int)rkSettings.GetValue( "LocationX" );
				int nLocationY = (int)rkSettings.GetValue( "LocationY" );
				
				this.ClientSize = new Size( nClientWidth, nClientHeight );
				this.Location = new Point( nLocationX, nLocationY );
						
				// Column width
				columnHeader1.Width = (int)rkSettings.GetValue( "Column1Width" );
				columnHeader2.Width = (int)rkSettings.GetValue( "Column2Width" );

				// Window state
				switch ((string)rkSettings.GetValue( "WindowState" ))
				{
					case "Maximized":
						this.WindowState = FormWindowState.Maximized;
						break;
					
					case "Minimized":
						this.WindowState = FormWindowState.Minimized;
						break;
				
					default:
						this.WindowState = FormWindowState.Normal;
						break;
				}
			}
			catch (Exception ex)
			{
				// Any failure while restoring window settings is ignored; the form just opens with
				// its defaults.
				ex.GetType();
			}
			rkSettings.Close();

			// Enable Go button if applicable
			EnableGoButton();
		}
		//*******************************************************************************
		// METHOD:	Form1_Closed()
		//
		// DESC:	write out settings
		//*******************************************************************************
		private void Form1_Closed(object sender, System.EventArgs e)
		{
			RegistryKey rkSettings;
			
			// Save settings
			rkSettings = Registry.CurrentUser;
			// RegistryKey.SetValue stores the bools below as their text, "True" or "False", which
			// is what Form1_Load compares against. The ints, such as FilterMode, are stored as
			// numbers and read back with an int cast.
			rkSettings = rkSettings.CreateSubKey( c_sRegKey );

			// Source folders
			string sSourceFolders = "";
			foreach (string sFolder in SourceFolders.Items)
			{
				sSourceFolders += sFolder + ";";
			}
			// Trimming removes the separator left after the last folder; an empty list saves an
			// empty string.
			rkSettings.SetValue( "SourceFolders", sSourceFolders.Trim(';') );
			
			// Target folder
			rkSettings.SetValue( "TargetFolder", TargetFolder.Text );
			
			// Filter
			rkSettings.SetValue( "FolderFilter", FolderFilter.Text );
			
			// Simulate
			rkSettings.SetValue( "Simulate", chkSimulate.Checked );

			// AutoScroll
			rkSettings.SetValue( "AutoScroll", chkAutoScroll.Checked );
			
			// Index of active filter mode
			rkSettings.SetValue( "FilterMode", cbFilter.SelectedIndex );
			
			// CRC comparison
			rkSettings.SetValue( "ComputeCRC", bComputeCRC );

			// Window state
			if (this.WindowState == FormWindowState.Normal)
			{
				// Size and position are saved only in the normal state, so a maximized or
				// minimized window keeps the last normal bounds for the next start.
				rkSettings.SetValue( "MainWindowWidth", this.ClientSize.Width );
				rkSettings.SetValue( "MainWindowHeight", this.ClientSize.Height );
				rkSettings.SetValue( "LocationX", this.Location.X );
				rkSettings.SetValue( "LocationY", this.Location.Y );
			}
			
			// Column width
			rkSettings.SetValue( "Column1Width", columnHeader1.Width );
			rkSettings.SetValue( "Column2Width", columnHeader2.Width );

			// Window state
			rkSettings.SetValue( "WindowState", this.WindowState.ToString() );
			rkSettings.Close();
		}
		//*******************************************************************************
		// METHOD:	btnSourceFolders_Click()
		//
		// DESC:	Choose a source folder to add to the list.
		//*******************************************************************************
		private void btnSourceFolders_Click(object sender, System.EventArgs e)
		{
			// The Go button state is rechecked after every change to the source list or the target
			// box.
			DialogResult dResult = folderBrowserDialog1.ShowDialog();
			if (dResult == DialogResult.OK)
				SourceFolders.Items.Add( folderBrowserDialog1.SelectedPath ); 

			EnableGoButton();
		}
		//*******************************************************************************
		// METHOD:	btnTargetFolder_Click()
		//
		// DESC:	Choose the folder to move the files to.
		//*******************************************************************************
		private void btnTargetFolder_Click(object sender, System.EventArgs e)
		{
			DialogResult dResult = folderBrowserDialog2.ShowDialog();
			if (dResult == DialogResult.OK)
				TargetFolder.Text = folderBrowserDialog2.SelectedPath;

			EnableGoButton();
		}	
		//*******************************************************************************
		// METHOD:	btnRemoveFolder_Click()
		//
		// DESC:	Remove the selected source folder.
		//*******************************************************************************
		private void btnRemoveFolder_Click(object sender, System.EventArgs e)
		{
			// With nothing selected, Remove is given null and the list stays the same.
			SourceFolders.Items.Remove( SourceFolders.SelectedItem );
			
			EnableGoButton();
		}

		#region Runtime stuff
		//*******************************************************************************
		// METHOD:	btnGo_Click()
		//
		// DESC:	Start processing on a background thread.
		//*******************************************************************************
		private void btnGo_Click(object sender, System.EventArgs e)
		{
			// Clearing the sorter stops any column sort chosen earlier, so new rows appear in the
			// order they are logged.
			lvStatus.ListViewItemSorter = null;
			// Processing runs on a separate thread; it reads the folders and Simulate directly, and checks the filter and updates controls on this one.
			oThread = new Thread (new ThreadStart (this.StartProcessing));
			// The thread is kept in oThread so btnAbort_Click can abort it.
			oThread.Priority = ThreadPriority.BelowNormal;
			oThread.Start();
		}
		//*******************************************************************************
		// METHOD:	EnableButtons()
		//
		// DESC:	Controls the toggling of buttons.
		//*******************************************************************************
		private void EnableButtons(Boolean bEnabled)
		{
			// Called from the worker thread; Invoke runs the body on the UI thread and waits for
			// it.
			if (InvokeRequired)
			{
				Invoke( new MethodInvoker( delegate { EnableButtons( bEnabled ); } ) );
				return;
			}

			// True means idle: everything is editable and only Abort is disabled. False locks the
			// inputs while a run is active. The Abort caption set by btnAbort_Click is restored
			// here as well.
			btnAbort.Enabled				=		!bEnabled;
			
			btnGo.Enabled					=
				btnRemoveFolder.Enabled		=
				btnSourceFolders.Enabled	=
				btnTargetFolder.Enabled		=
				chkSimulate.Enabled			=
				cbFilter.Enabled			=	
				bEnabled;			
			btnAbort.Text					=		"Abort";
			TargetFolder.ReadOnly			= 
				FolderFilter.ReadOnly		= 
				!bEnabled;
		}
		//*******************************************************************************
		// METHOD:	StartProcessing()
		//
		// DESC:	Start processing
		//*******************************************************************************
		private void StartProcessing()
		{
			EnableButtons(false);

			// Runs on the worker thread, so the list is cleared through Invoke before any new rows
			// are added.
			Invoke( new MethodInvoker( lvStatus.Items.Clear ) );
			SetCaption( "Smart Mover - Processing..." );
			nFilesMoved = 0;
			nFilesDeleted = 0;
			nDirectoriesCreated = 0;
			nFilesRenamed = 0;
			nErrors = 0;
			nBytesDeleted = 0;
			nBytesMoved = 0;	
			nSkipped = 0;
			
			// Read once per run, so changing Simulate during a run has no effect; the checkbox is
			// disabled meanwhile anyway.
			bWrite = !chkSimulate.Checked;

			ShowStats( "Processing...", true );		

			try
			{
				// Target folder specified?
				string sTargetFolder = TargetFolder.Text;
				// A missing target stops the whole run before any source is touched; a missing
				// source is logged and only that source is skipped.
				if (!Directory.Exists( sTargetFolder ))
				{
					AddStatus( "ERROR", "The target directory '" + sTargetFolder + "' is invalid!", null, Color.Red );
					nErrors++;
				}
				else
				{ 
					foreach (string sSourceFolder in SourceFolders.Items)
					{
						// Does the source folder exist?
						if (!Directory.Exists( sSourceFolder ))
						{
							AddStatus( "ERROR", "The source directory '" + sSourceFolder + "' is invalid!", null, Color.Red );
							nErrors++;
						}
						else
						{ 
							// The source root is passed twice: once as the folder to walk and once
							// as the root text that ProcessDirectory replaces with the target
							// path.
							ProcessDirectory( sSourceFolder, sSourceFolder, sTargetFolder );
						}
					}
				}			
			
				ShowStats( "Done", true );
				SetCaption( "Smart Mover - Done" );
				EnableButtons(true);
			}
			catch (ThreadAbortException)
			{
				// Ignore this exception and show the aborted.
				ShowStats( "Processing aborted by the user", true );
				// btnAbort_Click raises this exception in the worker thread. The runtime raises it
				// again at the end of this block, so the thread still ends, but only after the UI
				// has been reset.
				SetCaption( "Smart Mover - Interrupted" );
				EnableButtons(true);
			}
			catch (Exception ex)
			{
				// Any other exception, such as a failed File.Move, ends the whole run here.
				// Counters up to that point are kept and shown.
				AddStatus( "EXCEPTION", ex.Message, null, Color.Red );
				ShowStats( "Halted on exception", true );
				SetCaption( "Smart Mover - Interrupted" );
				EnableButtons(true);
			}
		}
		//*******************************************************************************
		// METHOD:	SetCaption()
		//
		// DESC:	Set the caption of the active window.
		//*******************************************************************************
		private void SetCaption( string sText )
		{
			if (InvokeRequired)
			{
				Invoke( new MethodInvoker( delegate { SetCaption( sText ); } ) );
				return;
			}

			try
			{
				// ActiveForm is null when the application is not in the foreground; the resulting
				// exception is swallowed and the caption stays as it was.
				Form.ActiveForm.Text = sText;
			}
			catch (Exception)
			{}
		}
		//*******************************************************************************
		// METHOD:	ShowStats()
		//
		// DESC:	Show the current counters in the status bar.
		//*******************************************************************************
		private void ShowStats( string sStatus, bool bForceShow )
		{
			if (InvokeRequired)
			{
				Invoke( new MethodInvoker( delegate { ShowStats( sStatus, bForceShow ); } ) );
				return;
			}

			// Only once per second
			if ( !bForceShow && !(DateTime.Now.Subtract( dLastUpdate ) > new TimeSpan( 0, 0, 1 )) )
				return;
			
			dLastUpdate = DateTime.Now;

			// Placeholders 10 and 11 take the moved and deleted sizes, and 12 and 13 the skipped
			// count. A plural suffix is used only for counts above one, so 0 shows "file".
			// Example: 3 moved totalling 1536 bytes gives "3 files moved (1.5 KB)".
			statusBarPanel1.Text = String.Format( sStatus + " - {0} file{1} moved ({10}), {2} file{3} renamed, {4} file{5} deleted ({11}), {6} director{7} created, {12} director{13} skipped, {8} error{9}",
				nFilesMoved, nFilesMoved > 1 ? "s" : "",
				nFilesRenamed, nFilesRenamed > 1 ? "s" : "",
				nFilesDeleted, nFilesDeleted > 1 ? "s" : "",
				nDirectoriesCreated, nDirectoriesCreated > 1 ? "ies" : "y",
				nErrors, nErrors > 1 ? "s" : "",
				GetFriendlySize(nBytesMoved),
				GetFriendlySize(nBytesDeleted),
				nSkipped, nSkipped > 1 ? "ies" : "y" );
		}

		//*******************************************************************************
		// METHOD:	IsFolderInFilter()
		//
		// DESC:	Checks if the folder is to be moved.
		//*******************************************************************************
		private bool IsFolderInFilter (string sDirectory)
		{
			// The filter controls belong to the UI thread, so calls from the worker are sent there
			// through Invoke and the result is returned.
			if (InvokeRequired)
				return (bool)Invoke( new Func<string, bool>( IsFolderInFilter ), sDirectory );

			string sFilter = FolderFilter.Text.ToLower();
			if (sFilter.Length == 0)
				return true;

			// The filter is lowercased and split on commas and semicolons, and each piece is
			// matched as a substring of the lowercased full path. An empty piece, as from a
			// trailing comma, matches every path because IndexOf of an empty string returns 0.
			// Example: filter "tv;films" in mode 0 accepts "D:\In\TV\Show".
			string [] sFilters = sFilter.Split(new char[]{',', ';'});

			// Folders containing..
			if (cbFilter.SelectedIndex == 0)
			{
				for (int i = 0; i < sFilters.GetLength(0); i++)
				{
					if (sDirectory.ToLower().IndexOf(sFilters[i]) != -1)
						return true;
				}
			}
			// Folders not containing...
			else if (cbFilter.SelectedIndex == 1)
			{
				// Mode 1 rejects the folder if any piece matches, and accepts it otherwise.
				bool bSkip = false;
				for (int i = 0; i < sFilters.GetLength(0); i++)
				{
					if (sDirectory.ToLower().IndexOf(sFilters[i]) != -1)
					{
						bSkip = true;
						break;
					}
				}
				return !bSkip;
			}

			// Reached in mode 0 when no piece matched, or when no mode is selected (index -1).
			return false;
		}

		//*******************************************************************************
		// METHOD:	ProcessDirectory()
		//
		// DESC:	Move the files of a directory and its subdirectories.
		//*******************************************************************************
		private void ProcessDirectory( string sDirectory, string sSourceDirectory, string sTargetDirectory )
		{	
			// If we're at the same level of the target, skip
			if ( sDirectory.ToLower() == sTargetDirectory.ToLower() ||
				(sDirectory != sSourceDirectory && !IsFolderInFilter( sDirectory)) )			
			{
				// Returning here also skips every subfolder below this one. The target itself is
				// compared without case so a target placed inside a source is not walked into. The
				// source root is never filtered.
				AddStatus( "Skip", "Skipped directory '" + sDirectory + "'", sDirectory );
				nSkipped++;
				return;
			}

			// Build the target directory
			string sTargetFile;
			long nFileSize;
			FileInfo oFIS, oFIT;

			// The target path is made by plain text replacement of the source root. Example:
			// "D:\In\a\b" with source "D:\In" and target "E:\Out" becomes "E:\Out\a\b". The
			// replacement is case-sensitive and hits every occurrence of the root text. A separator
			// at the end of the root, as in "D:\", is left out of the replaced text.
			if ( !Directory.Exists( sDirectory.Replace( sSourceDirectory.TrimEnd( Path.DirectorySeparatorChar ), sTargetDirectory ) ) )
			{	
				// In simulation the folder is counted and logged but not created, and the row
				// points at the source folder instead.
				string sNewDirectory = sDirectory.Replace( sSourceDirectory.TrimEnd( Path.DirectorySeparatorChar ), sTargetDirectory );
				if ( bWrite )
					Directory.CreateDirectory( sNewDirectory );
				
				AddStatus( "Create", "Created directory '" + sNewDirectory + "'", bWrite ? sNewDirectory : sDirectory, Color.Blue);
				nDirectoriesCreated++;
			}



			// Process any files in this directory.
			foreach( string sFile in Directory.GetFiles( sDirectory ) )
			{
				oFIS = new FileInfo(sFile);
				nFileSize = oFIS.Length;

				// Same root replacement as for the folder, e.g. "D:\In\a\x.mpg" becomes
				// "E:\Out\a\x.mpg".
				sTargetFile = sFile.Replace(sSourceDirectory.TrimEnd( Path.DirectorySeparatorChar ), sTargetDirectory);

				// Does the target file exist?
				if ( File.Exists( sTargetFile ) )
				{
					// Check if its just a name conflict, or a true duplicate
					oFIT = new FileInfo(sTargetFile);
					
					// Sizes are compared first, so the hash is computed only for files of equal
					// length. Any difference leads to a rename; equal files are treated as
					// duplicates.
					if (nFileSize != oFIT.Length || !IsSameCRC( oFIS, oFIT ))
					{
						// Build a file formatted with {0} for the incremental file... i.e. Foo.{0}.mpg -> Foo.1.mpg, Foo.2.mpg... etc.
						int nLastDotIndex = sTargetFile.LastIndexOf('.');
						// A dot that comes before the last separator belongs to a folder name, so
						// the number then goes at the end of the name. Example: "E:\v1.0\README"
						// becomes "E:\v1.0\README.{0}".
						if (nLastDotIndex <= sTargetFile.LastIndexOf(Path.DirectorySeparatorChar))
							nLastDotIndex = sTargetFile.Length;
						// Braces already in the path are doubled so String.Format keeps them as
						// text and fills in only the added {0}. Example: "E:\Out\Foo.mpg" becomes
						// "E:\Out\Foo.{0}.mpg", which is tried as Foo.1.mpg, Foo.2.mpg and so on.
						sTargetFile = sTargetFile.Substring(0, nLastDotIndex).Replace("{", "{{").Replace("}", "}}") +  ".{0}" + sTargetFile.Substring(nLastDotIndex).Replace("{", "{{").Replace("}", "}}");
						
						bool bSuccess = false;
						// Numbers 1 to 998 are tried, and the first name not already in use is
						// taken. If all are in use, the file stays in the source and an error is
						// logged.
						for (int i = 1; i < 999; i++)
						{ 
							if (!File.Exists(String.Format(sTargetFile, i)))
							{
								// From here sTargetFile holds the concrete name, not the pattern,
								// so the loop must stop right after; the break below does that.
								sTargetFile = String.Format(sTargetFile, i);
								
								// Move it here
								if ( bWrite )
									File.Move( sFile, sTargetFile );

								AddStatus( "Rename", "Renamed '" + sFile + "' as '" + sTargetFile + "'", bWrite ? sTargetFile : sFile, Color.Orange );
								nFilesRenamed++;
								bSuccess = true;
								break;
							}
						}
						
						if (!bSuccess)
						{
							AddStatus( "ERROR", "Could not rename file '" + sFile + "'!", sFile, Color.Red );
							nErrors++;
						}
					}
					// It is a true duplicate
					else
					{
						// A failed delete, for example on a read-only or locked file, is logged
						// and counted. The walk then continues with the next file.
						try
						{
							// Delete the file, it has already been moved
							if (bWrite)
								File.Delete( sFile );

							AddStatus( "Delete", String.Format( "Deleted '{0}' because it already existed ({1:0.##})", sFile, GetFriendlySize(nFileSize) ), bWrite ? sTargetFile : sFile, Color.Purple );
							nFilesDeleted++;
							nBytesDeleted += nFileSize;
						}
						catch (Exception ex)
						{
							AddStatus( "ERROR", "Could not delete file '" + sFile + "'. Exception: " + ex.Message, null, Color.Red );
							nErrors++;
						}
					}
				}
				// Move this file
				else
				{
					// The row is logged before the move so a long copy shows as in progress, and
					// ReplaceStatus rewrites the same row once the move returns.
					AddStatus( "Move", String.Format( "Moving '{0}' to '{1}' ({2:0.##})...", sFile, sTargetFile, GetFriendlySize(nFileSize) ), bWrite ? sTargetFile : sFile, Color.DarkGreen );
					if ( bWrite )
						File.Move( sFile, sTargetFile );

					ReplaceStatus( "Move", String.Format(  "Moved '{0}' to '{1}' ({2:0.##})", sFile, sTargetFile, GetFriendlySize(nFileSize) ), bWrite ? sTargetFile : sFile, Color.Green );
					nFilesMoved++;
					nBytesMoved += nFileSize;
				}

				// Unforced, so the status bar refreshes at most once a second while files are
				// processed.
				ShowStats( "Processing...", false );
			}

			// Process any subfolders
			foreach( string s in Directory.GetDirectories( sDirectory ) )
			{
				// Files of a folder are handled before its subfolders, depth first, with the same
				// source root and target passed down.
				ProcessDirectory( s, sSourceDirectory, sTargetDirectory );
			}

			// Finally, remove the parent directory if empty, but keep the source folder itself
			if (bWrite && sDirectory != sSourceDirectory && Directory.GetFiles(sDirectory).GetLength(0) == 0 && Directory.GetDirectories(sDirectory).GetLength(0) == 0)
			{
				try
				{
					Directory.Delete( sDirectory );
				}
				catch (Exception ex)
				{ 
					AddStatus( "ERROR", "Could not delete directory '" + sDirectory + "'. Exception: " + ex.Message, null, Color.Red );
					nErrors++;
				}
			}
	
			// Repaints the form on the UI thread after each folder.
			Invoke( new MethodInvoker( Update ) );
		}
		//*******************************************************************************
		// METHOD:	IsSameCRC()
		//
		// DESC:	Computes a CRC from both files and compares them.
		//*******************************************************************************
		private bool IsSameCRC( FileInfo oFI1, FileInfo oFI2 )
		{
			// When hashing is off, equal size alone decides a duplicate (see the size check in
			// ProcessDirectory).
			if (!bComputeCRC)
				return true;
			
			byte[]				MD5CompareResult1;
			byte[]				MD5CompareResult2;

			// Both files are opened for reading only, and closed even when hashing throws.
			using (FileStream oFS1 = oFI1.OpenRead())
				MD5CompareResult1 = md5Hasher.ComputeHash( oFS1 );

			using (FileStream oFS2 = oFI2.OpenRead())
				MD5CompareResult2 = md5Hasher.ComputeHash( oFS2 );
				
			// The two MD5 digests are compared as hex text, which is equal only when every byte
			// matches.
			return BitConverter.ToString( MD5CompareResult1 ) == BitConverter.ToString( MD5CompareResult2 );
		}

		//*******************************************************************************
		// METHOD:	GetFriendlySize()
		//
		// DESC:	Return the appropriate size
		//*******************************************************************************
		private string GetFriendlySize(decimal nSize)
		{
			// Divides by 1024 while the value stays above 1024, formatting it with at most two
			// decimals at each step. Example: 1536 gives "1536 B", then 1.5, giving "1.5 KB".
			// Exactly 1024 stays "1024 B". The loop stops before the last unit, so values from
			// terabytes up are shown in GB.
			string retVal = "";
			string[] s = {"B", "KB", "MB", "GB", "TB"};

			for (int i = 0; i < s.GetUpperBound(0); i++)
			{
				retVal = String.Format("{0:0.##} {1}", nSize, s[i]);
				if (nSize > 1024)
					nSize /= 1024;
				else
					break;
			}

			return retVal;
		}
		//*******************************************************************************
		// METHOD:	AddStatus()
		//
		// DESC:	Add a line to the status list.
		//*******************************************************************************
		private void AddStatus( string sAction, string sMessage, string sFile, Color oColor)
		{
			if (InvokeRequired)
			{
				Invoke( new MethodInvoker( delegate { AddStatus( sAction, sMessage, sFile, oColor ); } ) );
				return;
			}

			ListViewItem lv = new ListViewItem();
			lv.Text = sAction;
			lv.ForeColor = oColor;
			// The tag holds the path that double-click and Open will launch; error rows pass null,
			// which leaves them with nothing to open.
			lv.Tag = sFile;
			// The row is added before its message subitem, so SubItems[1] only exists after the
			// SubItems.Add below runs.
			lvStatus.Items.Add( lv );

			if (chkAutoScroll.Checked)
				lv.EnsureVisible();
			
			lv.SubItems.Add( sMessage );
			lvPreviousItem = lv; 
		}
		//*******************************************************************************
		// METHOD:	ReplaceStatus()
		//
		// DESC:	Update the last line of the status list.
		//*******************************************************************************
		private void ReplaceStatus( string sAction, string sMessage, string sFile, Color oColor)
		{
			if (InvokeRequired)
			{
				Invoke( new MethodInvoker( delegate { ReplaceStatus( sAction, sMessage, sFile, oColor ); } ) );
				return;
			}

			// Rewrites the row last added by AddStatus, so AddStatus must have been called first
			// in the same run.
			lvPreviousItem.Text = sAction;
			lvPreviousItem.ForeColor = oColor;
			lvPreviousItem.Tag = sFile;
			lvPreviousItem.SubItems[1].Text = sMessage;
		}
		//*******************************************************************************
		// METHOD:	AddStatus()
		//
		// DESC:	Add a line to the status list in black.
		//*******************************************************************************
		private void AddStatus( string sAction, string sMessage, string sFile)
		{
			AddStatus( sAction, sMessage, sFile, Color.Black );
		}
		//*******************************************************************************
		// METHOD:	EnableGoButton()
		//
		// DESC:	Verifies that source and target folders are selected.
		//*******************************************************************************
		private void EnableGoButton()
		{
			// Only checks that something was entered; whether the folders exist is checked when a
			// run starts.
			if (SourceFolders.Items.Count > 0 && TargetFolder.Text != "")
				btnGo.Enabled = true;
			else
				btnGo.Enabled = false;
		}

		#endregion
		//*******************************************************************************
		// METHOD:	btnAbort_Click()
		//
		// DESC:	Abort the processing thread.
		//*******************************************************************************
		private void btnAbort_Click(object sender, System.EventArgs e)
		{
			btnAbort.Text = "Aborting...";
            btnAbort.Enabled = false;
			
			// Abort raises ThreadAbortException inside StartProcessing, whose catch resets the
			// buttons. The button is only enabled while a run is active.
			oThread.Abort();
		}
		//*******************************************************************************
		// METHOD:	LaunchFile()
		//
		// DESC:	Open a file with its associated application.
		//*******************************************************************************
		private void LaunchFile( string sFile )
		{
			try
			{
				// Opens the path with its associated application; a folder opens in the shell. Any
				// failure is shown in a message box, not logged to the list.
				System.Diagnostics.Process.Start (sFile);
			}
			catch (Exception ex)
			{
				MessageBox.Show (this, "ERROR: " + ex.ToString(), "SmartMover - Error");
			}
		}
		//*******************************************************************************
		// METHOD:	lvStatus_DoubleClick()
		//
		// DESC:	Launch the associated file.
		//*******************************************************************************
		private void lvStatus_DoubleClick(object sender, System.EventArgs e)
		{
			// Rows without a path, such as errors, are ignored.
			if (lvStatus.SelectedItems.Count > 0 && lvStatus.SelectedItems[0].Tag != null)
				LaunchFile( lvStatus.SelectedItems[0].Tag.ToString() );
		}
		//*******************************************************************************
		// METHOD:	contextMenu1_Popup()
		//
		// DESC:	Offer the Open item when a line with a file is selected.
		//*******************************************************************************
		private void contextMenu1_Popup(object sender, System.EventArgs e)
		{
			// The menu is rebuilt on every popup, so it is empty unless the selected row carries a
			// path.
			contextMenu1.MenuItems.Clear();
			if (lvStatus.SelectedItems.Count > 0 && lvStatus.SelectedItems[0].Tag != null)
				contextMenu1.MenuItems.AddRange( new MenuItem [] {menuItem1} );
		}
		//*******************************************************************************
		// METHOD:	ColumnClick()
		//
		// DESC:	Sort the status list by the clicked column.
		//*******************************************************************************
		private void ColumnClick(object o, ColumnClickEventArgs e)
		{	
			// Set the ListViewItemSorter property to a new ListViewItemComparer
			// object. Setting this property immediately sorts the 
			// ListView using the ListViewItemComparer object.
			this.lvStatus.ListViewItemSorter = new ListViewItemComparer(e.Column);
		}
		//*******************************************************************************
		// METHOD:	menuItem1_Click()
		//
		// DESC:	Launch the associated file.
		//*******************************************************************************
		private void menuItem1_Click(object sender, System.EventArgs e)
		{
			// Same check as double-click, so both routes open the same path.
			if (lvStatus.SelectedItems.Count > 0 && lvStatus.SelectedItems[0].Tag != null)
				LaunchFile( lvStatus.SelectedItems[0].Tag.ToString() );
		}
	}
}
