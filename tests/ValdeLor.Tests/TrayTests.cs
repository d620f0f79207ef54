/*
 * Drives the tray program's menu actions and start-up steps. Office.OnDialog answers the modal
 * forms each action opens, and Office.Shown records the message-box titles shown. The static
 * fields set up the test environment when the class is first used: the program folder with its
 * licence and help paths, the directory the update and help downloads are served from, and an
 * xdg-open script first on PATH that writes down the file it is asked to open. RefuseLicence,
 * CheckUpdate, ViewHelp and RunLoop each wrap one action and return or leave what the tests
 * assert.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;
using ValdeLor;

namespace ValdeLor.Tests
{
	public class TrayTests
	{
		// The program's folder: under the tests, the test host's (in the SDK), not the output folder.
		private static readonly string Program = StaticSystem.GetCWD();
		private static readonly string LicenceFile = Path.Combine(Program, "licence.dat");
		private static readonly string Pdf = Path.Combine(Program, "ELTETRO_man.pdf");
		// The site stand-in's files, served at http://www.fabrikam.example/Files/.
		private static readonly string Site = FindSite();
		// The desktop's opener: a script first on PATH that records the file handed to it.
		private static readonly string Opened = MakeOpener();

		private static string FindSite()
		{
			string d = AppDomain.CurrentDomain.BaseDirectory;
			// Climbs parent directories from the test binaries until one holds a stubs folder;
			// trimming the trailing slash keeps GetDirectoryName from returning the same directory
			// again.
			while (!Directory.Exists(Path.Combine(d, "stubs")))
				d = Path.GetDirectoryName(d.TrimEnd('/'));
			return Path.Combine(d, "stubs", "website", "Files");
		}

		private static string MakeOpener()
		{
			// The process ID in the directory name keeps separate test processes apart.
			string bin = Path.Combine(Path.GetTempPath(), "valdelor-opener-" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(bin);
			// The script writes its first argument to a file named opened in the same directory;
			// ViewHelp reads that file back.
			File.WriteAllText(Path.Combine(bin, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + bin + "/opened'\n");
			// The script must be executable before a PATH lookup will run it.
			Process.Start("chmod", "+x " + bin + "/xdg-open").WaitForExit();
			// Prepending with a colon puts this directory ahead of every other PATH entry, so any
			// xdg-open the system has is never reached.
			Environment.SetEnvironmentVariable("PATH", bin + ":" + Environment.GetEnvironmentVariable("PATH"));
			return Path.Combine(bin, "opened");
		}

		private static T Find<T>(Form f, string name) where T : Control
		{
			// The search reaches nested controls, and [0] throws when no control has the name.
			return (T)f.Controls.Find(name, true)[0];
		}

		// Types a made-up code into the licence dialog and presses OK, then Cancel once it is refused.
		// A click that may show a message box is posted, so the answerer's tick has returned by then.
		private static void RefuseLicence()
		{
			File.Delete(LicenceFile);
			// step 0 fills in the fields and posts OK; step 1 presses Cancel; after that the
			// handler answers nothing more.
			int step = 0;
			Office.OnDialog = f =>
			{
				// Returning false leaves a form unanswered for now: any form that is not the
				// licence dialog, the second visit before the refusal is recorded, and every visit
				// after Cancel.
				if (!(f is Licence) || (step == 1 && !Office.Shown.Contains("Registration failed")) || step == 2)
					return false;
				if (step++ == 0)
				{
					Find<TextBox>(f, "tbSerial").Text = "SN-0001";
					Find<TextBox>(f, "tbCode").Text = "1234567890123456";
					f.BeginInvoke((Action)Find<Button>(f, "btnOK").PerformClick);
				}
				else
					Find<Button>(f, "btnCancel").PerformClick();
				return true;
			};
		}

		[Fact]
		public void StartRefusesAMadeUpCodeAndCancelEndsTheProgram()
		{
			Office.Start();
			RefuseLicence();
			// After Cancel, start-up reports failure, shows only the refusal and writes no licence
			// file.
			Assert.False(ELTETROForm.DoFirstLoadProcedures());
			Assert.Equal(new[] { "Registration failed" }, Office.Shown);
			Assert.False(File.Exists(LicenceFile));
		}

		[Fact]
		public void AStoredCodeCountsOnlyWhenTheServiceConfirmsIt()
		{
			File.Delete(LicenceFile);
			// No file means not registered.
			Assert.False(new Licence().IsRegistered());
			File.WriteAllLines(LicenceFile, new[] { "SN-0001", "1234567890123456" });
			try
			{
				Licence l = new Licence();
				Assert.False(l.IsRegistered());
				// A file holding a serial and a code is still refused, and all three code fields
				// end up empty, so their concatenation is "".
				Assert.Equal("", l.serialCode + l.regCode + l.IntCode);
			}
			finally
			{
				File.Delete(LicenceFile);
			}
		}

		[Fact]
		public void StatusShowsTheLastPass()
		{
			Office.Start();
			ELTETROForm.LoadConfiguration();
			// The shown time has whole seconds only, so the lower bound is set a second early to
			// allow for the dropped fraction.
			DateTime before = DateTime.Now.AddSeconds(-1);
			ELTETROForm.DoSynchronise(null, EventArgs.Empty);
			string[] shown = null;
			// The handler is set after the pass, so only the status form opened by ShowStatus is
			// answered; it reads the three labels and closes the form.
			Office.OnDialog = f =>
			{
				if (!(f is Status))
					return false;
				shown = new[] { "lblLSTime", "lblLSLength", "lblLSResult" }.Select(n => Find<Label>(f, n).Text).ToArray();
				Find<Button>(f, "btnClose").PerformClick();
				return true;
			};
			ELTETROForm.ShowStatus(null, EventArgs.Empty);

			Assert.InRange(DateTime.ParseExact(shown[0], "dd MMM yyyy HH:mm:ss", null), before, DateTime.Now);
			// The pass must show as under ten seconds, in the form 00:00:0d.
			Assert.Matches(@"^00:00:0\d$", shown[1]);
			Assert.Equal("Successful", shown[2]);
		}

		// Check for updates with the site offering the given version (null: no version.txt);
		// presses Update now when offered, else Close. Returns the result shown.
		private static string CheckUpdate(string latest)
		{
			string file = Path.Combine(Site, "version.txt");
			// The served content is kept so the finally block can restore it even when the check
			// throws or the file was deleted.
			string served = File.ReadAllText(file);
			string result = null;
			Office.OnDialog = f =>
			{
				// result is read once; later forms, or any form that is not the update dialog, are
				// left alone.
				if (!(f is Update) || result != null)
					return false;
				result = Find<Label>(f, "lblResult").Text;
				Button update = Find<Button>(f, "btnUpdate");
				// Update now is pressed only when the dialog enabled it, else Close.
				f.BeginInvoke((Action)(update.Enabled ? update : Find<Button>(f, "btnClose")).PerformClick);
				return true;
			};
			try
			{
				if (latest == null)
					File.Delete(file);
				else
					File.WriteAllText(file, latest);
				ELTETROForm.CheckUpdate(null, EventArgs.Empty);
			}
			finally
			{
				File.WriteAllText(file, served);
			}
			return result;
		}

		[Fact]
		public void CheckForUpdatesSaysWhenThereIsNoNewerVersionOrNoSite()
		{
			Office.Start();
			// Offering the program's own version gives the latest-version result, and a missing
			// version.txt gives the unreachable result; neither closes the program or shows a
			// message box.
			Assert.Equal("This is the latest version.", CheckUpdate(ELTETROForm.Version));
			Assert.Equal("Unable to reach the Fabrikam web site. Cannot check for updates.", CheckUpdate(null));
			Assert.False(ELTETROForm.IsClosing);
			Assert.Empty(Office.Shown);
		}

		[Fact]
		public void ANewerVersionIsDownloadedAndStartedAndTheProgramCloses()
		{
			Office.Start();
			string setup = Path.Combine(Path.GetTempPath(), "ELTETROSetup.exe");
			File.Delete(setup);
			// Offering 1.16 downloads the setup into the temp folder byte for byte, closes the
			// program and removes the tray icon.
			Assert.Equal("A newer version is available.", CheckUpdate("1.16"));
			Assert.Equal(File.ReadAllBytes(Path.Combine(Site, "ELTETROSetup.exe")), File.ReadAllBytes(setup));
			Assert.True(ELTETROForm.IsClosing);
			Assert.Null(ELTETROForm.ELTETROIcon);
			Assert.Empty(Office.Shown);
			// The program ends here; the quit that Application.Exit posted is taken, or it would
			// end the next test's first dialog at once.
			Application.DoEvents();
		}

		// View Help File; returns the file handed to the opener, if any within a few seconds.
		private static string ViewHelp()
		{
			// The old record is deleted first, so a stale path is never read back.
			File.Delete(Opened);
			ELTETROForm.ViewHelp(null, EventArgs.Empty);
			// Polls up to 30 times at 100 ms, about three seconds, for the opener to run.
			for (int i = 0; i < 30 && !File.Exists(Opened); i++)
				Thread.Sleep(100);
			// Trim removes the newline that echo adds.
			return File.Exists(Opened) ? File.ReadAllText(Opened).Trim() : null;
		}

		[Fact]
		public void ViewHelpOpensThePdfFetchingItWhenMissing()
		{
			Office.Start();
			try
			{
				File.Copy(Path.Combine(Site, "ELTETRO_man.pdf"), Pdf, true);
				// A help file already present is opened without any message box.
				Assert.Equal(Pdf, ViewHelp());
				Assert.Empty(Office.Shown);

				File.Delete(Pdf);
				// Yes answers the not-found prompt; the file is then fetched, opened, and found
				// equal to the served copy.
				Office.Answers.Enqueue(DialogResult.Yes);
				Assert.Equal(Pdf, ViewHelp());
				Assert.Equal(new[] { "Help file not found" }, Office.Shown);
				Assert.Equal(File.ReadAllBytes(Path.Combine(Site, "ELTETRO_man.pdf")), File.ReadAllBytes(Pdf));
			}
			finally
			{
				File.Delete(Pdf);
			}
		}

		[Fact]
		public void ADeclinedOrFailedHelpDownloadOpensNothing()
		{
			Office.Start();
			File.Delete(Pdf);
			string served = Path.Combine(Site, "ELTETRO_man.pdf");
			File.Delete(Opened);
			// No declines the first download, so nothing is fetched or opened.
			Office.Answers.Enqueue(DialogResult.No);
			ELTETROForm.ViewHelp(null, EventArgs.Empty);
			// The served file is moved away so the second, accepted download fails and shows
			// Download failed.
			File.Move(served, served + ".away");
			try
			{
				Office.Answers.Enqueue(DialogResult.Yes);
				ELTETROForm.ViewHelp(null, EventArgs.Empty);
			}
			finally
			{
				File.Move(served + ".away", served);
			}
			Assert.Equal(new[] { "Help file not found", "Help file not found", "Download failed" }, Office.Shown);
			Assert.False(File.Exists(Pdf));
			// The pause gives a late opener time to run before checking that nothing was opened.
			Thread.Sleep(500);
			Assert.False(File.Exists(Opened));
		}

		// Runs the timed loop, closing the program as the Close item does once the first pass is
		// done. Returns the countdown that pass left and how long after the start it ended.
		private static long[] RunLoop()
		{
			long[] got = null;
			Stopwatch sw = Stopwatch.StartNew();
			System.Windows.Forms.Timer t = new System.Windows.Forms.Timer();
			// The timer ticks every 100 ms on the message loop that ReadyToRoll runs, which
			// returns only once CloseUp has closed the program.
			t.Interval = 100;
			t.Tick += (s, e) =>
			{
				// Ticks while countdown is 1 or less do nothing; the first tick that sees a larger
				// value records it with the elapsed milliseconds, and then the program is closed.
				if (got != null || ELTETROForm.countdown <= 1)
					return;
				got = new long[] { ELTETROForm.countdown, sw.ElapsedMilliseconds };
				ELTETROForm.CloseUp(null, EventArgs.Empty);
			};
			t.Start();
			ELTETROForm.ReadyToRoll();
			t.Dispose();
			Assert.True(ELTETROForm.IsClosing);
			// Closing also clears the list of folders to sync.
			Assert.Null(ELTETROForm.arrFoldersToSync);
			return got;
		}

		[Fact]
		public void TheTimedLoopSyncsAfterASecondThenEverySyncEveryOrSoonerAfterAFailure()
		{
			Office.Start();
			ELTETROForm.SetRegValue("SyncEvery", "5");
			ELTETROForm.LoadConfiguration();
			long[] got = RunLoop();
			// SyncEvery 5 leaves a countdown of 300, and the first pass ends between 1 and 1.9
			// seconds after the start.
			Assert.Equal(300, got[0]);
			Assert.InRange(got[1], 1000, 1900);
			// That first pass also adds exactly one Users row for this machine's user.
			Assert.Equal("1", Office.Single("SELECT COUNT(*) FROM Users WHERE User = ?", Office.Me));

			// Without a database the pass fails, leaves the shorter countdown of 30 and does not
			// set quickSync.
			Office.Start(withDatabase: false);
			ELTETROForm.LoadConfiguration();
			Assert.Equal(30, RunLoop()[0]);
			Assert.False(ELTETROForm.quickSync);
		}

		[Fact]
		public void TheLogTakesTheLinesAtOrUnderTheChosenLevel()
		{
			Office.Start();
			string log = Path.Combine(Office.Root, "valdelor.log");
			ELTETROForm.SetRegValue("WriteLog", "Y");
			ELTETROForm.SetRegValue("LogPath", log);
			ELTETROForm.SetRegValue("LogLevel", "1");
			RefuseLicence();
			ELTETROForm.DoFirstLoadProcedures();
			ELTETROForm.LoadConfiguration();
			ELTETROForm.DoSynchronise(null, EventArgs.Empty);

			// Substring(22) drops each line's fixed-width prefix; at level 1 only the two SUMMARY
			// lines are written, despite the licence refusal and the sync pass in between.
			Assert.Equal(new[] { " SUMMARY: CW Outlook Share starting...", " SUMMARY: Update complete." },
				File.ReadAllLines(log).Select(l => l.Substring(22)));
		}
	}
}
