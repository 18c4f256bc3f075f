using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace FencesLoader
{
    static class Program
    {
        private const string MAIN_FILE_RESOURCE = "FencesLoader.Resources.Fences.dll";

        /// <summary>
        /// The program is Fences.dll in the data folder, loaded from its bytes: an update can
        /// replace the file while the program runs, and the program finds no path of its own.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            string mainFile = ExtractMainFile();
            Assembly main = Assembly.Load(File.ReadAllBytes(mainFile));
            main.GetType("Fences.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { args });
        }

        /// <summary>
        /// Writes the carried Fences.dll to the data folder (%USERPROFILE%\PELNEVAN-Fences\.data)
        /// when there is none there or the one there has an older file version; a newer one from
        /// an update is kept. Returns its path.
        /// </summary>
        internal static string ExtractMainFile()
        {
            string dataFolder = Path.Combine(Path.Combine(Environment.GetEnvironmentVariable("USERPROFILE"), "PELNEVAN-Fences"), ".data");
            Directory.CreateDirectory(dataFolder);
            string mainFile = Path.Combine(dataFolder, "Fences.dll");
            string carriedFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            try
            {
                using (Stream resource = typeof(Program).Assembly.GetManifestResourceStream(MAIN_FILE_RESOURCE))
                using (FileStream file = File.Create(carriedFile))
                {
                    resource.CopyTo(file);
                }
                if (!File.Exists(mainFile) || GetFileVersion(mainFile) < GetFileVersion(carriedFile))
                {
                    File.Copy(carriedFile, mainFile, true);
                }
            }
            finally
            {
                File.Delete(carriedFile);
            }
            return mainFile;
        }

        private static Version GetFileVersion(string path)
        {
            FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(path);
            return new Version(fvi.FileMajorPart, fvi.FileMinorPart, fvi.FileBuildPart, fvi.FilePrivatePart);
        }
    }
}
