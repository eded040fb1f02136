/*
 * Exercises process shutdown, named-pipe messaging, configuration persistence, translation and
 * logging. Each test works inside its own temporary directory, which the constructor creates and
 * Dispose deletes. The shutdown test starts two renamed copies of /bin/sleep and listens on pipes
 * tied to them. It then invokes the DMSShutDown program's entry point by reflection and checks
 * both the messages received and the order the log records them in. The pipe test expects
 * WaitForMessage to ignore anything that arrived before the wait began. Other tests read files
 * shipped beside the test assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using dmslib;
using Xunit;

namespace dmslib.Tests
{
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own GUID-named folder
        /// and parallel tests never share files.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "coretests_" + Guid.NewGuid().ToString("N"));

        public CoreTests() { Directory.CreateDirectory(dir); }
        /// <summary>
        /// Deletion errors are swallowed so that a file still held open cannot fail a test that
        /// otherwise passed.
        /// </summary>
        public void Dispose() { try { Directory.Delete(dir, true); } catch { } }

        // A stand-in process with the given name (a copy of sleep) that stays up until killed.
        Process StartNamedProcess(string name)
        {
            string exe = Path.Combine(dir, name);
            // On Linux the process name comes from the executable's file name, so the copy is
            // found by name. File.Copy throws if the name already exists in dir, so each name can
            // be started only once per test.
            File.Copy("/bin/sleep", exe);
            // The argument 30 limits the process to thirty seconds, so a copy that is never killed
            // still ends on its own.
            Process p = Process.Start(new ProcessStartInfo(exe, "30") { UseShellExecute = false });
            // The wait's result is ignored: after 5000 ms the process is returned whether or not
            // its name is visible yet.
            SpinWait.SpinUntil(() => Process.GetProcessesByName(name).Length > 0, 5000); // known by its name once exec is done
            return p;
        }

        [Fact]
        public void DMSShutDown_SendsCloseToDataReaderAndShutDownToDMS()
        {
            Process dms = StartNamedProcess("DMS"), reader = StartNamedProcess(Globals.serverProcessName);
            var received = new List<string>();
            NamedPipes dmsPipe = new NamedPipes(), readerPipe = new NamedPipes();
            // Each handler records the message with a prefix naming its pipe, then kills the
            // matching process. The lock is needed because the two pipes raise their events on
            // their own threads.
            dmsPipe.PipeMessage += m => { lock (received) received.Add("DMS:" + m); dms.Kill(); };
            readerPipe.PipeMessage += m => { lock (received) received.Add("DR:" + m); reader.Kill(); };
            dmsPipe.Listen("DMS", 1);
            // The reader's pipe is named after its process ID, while the other pipe uses the fixed
            // name DMS.
            readerPipe.Listen(reader.Id.ToString(), 1);
            // The current directory is process-wide state, so it is saved here and restored in
            // finally; otherwise later tests would run in a deleted folder.
            string cwd = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = dir; // the log goes under Constants.DMS_MAIN_FOLDER, relative here
                // Main is looked up as static and non-public, the accessibility a C# Main gets
                // with no modifier. If either flag does not match, GetMethod returns null and
                // Invoke throws.
                MethodInfo main = Assembly.Load("DMSShutDown").GetType("DMSShutDown.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
                main.Invoke(null, new object[] { new string[0] });
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
                // Kills whichever copy no handler killed, so a message that never arrives leaves
                // no process running.
                foreach (Process p in new[] { dms, reader }) if (!p.HasExited) p.Kill();
            }
            // Two pipes deliver in no fixed order; the log shows the order of sending.
            Assert.Equal(new[] { "DMS:" + Constants.NP_SHUT_DOWN_DMS, "DR:" + Constants.NP_CLOSEWINDOW }, received.OrderBy(m => m));
            // The search is recursive because the log lands in a subfolder below dir. Single fails
            // if no log or more than one log was written.
            string log = Directory.GetFiles(dir, "DMSShutDown_*.log", SearchOption.AllDirectories).Select(File.ReadAllText).Single();
            int close = log.IndexOf("Sending 'Close' command to Data Reader"), shutDown = log.IndexOf("Sending 'Schut down' to DMS");
            // close >= 0 rules out a missing Close line. A missing shut-down line gives -1, which
            // makes close < shutDown fail.
            Assert.True(close >= 0 && close < shutDown);
        }

        [Fact]
        public void NamedPipes_WaitIsMetOnlyByNewMessage_AndReportsSendErrors()
        {
            // An eight-character random suffix keeps the pipe name unique across concurrent runs.
            string name = "core_" + Guid.NewGuid().ToString("N").Substring(0, 8);
            NamedPipes server = new NamedPipes();
            var events = new List<string>();
            server.PipeMessage += m => { lock (events) events.Add(m); };
            server.Listen(name, 2);
            NamedPipes client = new NamedPipes();
            client.Send(Constants.NP_JOBIDENTIFIER + "20250101_000000", name, 2000);
            // Waiting here ensures the first identifier has already been delivered before
            // WaitForMessage starts.
            Assert.True(SpinWait.SpinUntil(() => { lock (events) return events.Count == 1; }, 3000));
            // The identifier that already arrived must not satisfy a wait begun afterwards. The
            // 100 ms timeout keeps this negative case short.
            Assert.False(server.WaitForMessage(Constants.NP_JOBIDENTIFIER, 100));

            // The sender starts 200 ms late so that the wait below is already running. The status
            // message sent first checks that a different prefix does not end the wait.
            new Thread(() =>
            {
                Thread.Sleep(200);
                client.Send(Constants.NP_STATUS + "Work", name, 2000);
                client.Send(Constants.NP_JOBIDENTIFIER + "20260101_120000", name, 2000);
            }).Start();
            Assert.True(server.WaitForMessage(Constants.NP_JOBIDENTIFIER, 5000));
            // Index 0 is expected to hold the second identifier, not the first one sent and not
            // the status message.
            Assert.Equal(Constants.NP_JOBIDENTIFIER + "20260101_120000", server.Messages[0].text);

            var errors = new List<string>();
            client.logMessage += errors.Add;
            // Nothing listens on name + "_none", so the send is expected to fail within 100 ms and
            // report exactly one line through logMessage rather than throw.
            client.Send("x", name + "_none", 100);
            Assert.Single(errors);
        }

        [Fact]
        public void SaveLoadMainData_RoundTrip_NullWhenMissingOrBroken()
        {
            // The cfg subfolder does not exist yet, so the save has to succeed without it.
            string file = Path.Combine(dir, "cfg", "DMSConfig.xml");
            SaveLoadMainData sl = new SaveLoadMainData();
            MainData md = new MainData { SQLServerName = "TESTSRV", language = "de-DE", DeleteOldJobsThreshold = 70, AutoDeleteOldJobs = true };
            sl.Save(file, md);
            MainData back = sl.Load(file);
            // mainDirectoryPath is compared with md's own value because the initializer never set
            // it; this checks that the default survives the round trip.
            Assert.Equal(new object[] { "TESTSRV", "de-DE", 70, true, md.mainDirectoryPath }, new object[] { back.SQLServerName, back.language, back.DeleteOldJobsThreshold, back.AutoDeleteOldJobs, back.mainDirectoryPath });
            Assert.Null(sl.Load(Path.Combine(dir, "none.xml")));
            File.WriteAllText(file, "<MainData><broken");
            // A truncated XML document is expected to give null, just like a missing file, rather
            // than throw.
            Assert.Null(sl.Load(file));
        }

        [Fact]
        public void LngDictionary_TranslatesFromShippedFile_KeyWhenUnknown()
        {
            // Even when constructed with null, the dictionary is expected to supply English text,
            // as the first assertion shows.
            dct.LngDictionary d = new dct.LngDictionary(null);
            Assert.Equal("Do you want to save changes?", d.Translate("DoYouWantToSaveChanges?"));
            Assert.Equal("NoSuchKey", d.Translate("NoSuchKey"));
            Assert.Contains(d.GetLanguageList(), l => l.shortCut == "en-US");
        }

        [Fact]
        public void MyLog_WritesLineToProgramLogFile()
        {
            new MyLog("127.0.0.1", dir, "log", "Prog").Save("first line");
            // The file is looked for in dir/log with the program name as its prefix, matching the
            // third and fourth constructor arguments.
            string file = Directory.GetFiles(Path.Combine(dir, "log"), "Prog_*.log").Single();
            Assert.Contains("first line", File.ReadAllText(file));

            MainData md = new MainData { mainDirectoryPath = dir };
            // The static Write and Filename both work from mainDirectoryPath, so the text is
            // looked for in the file that Filename names.
            MyLog.Write(md, "static line");
            Assert.Contains("static line", File.ReadAllText(MyLog.Filename(md)));
        }
    }
}
