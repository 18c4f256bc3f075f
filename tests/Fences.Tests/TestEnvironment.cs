using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fences.Tests
{
    /// <summary>
    /// Every test starts from an empty desktop and data folder under the HOME the test command
    /// gives, no registry values of the program, fresh settings and no fence windows.
    /// </summary>
    public abstract class TestEnvironment : IDisposable
    {
        protected TestEnvironment()
        {
            CloseFences();
            ForgetFileSync();
            EmptyFolder(Desktop);
            EmptyFolder(Utils.GetDataFolder());
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\PELNEVAN-Solutions", false);
            Common.Fence = new Objects.Fences();
        }

        public virtual void Dispose()
        {
            CloseFences();
        }

        protected static string Desktop
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.Desktop); }
        }

        protected static string DataFile(string name)
        {
            return Path.Combine(Utils.GetDataFolder(), name);
        }

        protected static string CreateFile(string name)
        {
            string path = Path.Combine(Desktop, name);
            if (name.EndsWith("/")) Directory.CreateDirectory(path);
            else File.WriteAllText(path, name);
            return path.TrimEnd('/');
        }

        /// <summary>
        /// Pumps the message loop until the condition holds or the time is up.
        /// </summary>
        protected static bool WaitFor(Func<bool> condition, int milliseconds = 3000)
        {
            DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
            while (!condition())
            {
                if (DateTime.Now > end) return false;
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
            return true;
        }

        /// <summary>
        /// Once a modal dialog of type T is shown, act on it; the action closes it.
        /// </summary>
        protected static void WhenShown<T>(Action<T> action) where T : Form
        {
            WhenShown(form => form is T, form => action((T)form));
        }

        protected static void WhenShown(Func<Form, bool> match, Action<Form> action)
        {
            Timer timer = new Timer() { Interval = 50 };
            timer.Tick += delegate
            {
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
                if (form != null)
                {
                    timer.Dispose();
                    action(form);
                }
            };
            timer.Start();
        }

        private static void CloseFences()
        {
            Common.CLOSE_ALLOWED = true;
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                form.Close();
            }
            foreach (FenceForm form in Program.FenceForms.ToArray())
            {
                form.Dispose();
            }
            Program.FenceForms.Clear();
            Forms.EditTextBox.Close();
            Common.CLOSE_ALLOWED = false;
        }

        /// <summary>
        /// The file sync is one for the process, and its watcher stays; what it follows goes.
        /// </summary>
        private static void ForgetFileSync()
        {
            FileSystsemSync sync = FileSystsemSync.Instance;
            sync.Enabled = false;
            foreach (string field in new[] { "items", "created", "deleted" })
            {
                System.Collections.IDictionary tracked = (System.Collections.IDictionary)typeof(FileSystsemSync)
                    .GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(sync);
                lock (tracked) tracked.Clear();
            }
        }

        /// <summary>
        /// The folder itself stays, so the file sync's watch on it does.
        /// </summary>
        private static void EmptyFolder(string path)
        {
            Directory.CreateDirectory(path);
            foreach (string dir in Directory.GetDirectories(path)) Directory.Delete(dir, true);
            foreach (string file in Directory.GetFiles(path)) File.Delete(file);
        }
    }
}
