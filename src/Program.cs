/*
 * Reads the command line into a folder and a recursion flag, then runs one subtitle-renaming job
 * on that folder, or prints the help text and stops. Any argument that is not a help or recursion
 * switch is taken as the folder, so with several such arguments the last one is used. With none,
 * the current directory is used. The helpers below create sample videos and subtitles in fixed
 * folders and run a job against one of them.
 */
using System;
using System.IO;

namespace RenameSubtitles
{
    class Program
    {
        #region Fields
        /// <summary>
        /// The text table picks its language from the current culture when it is built, so help is
        /// shown in Spanish or English.
        /// </summary>
        static StringTable st = new StringTable();
        #endregion

        #region MainTests
        static void Test1()
        {
            RenameSubtitlesJob rs = new RenameSubtitlesJob(@"D:\Temp\videos", true, true);
            rs.Start();
        }
        #endregion   

        #region Main
        static void Main(string[] args)
        {
            string pathToSearch = null;
            bool recursiveSearch = false;
            // Procesa los parametros de entrada
            if (args.Length >= 1)
            {
                foreach (string p in args)
                {
                    // The switches match without regard to case, so "-H" and "/R" also work. Help
                    // returns at once, wherever it appears among the arguments, so no job runs
                    // even if a folder was also given.
                    if (p.Equals("-h", StringComparison.CurrentCultureIgnoreCase) ||
                        p.Equals("/h", StringComparison.CurrentCultureIgnoreCase))
                    {
                        ShowHelp();
                        return;
                    }
                    else if (p.Equals("-R", StringComparison.CurrentCultureIgnoreCase) ||
                             p.Equals("/r", StringComparison.CurrentCultureIgnoreCase))
                    {
                        recursiveSearch = true;
                    }
                    else
                    {
                        pathToSearch = p;
                    }
                }
            }

            // An empty string as the last plain argument also falls back to the current directory.
            if (string.IsNullOrEmpty(pathToSearch))
            {
                pathToSearch = ".";
            }

            // moveFiles is true, so confirmed subtitles are copied and then deleted.
            RenameSubtitlesJob rs = new RenameSubtitlesJob(pathToSearch, true, recursiveSearch);
            rs.Start();

        }
        #endregion

        #region Auxiliar functions

        static void SetupTest()
        {
            string path = @"D:\Temp\videos";
            // The series names of videos and subtitles differ on purpose ("Pepepe" against "Pepe"
            // or "Pepee"), so only the episode code such as 1x03 can pair them.
            CreateEmptyFile(path, @"Pepepe 1x01 pepito.avi");
            CreateEmptyFile(path, @"Pepepe 1x02 pepito.mkv");
            CreateEmptyFile(path, @"Pepepe 1x03 pepito.mp4");
            CreateEmptyFile(path, @"Pepepe 1x04 pepito.avi");
            CreateEmptyFile(path, @"Pepe 1x01 .srt");
            CreateEmptyFile(path, @"Pepe 1x02 pito.srt");
            CreateEmptyFile(path, @"Pepee 1x03 pito.srt");
            CreateEmptyFile(path, @"Pepe 1x04 ppito.srt");


            path = @"D:\Temp\videos\tb";
            CreateEmptyFile(path, @"TBpe 1x01 pepito.avi");
            CreateEmptyFile(path, @"TBpe 1x02 pepito.mkv");
            CreateEmptyFile(path, @"TBpe 1x03 pepito.mp4");
            CreateEmptyFile(path, @"TBpe 1x04 pepito.avi");
            CreateEmptyFile(path, @"TB 1x01 .srt");
            CreateEmptyFile(path, @"TB 1x02 pito.srt");
            CreateEmptyFile(path, @"TBe 1x03 pito.srt");
            CreateEmptyFile(path, @"TB 1x04 ppito.srt");

        }

        private static void CreateEmptyFile(string path, string fileName)
        {
            // Any error, such as a folder that does not exist, is swallowed and that file is
            // simply not created. Each file created holds its own name as its only line.
            try
            {
                using (StreamWriter sw = File.CreateText(path + @"\" + fileName))
                {
                    sw.WriteLine(fileName);
                }
            }
            catch (Exception)
            {}
        }

        private static void ShowHelp()
        {
            Console.WriteLine(st.Get(TEXTO.AYUDA));
        }

        #endregion
    }
}
