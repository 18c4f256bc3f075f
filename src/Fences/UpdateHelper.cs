/*
 * Checks a web service for a newer build of the program, drives the local updater and reports
 * progress through events. CheckForUpdate is the entry point. It raises UpdateStarted, fetches
 * version info through a retrying GetVersionInfoInvoker built around a cached EnvironmentInfo, and
 * hands any returned file list to the AutoUpdate Updater. It then raises NewUpdate with
 * RestartRequest, or UpToDate, or UpdateError, and finishes with UpdateEnded. The shared instance
 * is reached through Inst, and the session id from the last successful reply is kept in a static
 * field and sent back with the next request. SendLog posts messages to the same service from a
 * thread-pool thread.
 */
using System;
using System.IO;
using System.Threading;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Management;

namespace Fences
{
    /// <summary>
    /// Each delegate here carries the userMode flag that was passed to CheckForUpdate, the same
    /// value that decides its logging and restart behaviour.
    /// </summary>
    public delegate void NewUpdateEventHandler(object sender, NewUpdateEventArgs e, bool userMode);
    public delegate void OnNewUpdateMessage(string message, bool userMode);
    public delegate void UpdateErrorHandler(object sender, string message, bool userMode);

    /// <summary>
    /// CheckForUpdate reads this after the NewUpdate handlers run. Continue starts false, so in
    /// user mode a restart is requested only if a handler sets it to true.
    /// </summary>
    public class NewUpdateEventArgs : System.EventArgs
    {
        public bool Continue
        {
            get;
            set;
        }
    }

    public class UpdateEventArgs : System.EventArgs
    {
        public bool UserMode { get; private set; }

        public UpdateEventArgs(bool userMode)
        {
            UserMode = userMode;
        }
    }

    public class UpdateHelper
    {
        public event System.EventHandler<UpdateEventArgs> UpdateStarted;

        public event System.EventHandler<UpdateEventArgs> UpdateEnded;

        public event System.EventHandler<UpdateEventArgs> RestartRequest;

        public event OnNewUpdateMessage UpdateMessage;

        public event NewUpdateEventHandler NewUpdate;

        public event System.EventHandler<UpdateEventArgs> UpToDate;

        public event UpdateErrorHandler UpdateError;
        /// <summary>
        /// This is static, so it is shared across calls and null until the first reply that carries
        /// Data. Each such reply replaces it, and GetEnvironmentInfo copies it into SessionId so
        /// the next request echoes the server's session.
        /// </summary>
        private static string lastSessionId = null;

        private static UpdateHelper inst = null;
        private static readonly object instLocker = new object();

        /// <summary>
        /// Creates the instance lazily with double-checked locking. The unlocked null test avoids
        /// taking the lock once the instance exists. The second test inside the lock stops two
        /// threads that both saw null from each building an instance. The invokers in WSInvoker.cs
        /// reach the service proxy through this property.
        /// </summary>
        public static UpdateHelper Inst
        {
            get
            {
                if (inst == null)
                {
                    lock (instLocker)
                    {
                        if (inst == null)
                        {
                            inst = new UpdateHelper();
                        }
                    }
                }
                return inst;
            }
        }

        /// <summary>
        /// Built on the first GetEnvironmentInfo call. Later calls reuse it and refresh only the
        /// session, the version and the fence statistics.
        /// </summary>
        Fences.WSUpdater.EnvironmentInfo ei = null;

        public event EventHandler SessionExpired;

        private Fences.WSUpdater.UpdaterWS ws = null;
        /// <summary>
        /// The service proxy is created on first use and reused afterwards. The getter takes no
        /// lock, so two threads reaching it at once can each build a proxy. The address is the
        /// UpdaterWSUrl setting of the program's .config when there is one.
        /// </summary>
        internal Fences.WSUpdater.UpdaterWS WS
        {
            get
            {
                if (ws == null)
                {
                    Fences.WSUpdater.UpdaterWS w = new Fences.WSUpdater.UpdaterWS();
                    w.Url = System.Configuration.ConfigurationManager.AppSettings["UpdaterWSUrl"] ?? "https://updates.example/Services/UpdaterWS.asmx";

                    ws = w;
                }
                return ws;
            }
        }

        /// <summary>
        /// OnUpdateStarted sets this and OnUpdateEnded clears it. While it is true, CheckForUpdate
        /// returns at once, so a check started during a running one does nothing and raises no
        /// events.
        /// </summary>
        bool gettingVersion = false;
        public bool UpdateInProgress
        {
            get
            {
                return gettingVersion;
            }
        }

        private Fences.WSUpdater.WSResultOfVersionInfo GetNewVersion()
        {
            return GetVersionInfo();
        }

        /// <summary>
        /// Runs one update check. UpdateStarted is raised first, and because of the finally block
        /// UpdateEnded is always raised once the guard has been passed, whatever happens. A null
        /// result or a nonzero ErrorCode is written into debugInfo and raises UpdateError.
        /// </summary>
        internal void CheckForUpdate(bool userMode)
        {
            // This returns before the try, so a rejected call raises neither UpdateStarted nor
            // UpdateEnded.
            if (UpdateInProgress)
                return;
            try
            {
                OnUpdateStarted(userMode);
                System.DateTime last = System.DateTime.MinValue;
                // debugInfo collects a step-by-step trail of how far the check got; each branch
                // appends one line.
                string debugInfo = "Staring update";

                string dataFolder = Utils.GetDataFolder();
                debugInfo += Environment.NewLine + "DataFolder: " + dataFolder;
                
                // This runs before any server contact, so it happens even when the check later
                // fails.
                PELNEVAN.Infra.AutoUpdate.Updater.RemoveBackupFiles(dataFolder);
                debugInfo += Environment.NewLine + "Removed Backup Files";

                if (userMode)
                    Common.AddToLog("Checking for update. Current version: " + Inst.GetEnvironmentInfo().ProductVersion);
                OnNewMessage("Checking...", userMode);

                debugInfo += Environment.NewLine + "Getting new version";
                // GetVersionInfo may call the service twice. When every attempt fails or the
                // session ends, the invoker leaves Result unset, so result is null here and the
                // else branch below throws "No result from server".
                Fences.WSUpdater.WSResultOfVersionInfo result = GetNewVersion();


                if (result != null && result.ErrorCode == 0)
                {
                    // The session id is stored even when the reply has no files, so an up-to-date
                    // reply still renews the session.
                    if (result.Data != null)
                        lastSessionId = result.Data.SessionId;


                    debugInfo += Environment.NewLine + "Got version";

                    if (userMode)
                        Common.AddToLog("connected to server");

                  
                    // A reply with no Data, a null Files array or an empty one is treated as up to
                    // date, not as an error.
                    if (result.Data != null && result.Data.Files != null && result.Data.Files.Length > 0)
                    {
                        debugInfo += Environment.NewLine + "Got data info";
                        if (userMode)
                            Common.AddToLog("Got data info");

                        OnNewMessage("Found...", userMode);

                        if (dataFolder != null)
                        {
                            debugInfo += Environment.NewLine + "Getting main file path";
                            
                            // When the main file path is empty, Fences.dll inside the data folder
                            // is used instead.
                            string path = Utils.GetMainFilePath();
                            
                            if (string.IsNullOrEmpty(path))
                            {
                                path = Path.Combine(Utils.GetDataFolder(), "Fences.dll");
                            }

                            if (!string.IsNullOrEmpty(path))
                            {
                                FileInfo fileInfo = new FileInfo(path);

                                debugInfo += Environment.NewLine + "strating updater";
                                // The updater gets the data folder, the full path of the main file
                                // and the application id from the cached environment info.
                                PELNEVAN.Infra.AutoUpdate.Updater updater =
                                    new PELNEVAN.Infra.AutoUpdate.Updater(Utils.GetDataFolder(),
                                    fileInfo.FullName, GetEnvironmentInfo().ApplicationId, userMode);
                                
                                string message = "";
                                // The return value picks the outcome. Above zero means files were
                                // updated, zero means there was nothing to update, and below zero
                                // is an error whose text comes back in message.
                                int r = updater.DoUpdate(result.Data, out message);

                                if (r > 0)
                                {
                                    debugInfo += Environment.NewLine + "Updated";
                                    OnNewMessage("Update found...", userMode);
                                    NewUpdateEventArgs e = new NewUpdateEventArgs();
                                    if (NewUpdate != null)
                                    {
                                        NewUpdate(this, e, userMode);
                                    }
                                    // With userMode true and no subscribers, Continue stays false
                                    // and no restart is requested. With userMode false, a restart
                                    // is requested whatever the handlers did.
                                    if (e.Continue || !userMode)
                                    {
                                        OnRestartRequest(userMode);
                                    }
                                }
                                else if (r == 0)
                                {
                                    debugInfo += Environment.NewLine + "No files to update";

                                    if (userMode)
                                        Common.AddToLog("No files to update");
                                    OnUpToDate(userMode);
                                }
                                else
                                {
                                    debugInfo += Environment.NewLine + "Error updating";
                                    if (userMode)
                                        Common.AddToErrorLog("Error updating");
                                    // The outer catch logs this and raises UpdateError with this
                                    // text appended.
                                    throw new Exception("Error updating:" + message);
                                }

                            }
                            else
                            {
                                debugInfo += Environment.NewLine + "main file path is empty";
                            }
                        }
                        else
                        {
                            debugInfo += Environment.NewLine + "path is NULL";
                        }

                    }
                    else//connected successfully, but no new version
                    {
                        debugInfo += Environment.NewLine + "No data from server";
                        if (userMode)
                            Common.AddToLog("No data from server");
                        OnUpToDate(userMode);
                    }
                }
                else
                {
                    if (result != null)
                    {
                        debugInfo += Environment.NewLine + "result code: " + result.ErrorCode;
                        debugInfo += Environment.NewLine + "result ErrorMessage: " + result.ErrorMessage;
                        debugInfo += Environment.NewLine + "result ExceptionMessage: " + result.ExceptionMessage;
                    }
                    else
                    {
                        debugInfo += Environment.NewLine + "result is NULL";
                    }
                    // Both failure kinds become one exception. A reply with an error code uses the
                    // server's ErrorMessage, and a missing reply uses a fixed text.
                    throw new Exception(result != null ? result.ErrorMessage : "No result from server");
                }
                
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Every exception from the steps above ends up here, including the ones thrown on
                // purpose for server and updater errors. Each is logged and passed to UpdateError
                // with its message prefixed.
                Common.AddToErrorLog(ex);
                if (UpdateError != null)
                {
                    UpdateError(this, "Check for update failed. " + ex.Message, userMode);
                }
            }
            finally
            {
                // An aborted thread skips logging and UpdateError. The runtime re-raises the abort
                // after its empty catch, but this block still runs first and clears the
                // in-progress flag.
                OnUpdateEnded(userMode);
            }
        }

        /// <summary>
        /// Both the empty-reply path and the zero-files path end here, which reports the state as a
        /// message and as the UpToDate event.
        /// </summary>
        private void OnUpToDate(bool userMode)
        {
            OnNewMessage("Update to date", userMode);
            if (UpToDate != null)
                UpToDate(this, new UpdateEventArgs(userMode));
        }

        /// <summary>
        /// Exceptions from RestartRequest handlers are logged and swallowed. They never reach
        /// CheckForUpdate's catch, so they cannot turn a successful update into an UpdateError.
        /// </summary>
        private void OnRestartRequest(bool userMode)
        {
            try
            {
                if (RestartRequest != null)
                    RestartRequest(this, new UpdateEventArgs(userMode));
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }

        /// <summary>
        /// Exceptions from message handlers are logged here instead of ending the check.
        /// </summary>
        private void OnNewMessage(string message, bool userMode)
        {
            try
            {
                if (UpdateMessage != null)
                    UpdateMessage(message, userMode);
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }

        /// <summary>
        /// Builds a new invoker on each call with the current environment info, forwards its
        /// SessionExpired and runs it synchronously. The returned value is null when no usable
        /// reply arrived.
        /// </summary>
        private Fences.WSUpdater.WSResultOfVersionInfo GetVersionInfo()
        {
            GetVersionInfoInvoker g = new GetVersionInfoInvoker(GetEnvironmentInfo());

            RegisterSessionExpired(g);
            g.Invoke();
            return g.Result;
        }

        /// <summary>
        /// The subscription sits on the invoker, which is a local in GetVersionInfo, so a new one
        /// is made for every request.
        /// </summary>
        private void RegisterSessionExpired(IWSinvoker i)
        {
            if (i != null)
                i.SessionExpired +=new EventHandler(i_SessionExpired);
        }

        /// <summary>
        /// Raises the invoker's event again as this object's SessionExpired, with this instance as
        /// the sender.
        /// </summary>
        void i_SessionExpired(object sender, EventArgs e)
        {
            OnSessionExpired();
        }
        
        protected virtual void OnSessionExpired()
        {
            if (SessionExpired!= null)
                SessionExpired(this, EventArgs.Empty);
        }

        /// <summary>
        /// This returns true, so WSInvoker.Invoke treats a session-ended reply on its first attempt
        /// as recoverable and tries once more.
        /// </summary>
        internal bool ReCreateSession()
        {
            return true;
            
        }

        #region Environment Info
        /// <summary>
        /// The fixed part is gathered once and cached in ei: ids, OS details, network adapters, and
        /// board and processor serials. Every call then refreshes SessionId, ProductVersion and the
        /// fence statistics, so the same object goes out each time with current values.
        /// </summary>
        internal Fences.WSUpdater.EnvironmentInfo GetEnvironmentInfo()
        {
            if (ei == null)
            {
                ei = new Fences.WSUpdater.EnvironmentInfo();
                ei.ApplicationId = "APPLICATION_ID_PLACEHOLDER";
                ei.HostType = "HOST_TYPE_ID_PLACEHOLDER";
                ei.HostVersion = Environment.OSVersion.Version.ToString();
                ei.HostEdition = "";
                // CurrentDirectory is the process working directory, which need not be the folder
                // of the executable.
                ei.ProductPath = Environment.CurrentDirectory;
                ei.OSInfo = new Fences.WSUpdater.OSInfo();
                ei.OSInfo.Edition = "";
                ei.OSInfo.Name = Environment.OSVersion.VersionString;
                ei.OSInfo.Version = Environment.OSVersion.Version.ToString();
                ei.OSInfo.Platform = Environment.OSVersion.Platform.ToString();
                ei.OSInfo.MachineName = Environment.MachineName;
                // The value is the domain, a backslash, then the user name.
                ei.OSInfo.UserName = Environment.UserDomainName + "\\" + Environment.UserName;
                ei.OSInfo.ProcessorArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE");

                ei.Adapters = GetNetworkAdpater();

                ei.BoardsSerialNumbers = GetBoardSerialNumber();
                ei.ProcessorsSerialNumbers = GetProcessorSerialNumber();

                ei.FencesStats = new Fences.WSUpdater.FencesStats();
            }

            if (ei != null)
            {
                ei.SessionId = lastSessionId;
                ei.ProductVersion = Utils.GetMainFileVersion();

                if (ei.FencesStats == null)
                {
                    ei.FencesStats = new Fences.WSUpdater.FencesStats();
                }

                // The statistics keep their last values when there is no Fence or it has no Items
                // list.
                if (Common.Fence != null)
                {
                    if (Common.Fence.Items != null)
                    {
                        int n = 0;
                        // Two fences holding 3 and 4 items give NumberOfFences 2 and NumberOfItems
                        // 7. A null fence, or one with null Items, still counts as a fence but
                        // adds no items.
                        foreach (Fences.Objects.Fence f in Common.Fence.Items)
                        {
                            if (f != null)
                            {
                                if (f.Items != null)
                                {
                                    n += f.Items.Length;
                                }
                            }
                        }
                        ei.FencesStats.NumberOfFences = Common.Fence.Items.Count;
                        ei.FencesStats.NumberOfItems = n;
                    }
                }
            }

            return ei;
        }

        #endregion




        /// <summary>
        /// The flag is set before the event is raised, so handlers already see UpdateInProgress as
        /// true. Handler exceptions are logged and do not stop the check.
        /// </summary>
        protected virtual void OnUpdateStarted(bool userMode)
        {
            try
            {
                gettingVersion = true;
                if (UpdateStarted != null)
                    UpdateStarted(this, new UpdateEventArgs(userMode));
             }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }
        /// <summary>
        /// The flag is cleared before UpdateEnded is raised, so a handler may start another check
        /// from inside the event.
        /// </summary>
        protected virtual void OnUpdateEnded(bool userMode)
        {
            try
            {
                gettingVersion = false;
                if (UpdateEnded != null)
                    UpdateEnded(this, new UpdateEventArgs(userMode));
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }


        }

        /// <summary>
        /// Lists every interface except loopback and tunnel ones. It records the physical address
        /// in PhysicalAddress.ToString form, hex digits with no separators, and the interface type
        /// as its enum number. Any failure is logged and null is returned, so Adapters is null
        /// rather than partial.
        /// </summary>
        private static Fences.WSUpdater.NetworkAdpater[] GetNetworkAdpater()
        {
            try
            {
                List<Fences.WSUpdater.NetworkAdpater> list = new List<Fences.WSUpdater.NetworkAdpater>();
                IPGlobalProperties computerProperties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] nics = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in nics)
                {
                    if (adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback && adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        IPInterfaceProperties properties = adapter.GetIPProperties();

                        list.Add(new Fences.WSUpdater.NetworkAdpater() { Mac = adapter.GetPhysicalAddress().ToString(), Type = (int)adapter.NetworkInterfaceType });
                    }
                }
                return list.ToArray();
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
            return null;
        }

        /// <summary>
        /// Queries WMI for every Win32_BaseBoard instance and collects SerialNumber. If any step
        /// throws, including a null SerialNumber on one board, the whole method returns null
        /// without logging.
        /// </summary>
        private static string[] GetBoardSerialNumber()
        {
            try
            {
                List<string> list = new List<string>();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_baseboard"))
                using (ManagementObjectCollection information = searcher.Get())
                {
                    foreach (ManagementBaseObject obj in information)
                    {
                        list.Add(obj["SerialNumber"].ToString());
                    }
                }
                return list.ToArray();

            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Follows the same pattern as GetBoardSerialNumber, reading ProcessorID from each
        /// Win32_Processor instance.
        /// </summary>
        private static string[] GetProcessorSerialNumber()
        {
            try
            {
                List<string> list = new List<string>();
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_processor"))
                using (ManagementObjectCollection information = searcher.Get())
                {
                    foreach (ManagementBaseObject obj in information)
                    {
                        list.Add(obj["ProcessorID"].ToString());
                    }
                }
                return list.ToArray();
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// Returns at once. The message is sent from a thread-pool thread, so the caller does not
        /// wait on the network.
        /// </summary>
        internal void SendLog(string message)
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback(SendLogAsync), message);
        }

        /// <summary>
        /// The pool passes the state as object, and anything that is not a string is dropped.
        /// Errors from building the environment info or from the call are ignored.
        /// </summary>
        private void SendLogAsync(object msg)
        {
            if (msg is string)
            {
                try
                {
                    WS.ErrorLogAsync(GetEnvironmentInfo(), (string)msg);
                }
                catch (Exception)
                {
                    //ignore the error
                }
            }
        }
    }
}
