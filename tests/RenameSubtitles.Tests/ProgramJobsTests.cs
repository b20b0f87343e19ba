/*
 * These xUnit tests drive the subtitle-renaming program end to end. Each test fills its own random
 * temp folder with dummy video and subtitle files whose text equals their file names, so a renamed
 * file's content shows where it came from. Most tests run the built assembly under Mono with
 * chosen standard input, culture and arguments, then check the folder, the console output and the
 * log beside the executable. The last test builds RenameSubtitlesJob directly and answers through
 * a confirmation callback instead of the console.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace RenameSubtitles.Tests
{
    // One class, so its tests run one after another: every run writes the same log beside the executable.
    public class ProgramJobsTests
    {
        /// <summary>
        /// The assembly holding RenameSubtitlesJob serves both as the program Mono launches and as
        /// the folder where the log is read.
        /// </summary>
        static readonly string Exe = typeof(RenameSubtitlesJob).Assembly.Location;
        /// <summary>
        /// An instance field, and xUnit creates a new class instance for every test, so each test
        /// gets a fresh, empty folder.
        /// </summary>
        readonly string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

        // Runs RenameSubtitles.exe under Mono in the folder, with the given answers on its standard input.
        static string Run(string folder, string input, string lang, params string[] args)
        {
            // Each argument is wrapped in double quotes so that paths containing spaces reach the
            // program as single arguments.
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
            {
                // The working directory matters for runs with no folder argument, which process
                // the current folder.
                WorkingDirectory = folder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // Mono's IO mapping lets backslash separators and differing name case resolve as on
            // Windows; the expected log and callback strings show paths joined with a backslash.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // LANG picks the culture for the printed text; LC_ALL is removed because it would
            // override LANG.
            psi.EnvironmentVariables["LANG"] = lang;
            psi.EnvironmentVariables.Remove("LC_ALL");
            using (Process p = Process.Start(psi))
            {
                // Closing input after the answers means the program sees end of input once they
                // are used up, which the empty-input test relies on.
                p.StandardInput.Write(input);
                p.StandardInput.Close();
                // Output is read to the end before waiting, so a full output pipe cannot stall the
                // child while the test waits for it to exit.
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void HelpPrintsUsageInTheCultureAndProcessesNothing()
        {
            foreach (string name in new[] { "Show 1x01 a.avi", "Show 1x01.srt" }) File.WriteAllText(Path.Combine(dir, name), name);
            string[] before = Directory.GetFiles(dir);

            // Both the dash and slash forms of the help switch are tried, and a "y" answer is
            // supplied so that unchanged files show nothing was processed.
            string english = Run(dir, "y\n", "en_US.UTF-8", dir, "-h");
            string spanish = Run(dir, "y\n", "es_ES.UTF-8", dir, "/h");

            Assert.StartsWith("Usage: RenameSubtitles", english);
            Assert.StartsWith("Modo de Uso", spanish);
            Assert.DoesNotContain("Processing", english);
            // Only the file names are compared, which is enough to show nothing was renamed.
            Assert.Equal(before, Directory.GetFiles(dir));
        }

        [Fact]
        public void RenamesTheCurrentFolderAcrossBothStylesAndLogsEachPair()
        {
            // The two naming styles are mixed in both directions: an SxxEyy subtitle matches a
            // 1x02 video, a 1x03 subtitle matches an S01E03 video, and 1x04 has no subtitle.
            foreach (string name in new[] { "Show 1x01 a.avi", "Show 1x01.srt", "Show 1x02 b.mkv", "Show S01E02.sub",
                                            "Show S01E03 c.mp4", "Show 1x03.srt", "Show 1x04 d.avi" })
                File.WriteAllText(Path.Combine(dir, name), name);

            // No folder argument, so the working directory set in Run is processed.
            string output = Run(dir, "y\n", "en_US.UTF-8");

            // Old subtitle name mapped to the expected new one: the subtitle takes the video's
            // base name and keeps its own extension, so .sub stays .sub.
            var pairs = new Dictionary<string, string>
            {
                ["Show 1x01.srt"] = "Show 1x01 a.srt",
                ["Show S01E02.sub"] = "Show 1x02 b.sub",
                ["Show 1x03.srt"] = "Show S01E03 c.srt",
            };
            string[] lines = output.Split('\n');
            // The log is shared by every run, so each check uses Contains rather than equality.
            string log = File.ReadAllText(Path.Combine(Path.GetDirectoryName(Exe), "RenameSubtitles.log"));
            foreach (var pair in pairs)
            {
                Assert.Equal(pair.Key, File.ReadAllText(Path.Combine(dir, pair.Value)));
                Assert.False(File.Exists(Path.Combine(dir, pair.Key)));
                Assert.Contains(lines, l => l.Contains(pair.Key) && l.Contains(pair.Value));
                // The log lines are in Spanish even under en_US, with a relative origin and a full
                // destination path joined by a backslash.
                Assert.Contains("Origen: ./" + pair.Key + "; Destino: " + dir + @"\" + pair.Value, log);
            }
            // Seven files remain, so renaming neither added nor dropped any.
            Assert.Equal(7, Directory.GetFiles(dir).Length);
            Assert.Contains("Subtitulo de ./Show 1x04 d.avi no encontrado", log);
        }

        [Fact]
        public void AnotherAnswerThanYLeavesEveryFile()
        {
            foreach (string name in new[] { "Show 1x01 a.avi", "Show 1x01.srt" }) File.WriteAllText(Path.Combine(dir, name), name);
            string[] before = Directory.GetFiles(dir);

            string output = Run(dir, "n\n", "en_US.UTF-8", dir);

            Assert.Contains("Press Y to proceed", output);
            Assert.Equal(before, Directory.GetFiles(dir));
        }

        [Fact]
        public void RecursiveRunAsksEachSubfolderAndPlainRunLeavesThem()
        {
            string sub = Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName;
            foreach (string name in new[] { "A 1x01 a.avi", "A 1x01.srt" }) File.WriteAllText(Path.Combine(dir, name), name);
            foreach (string name in new[] { "B 1x02 b.avi", "B 1x02.srt" }) File.WriteAllText(Path.Combine(sub, name), name);

            // Without -r, two "y" answers still leave the subfolder untouched, showing it is never
            // visited.
            Run(dir, "y\ny\n", "en_US.UTF-8", dir);
            Assert.True(File.Exists(Path.Combine(dir, "A 1x01 a.srt")));
            Assert.True(File.Exists(Path.Combine(sub, "B 1x02.srt")));

            foreach (string name in new[] { "A 1x05 e.avi", "A 1x05.srt" }) File.WriteAllText(Path.Combine(dir, name), name);
            // With -r, the first answer "n" declines the top folder and the second "y" accepts the
            // subfolder, so the top folder is asked first.
            Run(dir, "n\ny\n", "en_US.UTF-8", "-r", dir);
            Assert.True(File.Exists(Path.Combine(dir, "A 1x05.srt")));
            Assert.False(File.Exists(Path.Combine(dir, "A 1x05 e.srt")));
            Assert.Equal("B 1x02.srt", File.ReadAllText(Path.Combine(sub, "B 1x02 b.srt")));
            Assert.False(File.Exists(Path.Combine(sub, "B 1x02.srt")));
        }

        [Fact]
        public void NothingToPairSaysSoAndChangesNothing()
        {
            // Episodes 1x01 and 1x02 differ, so no pair exists.
            foreach (string name in new[] { "Show 1x01 a.avi", "Show 1x02.srt" }) File.WriteAllText(Path.Combine(dir, name), name);
            string[] before = Directory.GetFiles(dir);

            string output = Run(dir, "y\n", "en_US.UTF-8", dir);

            Assert.Contains("There is no files to rename", output);
            Assert.Equal(before, Directory.GetFiles(dir));
        }

        [Fact]
        public void AnExistingTargetIsNotQueued()
        {
            // Renaming "Show S01E01.srt" would hit the existing "Show 1x01 a.srt"; the checks show
            // that file keeps its own text and the candidate stays.
            foreach (string name in new[] { "Show 1x01 a.avi", "Show 1x01 a.srt", "Show S01E01.srt" }) File.WriteAllText(Path.Combine(dir, name), name);

            Run(dir, "y\n", "en_US.UTF-8", dir);

            Assert.Equal("Show 1x01 a.srt", File.ReadAllText(Path.Combine(dir, "Show 1x01 a.srt")));
            Assert.True(File.Exists(Path.Combine(dir, "Show S01E01.srt")));
        }

        [Fact]
        public void ATwoDigitSeasonIsReadWholeInVideoAndSubtitle()
        {
            // Seasons 12 and 2 both end in the digit 2, so these pairs show the whole season
            // number is compared: S12E10 goes to 12x10 and S02E11 to 2x11, leaving the others.
            foreach (string name in new[] { "Show 12x10 a.avi", "Show S12E10.srt", "Show S02E10.srt",
                                            "Show 2x11 b.avi", "Show 12x11.srt", "Show S02E11.srt" })
                File.WriteAllText(Path.Combine(dir, name), name);

            Run(dir, "y\n", "en_US.UTF-8", dir);

            Assert.Equal("Show S12E10.srt", File.ReadAllText(Path.Combine(dir, "Show 12x10 a.srt")));
            Assert.True(File.Exists(Path.Combine(dir, "Show S02E10.srt")));
            Assert.Equal("Show S02E11.srt", File.ReadAllText(Path.Combine(dir, "Show 2x11 b.srt")));
            Assert.True(File.Exists(Path.Combine(dir, "Show 12x11.srt")));
        }

        [Fact]
        public void EndedInputCancelsEachFolderAndTheRunGoesOn()
        {
            string sub = Directory.CreateDirectory(Path.Combine(dir, "sub")).FullName;
            foreach (string name in new[] { "Show 1x01 a.avi", "Show 1x01.srt" }) File.WriteAllText(Path.Combine(dir, name), name);
            foreach (string name in new[] { "Show 1x02 b.avi", "Show 1x02.srt" }) File.WriteAllText(Path.Combine(sub, name), name);
            string[] before = Directory.GetFiles(dir, "*", SearchOption.AllDirectories);

            // Empty input ends at once; both folders are still reported, no exception text appears
            // and no file changes.
            string output = Run(dir, "", "en_US.UTF-8", "-r", dir);

            Assert.DoesNotContain("Exception", output);
            Assert.Contains("Processing " + dir, output);
            Assert.Contains("Processing " + sub, output);
            Assert.Equal(before, Directory.GetFiles(dir, "*", SearchOption.AllDirectories));
        }

        [Fact]
        public void ACallbackDecidesAloneWithoutTheConsole()
        {
            foreach (string name in new[] { "Show 1x01 a.avi", "Show 1x01.srt" }) File.WriteAllText(Path.Combine(dir, name), name);
            // Console input holds a "y" that the check below expects still unread, proving the job
            // never asked the console.
            Console.SetIn(new StringReader("y\n"));
            var asked = new List<string>();
            bool answer = false;
            RenameSubtitlesJob.AskUserConfirmationDelegate callback = (folder, items) =>
            {
                // oldFilename is reduced to a bare name for the record, while newFilename is kept
                // as the full path.
                asked.Add(folder + "|" + string.Join(",", items.Select(i => Path.GetFileName(i.oldFilename) + ">" + i.newFilename)));
                return answer;
            };

            // The first run's callback returns false, so the subtitle keeps its name.
            new RenameSubtitlesJob(dir, true, false, callback).Start();
            Assert.True(File.Exists(Path.Combine(dir, "Show 1x01.srt")));
            // The lambda captures this local, so the second run sees the new answer.
            answer = true;
            new RenameSubtitlesJob(dir, true, false, callback).Start();

            Assert.Equal("y", Console.In.ReadLine());
            Assert.Equal(dir + "|Show 1x01.srt>" + dir + @"\Show 1x01 a.srt", asked[0]);
            // One call per Start, since each run finds the single pair in the folder.
            Assert.Equal(2, asked.Count);
            Assert.Equal("Show 1x01.srt", File.ReadAllText(Path.Combine(dir, "Show 1x01 a.srt")));
            Assert.False(File.Exists(Path.Combine(dir, "Show 1x01.srt")));
        }
    }
}
