/*
 * Writes text lines to a log file that is opened when an instance is built and closed by Dispose,
 * so every write must come before Dispose. Opening with append set to false replaces any log left
 * by an earlier run.
 */
using System;
using System.IO;
using System.Reflection;

namespace RenameSubtitles
{
    class LogFile:IDisposable
    {
        #region Fields
        StreamWriter sr;
        #endregion

        #region C/D
        public LogFile()
        {
            string path = Assembly.GetExecutingAssembly().Location;
            FileInfo fi = new FileInfo(path);
            // With no file name given, the log is RenameSubtitles.log in the folder that holds the
            // running assembly.
            sr = new StreamWriter(fi.DirectoryName + @"\RenameSubtitles.log",false);
        }
        public LogFile(string fileName)
        {
            sr = new StreamWriter(fileName,false);
        }
        
        #endregion

        #region Public Methods

        public void WriteLine(string text)
        {
            sr.WriteLine(text);
        }
        public void WriteLine(string format, params object[] arg)
        {
            sr.WriteLine(format, arg);
        }
        #endregion

        #region IDisposable Members
        public void Dispose()
        {
            sr.Close();
        }
        #endregion
    }
}
