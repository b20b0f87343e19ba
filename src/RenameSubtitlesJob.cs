/*
 * Pairs video files with subtitle files through the episode code in their names and copies each
 * matched subtitle next to its video, named after the video with the subtitle's own extension.
 * ProcessFolder clears the shared lists and then loads .avi, .mkv and .mp4 videos and .srt and
 * .sub subtitles from one folder. It builds Item pairs and asks for confirmation through the
 * delegate or the console. It then copies the subtitles and, when moving, deletes each source that
 * copied. With recursion it repeats these steps for every subfolder, depth first, reusing the same
 * list fields. One log is shared by all folders, and Start closes it when the walk ends.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.IO;

namespace RenameSubtitles
{
    public class RenameSubtitlesJob
    {
        #region Fields
        /// <summary>
        /// Gets the folder and its proposed pairs. Returning true lets that folder's copies go
        /// ahead.
        /// </summary>
        public delegate bool AskUserConfirmationDelegate(string folder, List<Item> renameItems);
        private string rootPath;
        private string path;
        private bool recursive;
        private bool moveFiles;
        private List<string> aviFiles = new List<string>();
        private List<string> subFiles = new List<string>();
        // Lista donde se guardan las asociaciones entre los ficheros de subtitulos y los videos
        private List<Item> renameItems = new List<Item>();
        /// <summary>
        /// Holds only the sources whose copy succeeded. These are the only files that can be
        /// deleted later.
        /// </summary>
        private List<string> copiedFiles = new List<string>();
      
        /// <summary>
        /// Accepts "1x03" or "12x10" style codes with a season of one or two digits, or "S01E03"
        /// style codes, in any case.
        /// </summary>
        Regex regex = new Regex(@"([1-9]?\dx\d\d(?!\d))|(S\d\dE\d\d(?!\d))",
          RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private LogFile log;
        private StringTable ST = new StringTable();
        private AskUserConfirmationDelegate AskUserConfirmationFun;
        #endregion // Fields

        #region C/D tors
        /// <summary>
        /// With no delegate, confirmation happens on the console. Both constructors open the log
        /// file at once.
        /// </summary>
        public RenameSubtitlesJob(string path, bool moveFiles, bool recursive)
        {
            this.recursive = recursive;
            this.log = new LogFile();
            rootPath = path;
            this.moveFiles = moveFiles;
        }

        public RenameSubtitlesJob(string path, bool moveFiles, bool recursive,AskUserConfirmationDelegate fun)
        {
            AskUserConfirmationFun = fun;
            this.recursive = recursive;
            this.log = new LogFile();
            rootPath = path;
            this.moveFiles = moveFiles;
        }

        #endregion // C/D tors

        #region Public Methods
        internal void Test()
        {
           // Pruebas unitarias de función de concordacia ("1x13" = "S01E13")
            string ret = ConvertChapterId("2x10");
            ret = ConvertChapterId("12x10");
            ret = ConvertChapterId("S2E01");
            ret = ConvertChapterId("S02E01");
            ret = ConvertChapterId("S12E01");
            // Pruebas unitarias de la función de localizar subtitulo
            ret = FindSubtitle("pepito de los - 1x03 [dsfdfgdg](jjdhfjdf).avi");
            ret = FindSubtitle("True Blood S01E10 XviD VOSTFR --Marcel 4011-- i");
            return;
        }
        /// <summary>
        /// An exception, for example from a folder that cannot be read, ends the whole walk and is
        /// printed to the console. The log is closed in every case.
        /// </summary>
        internal void Start()
        {
            try
            {
                // Procesa recursivamente los ficheros que se encuentran en las carpetas
                ProcessFolder(rootPath);
            }
            catch (Exception exception)
            {
                Console.WriteLine(exception);
            }
            finally
            {
                log.Dispose();
            }
        } 
        #endregion // Public Methods

        #region Private Methods
        private void ProcessFolder(string folder)
        {
            CleanList();
            // The path field is what LoadSubtitles reads and what PrintRenameItems cuts from the
            // names it shows. It must be set before loading.
            path = folder;
            LoadAviFiles(path);
            LoadSubtitles(path);
            GenerateRenameItems();
            if (AskUserConfirmation())
            {
                DoRenameItems();
                // Deletion runs only after every copy has been tried, only when files are moved,
                // and it walks only the list of files copied without error.
                if (moveFiles) DeleteSourceSubtitles();
            }
            // Subfolders are handled only after this folder is finished, and each one clears the
            // lists again.
            if (recursive)
            {
                DirectoryInfo di = new DirectoryInfo(folder);
                DirectoryInfo[] directories = di.GetDirectories();
                foreach (DirectoryInfo directory in directories)
                {
                    ProcessFolder(directory.FullName);
                }
            }
        }
        private void CleanList()
        {
            aviFiles.Clear();
            subFiles.Clear();
            renameItems.Clear();
            copiedFiles.Clear();
        }
        private bool AskUserConfirmation()
        {
            if (AskUserConfirmationFun != null)
            {
                // The delegate replaces both the listing and the prompt. It is called even when no
                // pairs were found.
                return AskUserConfirmationFun(path,renameItems);
            }
            PrintRenameItems();
            if (renameItems.Count > 0)
            {
                Console.WriteLine(ST.Get(TEXTO.CONFIRM));
                string key = Console.ReadLine();
                // Any reply other than "y" (case-insensitive) cancels, and so does the null that
                // Console.ReadLine returns when input has ended.
                if ("y".Equals(key, StringComparison.CurrentCultureIgnoreCase)) return true;
                else return false;
            }
            else
            {
                Console.WriteLine(ST.Get(TEXTO.NOFILES));
                Console.WriteLine();
                return false;
            }
        }
        private void PrintRenameItems()
        {
            Console.WriteLine(ST.Get(TEXTO.HEADER1) + path);
            Console.WriteLine("============================================================");
            foreach (Item ren in renameItems)
            {
                // Names are shown relative to the folder by removing "folder\" from them.
                Console.WriteLine(ST.Get(TEXTO.INFORME1), ren.oldFilename.Replace(path + @"\", ""), ren.newFilename.Replace(path + @"\", ""));
            }
        }
        /// <summary>
        /// File.Copy does not overwrite here. If the target exists or any other error occurs, it is
        /// logged and the source is left out of copiedFiles, so it is not deleted.
        /// </summary>
        private void DoRenameItems()
        {
            foreach (Item item in renameItems)
            {
                try
                {
                    File.Copy(item.oldFilename, item.newFilename);
                    copiedFiles.Add(item.oldFilename);
                }
                catch (Exception ex)
                {
                    log.WriteLine("Error al copiar {0}. {1}", item.oldFilename, ex.Message);
                }
            }
        }
        /// <summary>
        /// A failed delete is printed to the console rather than logged, and the loop goes on with
        /// the next file.
        /// </summary>
        public void DeleteSourceSubtitles()
        {
            foreach (string cf in copiedFiles)
            {
                try
                {
                    File.Delete(cf);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
        }
        /// <summary>
        /// A subtitle stays in the list once matched, so videos that share an episode code each get
        /// a copy of the same subtitle.
        /// </summary>
        private void GenerateRenameItems()
        {
            foreach (string aviFile in aviFiles)
            {
                string subFile = FindSubtitle(aviFile);
                if (subFile != null)
                {
                    AddRenameItemFor(subFile, aviFile);
                }

            }
        }
        private void AddRenameItemFor(string subFile, string aviFile)
        {
            try
            {
                FileInfo srcFile = new FileInfo(subFile);
                FileInfo destFile = new FileInfo(aviFile);
                // Cutting the last four characters removes ".avi", ".mkv" or ".mp4". For example,
                // video "Show 1x02.mkv" and subtitle "Sub 1x02.srt" give "Show 1x02.srt" in the
                // video's folder.
                string newFile = destFile.DirectoryName + @"\" + destFile.Name.Substring(0, destFile.Name.Length - 4) + srcFile.Extension;
                // A target that already exists is logged and skipped, so running again over the
                // same folder adds no pairs for subtitles already placed.
                if (File.Exists(newFile))
                    log.WriteLine("Origen: {0}; Destino: {1}. Ya existe previamente", subFile, newFile);
                else
                {
                    log.WriteLine("Origen: {0}; Destino: {1}", subFile, newFile);
                    renameItems.Add(new Item(subFile, newFile));
                }
            }
            catch (Exception ex)
            {
                log.WriteLine("Error al copiar {0}. {1}", subFile, ex.Message);
            }

        }
        /// <summary>
        /// Returns the full path of the first subtitle that carries the video's episode code in
        /// either notation, or null. The code is looked for in the video's full path, so a code in
        /// a folder name is found too.
        /// </summary>
        private string FindSubtitle(string aviFile)
        {
            // Extrae del nombre del fichero el capitulo (S01E01, S01E02, etc)
            string chapterId = null;
            // Only the first code in the name counts. A season of one or two digits and the episode
            // are read whole, so "12x10" matches as "12x10" and "1x100" does not match as "1x10".
            Match m = regex.Match(aviFile);
            if (m.Success)
            {
                chapterId = m.Value;
            }
            else return null;

            // Intenta hacer la concordaica con los dos formatos: 1x03, s01e03
            string cId = chapterId.ToLower();
            // First pass looks for the code exactly as it appears in the video name, ignoring
            // case. The first subtitle whose full path contains it, with no other digit around it
            // but a leading zero, wins, so two subtitles for one episode are not told apart.
            foreach (string sub in subFiles)
                if (Regex.IsMatch(sub, @"(?<!\d)0?" + Regex.Escape(cId) + @"(?!\d)", RegexOptions.IgnoreCase))
                {
                    return sub;
                }
            // The second pass uses the other notation. "1x03" becomes "s01e03", and "S01E03"
            // becomes "1x03". The optional leading zero in the pattern then also accepts "01x03".
            cId = ConvertChapterId(chapterId).ToLower();
            foreach (string sub in subFiles)
                if (Regex.IsMatch(sub, @"(?<!\d)0?" + Regex.Escape(cId) + @"(?!\d)", RegexOptions.IgnoreCase))
                {
                    return sub;
                }


            log.WriteLine("Subtitulo de {0} no encontrado", aviFile);
            return null;

        }
        /// <summary>
        /// Converts an episode code between the "NxNN" and "SNNENN" notations.
        /// </summary>
        private string ConvertChapterId(string chapterId)
        {
            int iSep;
            if ((iSep = chapterId.IndexOfAny("xX".ToCharArray())) > -1)
            {
                // The season gets a leading zero when it has one digit. For example, "2x10" gives
                // "S02E10", while "12x10" gives "S12E10".
                return @"S" + (iSep < 2 ? "0" : "") + chapterId.Substring(0, iSep) + "E" + chapterId.Substring(iSep + 1);
            }
            iSep = chapterId.IndexOfAny("eE".ToCharArray());

            // Leading zeros are dropped from the season between S and E. For example, "S02E01"
            // gives "2x01", and "S12E01" gives "12x01".
            string season = chapterId.Substring(1, iSep - 1).TrimStart('0');
            return season + "x" + chapterId.Substring(iSep + 1);
        }
        private void LoadSubtitles(string searchPath)
        {
            // Because .srt files come before .sub files in the list, an .srt wins when both match
            // the same episode.
            FillList(subFiles, path, "*.srt");
            FillList(subFiles, path, "*.sub");
        }
        private void LoadAviFiles(string searchPath)
        {
            FillList(aviFiles, searchPath, "*.avi");
            FillList(aviFiles, searchPath, "*.mkv");
            FillList(aviFiles, searchPath, "*.mp4");
        }
        private void FillList(List<string> fileList, string path, string pattern)
        {
            // Only the given folder is searched. Going into subfolders is left to ProcessFolder.
            fileList.AddRange(Directory.GetFiles(path, pattern, SearchOption.TopDirectoryOnly));
        }
        #endregion

        #region Auxiliar clases
        /// <summary>
        /// One planned copy: the source subtitle path and the target path beside the video.
        /// </summary>
        public class Item
        {
            public string oldFilename;
            public string newFilename;
            public Item(string oldFileName, string newFileName)
            {
                oldFilename = oldFileName;
                newFilename = newFileName;
            }
        }
        #endregion
    }
}
