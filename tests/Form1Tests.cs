/*
 * Drives the main window end to end. Each test seeds saved settings under a per-user registry key,
 * opens the form, waits until it is the active window, then works controls looked up by name and
 * checks the caption, the status bar and the log rows. Every test gets its own random temp folder
 * as the root of its source and target trees. The constructor and Dispose both clear the key, and
 * Dispose removes the folder, so no test sees another's state. Anything that must happen while the
 * form's thread is held by a dialog or a run is armed with When or Answer before the click that
 * blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace SmartMover.Tests
{
	/// <summary>
	/// Drives the window as Main() joins it, on a display with a window manager.
	/// </summary>
	public class Form1Tests : IDisposable
	{
		/// <summary>
		/// Key the form's settings live under. It is deleted before and after each test, so the
		/// form starts from its defaults unless Open writes values first.
		/// </summary>
		private const string c_sRegKey = @"Software\Northwind Tools\SmartMover";

		private string sRoot = Path.Combine( Path.GetTempPath(), Path.GetRandomFileName() );
		private Form1 oForm;

		public Form1Tests()
		{
			// Passing false makes a missing key a no-op instead of an exception, so the first test
			// on a clean machine works.
			Registry.CurrentUser.DeleteSubKeyTree( c_sRegKey, false );
			Directory.CreateDirectory( sRoot );
		}

		public void Dispose()
		{
			if (oForm != null)
				oForm.Dispose();
			// The recursive delete clears whatever tree the test or a run left under the root.
			Directory.Delete( sRoot, true );
			Registry.CurrentUser.DeleteSubKeyTree( c_sRegKey, false );
		}

		//*******************************************************************************
		// Helpers
		//*******************************************************************************
		private Form1 Open( params object[] oSettings )
		{
			// Settings come as name/value pairs: even indexes are names and odd ones are values,
			// so Open("Simulate", "False") writes one string value. An odd count indexes past the
			// end and throws.
			RegistryKey rkKey = Registry.CurrentUser.CreateSubKey( c_sRegKey );
			for (int i = 0; i < oSettings.Length; i += 2)
				rkKey.SetValue( (string)oSettings[i], oSettings[i + 1] );
			rkKey.Close();

			// The values are written before the form is created, which Start_RestoresSettings
			// relies on to see them restored.
			oForm = new Form1();
			oForm.Show();
			oForm.Activate();
			// When and Answer tell the main form from a dialog by comparing Form.ActiveForm with
			// oForm, so they need the form active first.
			WaitFor( () => Form.ActiveForm == oForm );
			return oForm;
		}

		private T Find<T>( string sName ) where T : Control
		{
			// Passing true searches nested containers too. [0] takes the first match and throws if
			// no control has that name.
			return (T)oForm.Controls.Find( sName, true )[0];
		}

		private void WaitFor( Func<bool> bDone )
		{
			// The five-minute limit is checked before each pump, so a stuck wait fails with "Timed
			// out" instead of hanging. DoEvents runs queued messages and timer ticks on this
			// thread, which is also the form's thread.
			DateTime dEnd = DateTime.Now.AddMinutes( 5 );
			while (!bDone())
			{
				Assert.True( DateTime.Now < dEnd, "Timed out" );
				Application.DoEvents();
			}
		}

		private string File( string sPath, string sText )
		{
			// Paths are relative to the test root, and parent folders are created as needed. The
			// full path is returned for callers such as chmod.
			sPath = Path.Combine( sRoot, sPath );
			Directory.CreateDirectory( Path.GetDirectoryName( sPath ) );
			System.IO.File.WriteAllText( sPath, sText );
			return sPath;
		}

		// Source folders, target, filter and its mode, Simulate, Auto-scroll, size, GO
		private object[] Settings()
		{
			// Eight values in the order the comment above gives, compared as one object array.
			// Source entries are joined with ';', so "/data/a" and "/data/b" give
			// "/data/a;/data/b".
			return new object[] { String.Join( ";", Find<ListBox>( "SourceFolders" ).Items.Cast<object>() ), Find<TextBox>( "TargetFolder" ).Text,
				Find<TextBox>( "FolderFilter" ).Text, Find<ComboBox>( "cbFilter" ).SelectedIndex, Find<CheckBox>( "chkSimulate" ).Checked,
				Find<CheckBox>( "chkAutoScroll" ).Checked, oForm.ClientSize, Find<Button>( "btnGo" ).Enabled };
		}

		private string Status()
		{
			return Find<StatusBar>( "statusBar1" ).Panels[0].Text;
		}

		// Rows of the log as "Action|Message"
		private string[] Rows()
		{
			// The item's Text is the Action column and SubItems[1] is the Message column.
			return Find<ListView>( "lvStatus" ).Items.Cast<ListViewItem>().Select( lv => lv.Text + "|" + lv.SubItems[1].Text ).ToArray();
		}

		// GO, until the run sets the caption (an earlier run's is cleared first) and gives the buttons back
		private string[] Run( bool bSimulate )
		{
			// Clearing the caption keeps an earlier run's "Done" from ending the wait below at
			// once.
			oForm.Text = "";
			Find<CheckBox>( "chkSimulate" ).Checked = bSimulate;
			Find<Button>( "btnGo" ).PerformClick();
			// "Interrupted" also ends the wait, so a stopped run fails the assertion below rather
			// than timing out.
			WaitFor( () => (oForm.Text.EndsWith( "Done" ) || oForm.Text.EndsWith( "Interrupted" )) && Find<Button>( "btnGo" ).Enabled );
			Assert.Equal( "Smart Mover - Done", oForm.Text );
			return Rows();
		}

		// Source folder "in", target folder "out"
		private Form1 OpenWithFolders( params object[] oSettings )
		{
			// Only the target is created here; tests make "in" through File. The folder pairs go
			// after the caller's pairs, so name/value alignment holds.
			Directory.CreateDirectory( Path.Combine( sRoot, "out" ) );
			return Open( oSettings.Concat( new object[] { "SourceFolders", Path.Combine( sRoot, "in" ), "TargetFolder", Path.Combine( sRoot, "out" ) } ).ToArray() );
		}

		// Acts from the form's own thread once bReady, also while a dialog or a run holds it
		private void When( Func<bool> bReady, Action oAct )
		{
			// A WinForms timer ticks through whatever message loop is pumping: WaitFor's DoEvents,
			// a modal dialog's loop or a running job's. Every 50 ms it polls bReady. It stops
			// before acting, because oAct may itself enter a modal loop that keeps ticks coming
			// and would run it again.
			System.Windows.Forms.Timer oTimer = new System.Windows.Forms.Timer();
			oTimer.Interval = 50;
			oTimer.Tick += delegate
			{
				if (!bReady())
					return;
				oTimer.Stop();
				oAct();
			};
			oTimer.Start();
		}

		// Answers the next window that opens over the form
		private void Answer( Action<Form> oAnswer )
		{
			// Any active window other than the main form counts as the dialog. This must be armed
			// before the click that opens it, because the click returns only after a modal dialog
			// closes.
			When( () => Form.ActiveForm != null && Form.ActiveForm != oForm, () => oAnswer( Form.ActiveForm ) );
		}

		// Picks sPath in Mono's folder browser and presses OK
		private void Browse( string sButton, string sPath )
		{
			Answer( oDialog =>
			{
				TreeView tv = oDialog.Controls.OfType<TreeView>().First();
				TreeNode oNode = tv.Nodes[0];
				while ((string)oNode.Tag != sPath)
				{
					oNode.Expand();
					oNode = oNode.Nodes.Cast<TreeNode>().First( n => (string)n.Tag == "MyComputer://" || (sPath + "/").StartsWith( ((string)n.Tag).TrimEnd( '/' ) + "/" ) );
				}
				tv.SelectedNode = oNode;
				oDialog.Controls.OfType<Button>().First( b => b.Text == "OK" ).PerformClick();
			} );
			// The click comes after Answer is armed; it returns once the dialog has been answered.
			Find<Button>( sButton ).PerformClick();
		}

		private void Raise( object oControl, string sMethod, EventArgs e )
		{
			// Calls a protected On... method by reflection, raising the event as user input would.
			// A wrong name makes GetMethod return null, and the Invoke then throws.
			oControl.GetType().GetMethod( sMethod, BindingFlags.Instance | BindingFlags.NonPublic ).Invoke( oControl, new object[] { e } );
		}

		//*******************************************************************************
		// Settings
		//*******************************************************************************
		[Fact]
		public void Start_RestoresSettings()
		{
			// The "x" and blank entries are absent from the value expected below, so the form
			// keeps only the other two source entries. FilterMode 1 shows up as the combo's
			// SelectedIndex.
			Open( "SourceFolders", @"C:\In;x; ;/data/b", "TargetFolder", "/data/out", "FolderFilter", "show",
				"FilterMode", 1, "Simulate", "False", "AutoScroll", "True",
				"MainWindowWidth", 700, "MainWindowHeight", 300, "LocationX", 20, "LocationY", 30,
				"Column1Width", 90, "Column2Width", 200, "WindowState", "Normal" );

			Assert.Equal( "Smart Mover - Ready", oForm.Text );
			Assert.Equal( "Ready", Status() );
			// The last element is true because a source and a target are both set, which enables
			// GO.
			Assert.Equal( new object[] { @"C:\In;/data/b", "/data/out", "show", 1, false, true, new System.Drawing.Size( 700, 300 ), true }, Settings() );
			Assert.Equal( new[] { 90, 200 }, Find<ListView>( "lvStatus" ).Columns.Cast<ColumnHeader>().Select( c => c.Width ) );
		}

		[Fact]
		public void Close_SavesSettings()
		{
			Open();
			// Defaults: no folders, filter mode 0, Simulate on, Auto-scroll off, and GO disabled.
			Assert.Equal( new object[] { "", "", "", 0, true, false, oForm.ClientSize, false }, Settings() );

			Find<ListBox>( "SourceFolders" ).Items.AddRange( new object[] { "/data/a", "/data/b" } );
			Find<TextBox>( "TargetFolder" ).Text = "/data/out";
			Find<TextBox>( "FolderFilter" ).Text = "news";
			Find<ComboBox>( "cbFilter" ).SelectedIndex = 1;
			Find<CheckBox>( "chkSimulate" ).Checked = false;
			Find<CheckBox>( "chkAutoScroll" ).Checked = true;
			oForm.ClientSize = new System.Drawing.Size( 640, 280 );
			// Closing saves the settings; the second Open builds a new form that reads them back
			// from the same key.
			oForm.Close();

			Open();
			Assert.Equal( new object[] { "/data/a;/data/b", "/data/out", "news", 1, false, true, new System.Drawing.Size( 640, 280 ), true }, Settings() );
		}

		//*******************************************************************************
		// Folders
		//*******************************************************************************
		[Fact]
		public void FolderButtons_AddAndChooseFolders()
		{
			string sIn = Directory.CreateDirectory( Path.Combine( sRoot, "in" ) ).FullName;
			string sOut = Directory.CreateDirectory( Path.Combine( sRoot, "out" ) ).FullName;
			Open();

			// GO stays disabled with only a source set, and becomes enabled once a target is
			// chosen.
			Browse( "btnSourceFolders", sIn );
			Assert.Equal( new object[] { sIn }, Find<ListBox>( "SourceFolders" ).Items.Cast<object>() );
			Assert.False( Find<Button>( "btnGo" ).Enabled );

			Browse( "btnTargetFolder", sOut );
			Assert.Equal( sOut, Find<TextBox>( "TargetFolder" ).Text );
			Assert.True( Find<Button>( "btnGo" ).Enabled );
		}

		[Fact]
		public void RemoveFolder_RemovesSelectedEntry()
		{
			Open( "SourceFolders", "/data/a;/data/b", "TargetFolder", "/data/out" );
			ListBox lbSources = Find<ListBox>( "SourceFolders" );

			// GO stays enabled while at least one source remains, and turns off once the list is
			// empty.
			lbSources.SelectedIndex = 0;
			Find<Button>( "btnRemoveFolder" ).PerformClick();
			Assert.Equal( new object[] { "/data/b" }, lbSources.Items.Cast<object>() );
			Assert.True( Find<Button>( "btnGo" ).Enabled );

			lbSources.SelectedIndex = 0;
			Find<Button>( "btnRemoveFolder" ).PerformClick();
			Assert.Empty( lbSources.Items );
			Assert.False( Find<Button>( "btnGo" ).Enabled );
		}

		//*******************************************************************************
		// Runs
		//*******************************************************************************
		[Fact]
		public void MoveRun_MovesRenamesAndDeletesDuplicates()
		{
			string sIn = Path.Combine( sRoot, "in" ), sOut = Path.Combine( sRoot, "out" );
			File( "in/show/dup.mpg", "same" );
			File( "in/show/conf.mpg", "diff1" );
			File( "in/a.txt", "a" );
			File( "in/other/b.txt", "bb" );
			File( "out/show/dup.mpg", "same" );
			File( "out/show/conf.mpg", "diff2" );
			OpenWithFolders();

			// Both lists are sorted, so only the set of rows is checked, not their order. dup.mpg
			// has equal content in both places and is deleted (4 B). conf.mpg differs and lands as
			// conf.1.mpg. a.txt and b.txt move as 1 + 2 = 3 B. Only "other" is created, because
			// out/show already exists.
			string[] sRows = Run( false );

			Assert.Equal( new[] {
				"Move|Moved '" + sIn + "/a.txt' to '" + sOut + "/a.txt' (1 B)",
				"Create|Created directory '" + sOut + "/other'",
				"Move|Moved '" + sIn + "/other/b.txt' to '" + sOut + "/other/b.txt' (2 B)",
				"Rename|Renamed '" + sIn + "/show/conf.mpg' as '" + sOut + "/show/conf.1.mpg'",
				"Delete|Deleted '" + sIn + "/show/dup.mpg' because it already existed (4 B)" }.OrderBy( s => s ), sRows.OrderBy( s => s ) );
			Assert.Equal( "Done - 2 files moved (3 B), 1 file renamed, 1 file deleted (4 B), 1 directory created, 0 directory skipped, 0 error", Status() );
			Assert.Equal( "diff1", System.IO.File.ReadAllText( sOut + "/show/conf.1.mpg" ) );
			Assert.Equal( "bb", System.IO.File.ReadAllText( sOut + "/other/b.txt" ) );
			Assert.False( Directory.Exists( sIn + "/show" ) || Directory.Exists( sIn + "/other" ) );
			Assert.True( Find<Button>( "btnGo" ).Enabled && Find<Button>( "btnSourceFolders" ).Enabled );
			Assert.False( Find<Button>( "btnAbort" ).Enabled );

			// A source folder that ends with a separator, as a drive root does
			File( "in/sub/c.txt", "c" );
			// A trailing separator must still map sub/c.txt to out/sub/c.txt.
			Find<ListBox>( "SourceFolders" ).Items[0] = sIn + Path.DirectorySeparatorChar;
			Run( false );
			Assert.Equal( "c", System.IO.File.ReadAllText( sOut + "/sub/c.txt" ) );
		}

		[Fact]
		public void SimulateRun_GivesTheRowsOfAMoveRunOfALargeTree()
		{
			// Fifteen folders d0..d14 hold 1500 one-byte files: 1500 B / 1024 gives 1.46 KB. Only
			// 14 folders are created, because out/d0 exists already.
			for (int i = 0; i < 1500; i++)
				File( "in/d" + i % 15 + "/f" + i + ".txt", "x" );
			File( "in/d0/dup.txt", "x" );
			File( "out/d0/dup.txt", "x" );
			OpenWithFolders();

			string[] sRows = Run( true );
			string sStatus = Status();
			// Simulate leaves every source file in place and creates nothing beyond the existing
			// out/d0.
			Assert.Equal( 1500, Directory.GetFiles( sRoot + "/in", "f*", SearchOption.AllDirectories ).Length );
			Assert.Single( Directory.GetDirectories( sRoot + "/out" ) );

			// The real run must log the same rows and status as the simulation did. It leaves 1501
			// files: 1500 moved plus the existing dup.txt, whose source copy is deleted.
			Assert.Equal( sRows, Run( false ) );
			Assert.Equal( sStatus, Status() );
			Assert.Equal( "Done - 1500 files moved (1.46 KB), 0 file renamed, 1 file deleted (1 B), 14 directories created, 0 directory skipped, 0 error", sStatus );
			Assert.Equal( 1501, Directory.GetFiles( sRoot + "/out", "*", SearchOption.AllDirectories ).Length );
		}

		[Fact]
		public void Run_WithComputeCRCOff_TakesSameSizeAsDuplicate()
		{
			File( "in/conf.mpg", "diff1" );
			File( "out/conf.mpg", "diff2" );
			// Both files are 5 bytes with different content. With ComputeCRC off, equal size alone
			// counts as a duplicate, so the file is deleted.
			OpenWithFolders( "ComputeCRC", "False" );

			Assert.StartsWith( "Delete|", Run( true ).Single() );
		}

		//*******************************************************************************
		// Folder filter, and the target folder inside a source
		//*******************************************************************************
		[Fact]
		public void FolderFilter_SkipsSubfoldersOutsideIt()
		{
			foreach (string sFolder in new[] { "Show_A", "news", "other", "misc" })
				File( "in/" + sFolder + "/f.txt", "x" );
			File( "in/out/f.txt", "x" );
			// "show" matches "Show_A" and "NEWS" matches "news", so entries match as
			// case-insensitive substrings. Both ';' and ',' separate them.
			Open( "SourceFolders", Path.Combine( sRoot, "in" ), "TargetFolder", Path.Combine( sRoot, "in/out" ), "FolderFilter", "show;NEWS,zzz" );

			// Takes the last path element of each message after stripping its closing quote.
			string[] Folders( string[] sRows, string sAction ) => sRows.Where( s => s.StartsWith( sAction ) ).Select( s => Path.GetFileName( s.TrimEnd( '\'' ) ) ).OrderBy( s => s ).ToArray();

			string[] sRun = Run( true );
			Assert.Equal( new[] { "news", "Show_A" }, Folders( sRun, "Create|" ) );
			Assert.Equal( new[] { "misc", "other", "out" }, Folders( sRun, "Skip|" ) );

			// Mode 1 inverts the filter. In both modes "out" is skipped, because it is the target
			// sitting inside the source.
			Find<ComboBox>( "cbFilter" ).SelectedIndex = 1;
			sRun = Run( true );
			Assert.Equal( new[] { "misc", "other" }, Folders( sRun, "Create|" ) );
			Assert.Equal( new[] { "news", "out", "Show_A" }, Folders( sRun, "Skip|" ) );
		}

		//*******************************************************************************
		// Bad folders
		//*******************************************************************************
		[Fact]
		public void BadFolders_GiveErrorRows()
		{
			File( "in/a.txt", "a" );
			Open( "SourceFolders", Path.Combine( sRoot, "in" ), "TargetFolder", Path.Combine( sRoot, "missing" ) );
			// A missing target ends the run with a single error row.
			Assert.Equal( new[] { "ERROR|The target directory '" + sRoot + "/missing' is invalid!" }, Run( true ) );
			Assert.EndsWith( "1 error", Status() );

			Find<TextBox>( "TargetFolder" ).Text = sRoot;
			Find<ListBox>( "SourceFolders" ).Items.Add( Path.Combine( sRoot, "gone" ) );
			string[] sRows = Run( true );
			// The bad source's error comes after the good source's move row, and the row is
			// painted red.
			Assert.Equal( "ERROR|The source directory '" + sRoot + "/gone' is invalid!", sRows[1] );
			Assert.StartsWith( "Move|", sRows[0] );
			Assert.Equal( System.Drawing.Color.Red, Find<ListView>( "lvStatus" ).Items[1].ForeColor );
		}

		//*******************************************************************************
		// Abort
		//*******************************************************************************
		[Fact]
		public void Abort_StopsTheRun()
		{
			for (int i = 0; i < 2000; i++)
				File( "in/d" + i % 10 + "/f" + i + ".txt", "x" );
			OpenWithFolders();
			ListView lvStatus = Find<ListView>( "lvStatus" );
			// Armed before GO, this clicks Abort from the timer once more than 10 rows exist,
			// while the run holds the form's thread.
			When( () => lvStatus.Items.Count > 10, Find<Button>( "btnAbort" ).PerformClick );

			Find<Button>( "btnGo" ).PerformClick();
			WaitFor( () => oForm.Text == "Smart Mover - Interrupted" && Find<Button>( "btnGo" ).Enabled );
			Assert.StartsWith( "Processing aborted by the user", Status() );
			Assert.InRange( lvStatus.Items.Count, 11, 1999 );
			Assert.Equal( "Abort", Find<Button>( "btnAbort" ).Text );
		}

		//*******************************************************************************
		// Auto-scroll
		//*******************************************************************************
		[Fact]
		public void AutoScroll_KeepsTheLastRowInView()
		{
			for (int i = 0; i < 40; i++)
				File( "in/f" + i + ".txt", "x" );
			OpenWithFolders();
			ListView lvStatus = Find<ListView>( "lvStatus" );

			Run( true );
			// Row 40 stays out of view with auto-scroll off. This depends on the list showing
			// fewer than 40 rows at the form's default size.
			Assert.False( lvStatus.ClientRectangle.IntersectsWith( lvStatus.Items[39].Bounds ) );

			Find<CheckBox>( "chkAutoScroll" ).Checked = true;
			Run( true );
			Assert.True( lvStatus.ClientRectangle.IntersectsWith( lvStatus.Items[39].Bounds ) );
		}

		//*******************************************************************************
		// Open a logged file
		//*******************************************************************************
		[Fact]
		public void OpenFile_RunsAnExecutableAndRefusesDataFiles()
		{
			string sMark = Path.Combine( sRoot, "ran" );
			// The script touches a marker file. Once chmod makes it executable, a double-click on
			// its log row must run it.
			string sScript = File( "in/run.sh", "#!/bin/sh\ntouch '" + sMark + "'\n" );
			File( "in/data.zzq", "x" );
			System.Diagnostics.Process.Start( "chmod", "+x " + sScript ).WaitForExit();
			OpenWithFolders();
			Find<ListBox>( "SourceFolders" ).Items.Add( Path.Combine( sRoot, "gone" ) );
			Run( false );
			ListView lvStatus = Find<ListView>( "lvStatus" );

			lvStatus.Items.Cast<ListViewItem>().First( lv => lv.Text == "ERROR" ).Selected = true;
			// Error rows get an empty context menu.
			Raise( lvStatus.ContextMenu, "OnPopup", EventArgs.Empty );
			Assert.Empty( lvStatus.ContextMenu.MenuItems );
			ListViewItem lvScript = lvStatus.Items.Cast<ListViewItem>().First( lv => lv.SubItems[1].Text.Contains( "run.sh" ) );

			lvScript.Selected = true;
			Raise( lvStatus, "OnDoubleClick", EventArgs.Empty );
			WaitFor( () => System.IO.File.Exists( sMark ) );

			lvStatus.Items.Cast<ListViewItem>().First( lv => lv.SubItems[1].Text.Contains( "data.zzq" ) ).Selected = true;
			Raise( lvStatus.ContextMenu, "OnPopup", EventArgs.Empty );
			string sTitle = null;
			// The error box is modal, so Answer reads its title and closes it.
			Answer( oBox => { sTitle = oBox.Text; oBox.Close(); } );
			lvStatus.ContextMenu.MenuItems[0].PerformClick();
			Assert.Equal( "SmartMover - Error", sTitle );
		}

		//*******************************************************************************
		// Sort the log
		//*******************************************************************************
		[Fact]
		public void ColumnClick_SortsTheLogByThatColumn()
		{
			File( "in/a/c.txt", "x" );
			OpenWithFolders();
			Find<ListBox>( "SourceFolders" ).Items.Add( Path.Combine( sRoot, "gone" ) );
			ListView lvStatus = Find<ListView>( "lvStatus" );
			Run( true );

			// Column 0 compares actions: "Create" < "ERROR" < "Move". Column 1 compares messages:
			// "Created…" < "Moved…" < "The source…", which moves ERROR to the end.
			Raise( lvStatus, "OnColumnClick", new ColumnClickEventArgs( 0 ) );
			Assert.Equal( new[] { "Create", "ERROR", "Move" }, lvStatus.Items.Cast<ListViewItem>().Select( lv => lv.Text ) );
			Raise( lvStatus, "OnColumnClick", new ColumnClickEventArgs( 1 ) );
			Assert.Equal( new[] { "Create", "Move", "ERROR" }, lvStatus.Items.Cast<ListViewItem>().Select( lv => lv.Text ) );

			Run( true );
			// A new run clears the sorter.
			Assert.Null( lvStatus.ListViewItemSorter );
		}

		//*******************************************************************************
		// Status bar
		//*******************************************************************************
		[Fact]
		public void StatusBar_ShowsCountsAndSizes()
		{
			// 1572864 B plus two 1-byte files shows as 1.5 MB moved. dup.txt matches at 1536 B and
			// is deleted as 1.5 KB. c.txt sizes differ (2 vs 1), so it is renamed. Folders t and u
			// are created, while s already exists.
			File( "in/big.bin", new string( 'x', 3 * 1024 * 1024 / 2 ) );
			File( "in/s/dup.txt", new string( 'x', 1536 ) );
			File( "out/s/dup.txt", new string( 'x', 1536 ) );
			File( "in/s/c.txt", "xx" );
			File( "out/s/c.txt", "x" );
			File( "in/t/f.txt", "x" );
			File( "in/u/f.txt", "x" );
			OpenWithFolders();

			Run( true );
			Assert.Equal( "Done - 3 files moved (1.5 MB), 1 file renamed, 1 file deleted (1.5 KB), 2 directories created, 0 directory skipped, 0 error", Status() );
		}
	}
}
