/*
 * Picks a system proxy from the current local IPv4 address and writes it into the current user's
 * Windows Internet Settings. Start loads the proxy list from AutoProxy.xml in the data folder,
 * enables the manager, runs one evaluation and then re-runs it on a new thread after each network
 * address change. An evaluation collects candidate proxies, either all of them or those whose IP
 * range holds the local address. It starts a Pinger for each active candidate and takes whichever
 * signals first within 500 ms. If that differs from the proxy now in the registry, SetProxy writes
 * it and ProxyChanged is raised. Setting no proxy restores the values SaveDefaultInfo captured on
 * first run.
 */
using AutoProxy.Objects;
using Fences;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Net.Sockets;
using System.Net.NetworkInformation;

namespace AutoProxy
{
    /// <summary>
    /// Lazily created singleton; the proxy list it uses lives in the shared Common.ProxiesInfo
    /// rather than in this object.
    /// </summary>
    internal class AutoProxyManager
    {
        /// <summary>
        /// Relative to HKEY_CURRENT_USER: SetProxy opens it under Registry.CurrentUser, and the
        /// two-argument RegistryUtils.GetValue calls read from it.
        /// </summary>
        const string INTERNET_SETTINGS_KEY = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        /// <summary>
        /// Marker in the ProxyOverride list that makes WinINet bypass the proxy for local names; it
        /// is added or stripped according to Proxy.Bypass.
        /// </summary>
        public const string BYPASS_STRING = "<local>";

        /// <summary>
        /// WinINet option codes passed to InternetSetOption after each registry write, so running
        /// WinINet clients pick up the new settings.
        /// </summary>
        public const int INTERNET_OPTION_SETTINGS_CHANGED = 39;
        public const int INTERNET_OPTION_REFRESH = 37;

        [DllImport("wininet.dll")]
        public static extern bool InternetSetOption(IntPtr hInternet, int dwOption, IntPtr lpBuffer, int dwBufferLength);
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        public static extern int SendARP(int DestIP, int SrcIP, byte[] pMacAddr, ref uint PhyAddrLen);

        public event ProxyChangeEventHandler ProxyChanged;
        private static AutoProxyManager inst = null;
        private static object instLocker = new object();
        private bool enab = false;
        /// <summary>
        /// Hold the results of the last two InternetSetOption calls in SetProxy.
        /// </summary>
        private static bool settingsReturn, refreshReturn;

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops two racing threads from each constructing one.
        /// </summary>
        public static AutoProxyManager Instance
        {
            get
            {
                if (inst == null)
                {
                    lock (instLocker)
                    {
                        if (inst == null)
                            inst = new AutoProxyManager();
                    }
                }

                return inst;
            }
        }

        /// <summary>
        /// Returns a fresh empty list when nothing is loaded, so callers can take Count without a
        /// null check.
        /// </summary>
        private List<Proxy> Proxies
        {
            get
            {
                if (Common.ProxiesInfo != null)
                    return Common.ProxiesInfo.Proxies;
                else
                    return new List<Proxy>();
            }
        }

        /// <summary>
        /// Serializes SetProxy, since each address change can run OnNetworkAddressChanged on its
        /// own thread.
        /// </summary>
        private object proxyChangeLocker = null;

        private AutoProxyManager()
        {
            proxyChangeLocker = new object();
        }

        /// <summary>
        /// Loads saved settings and must run before any evaluation, because the proxies and IP
        /// ranges come from Common.ProxiesInfo. A missing or unreadable file leaves ProxiesInfo
        /// null, which leads to the first-run path below.
        /// </summary>
        private void LoadInfo()
        {
            try
            {
                string file = Path.Combine(Utils.GetDataFolder(), "AutoProxy.xml");
                if (File.Exists(file))
                    Common.ProxiesInfo = AutoProxy.Objects.ProxiesInfo.GetFromFile(file);
            }
            catch (Exception ex)
            {
            }

            // First run: start with empty settings and snapshot the user's current Internet
            // Settings, so that switching to no proxy can later put them back.
            if (Common.ProxiesInfo == null)
            {
                Common.ProxiesInfo = new ProxiesInfo();
                SaveDefaultInfo();
            }
            else
            {
                //Asignar los proxys bien en cada IpRange
                foreach (AutoProxy.Objects.IpRange range in Common.ProxiesInfo.IpRanges)
                {
                    // A range with an empty ProxyGuid keeps a null Proxy and is skipped during
                    // selection, because OnNetworkAddressChanged requires range.Proxy to be
                    // non-null.
                    if (range.ProxyGuid != Guid.Empty)
                    {
                        AutoProxy.Objects.Proxy proxy = Common.ProxiesInfo.GetProxyById(range.ProxyGuid);
                        if (range != null)
                            range.Proxy = proxy;
                    }
                }
            }
        }

        /// <summary>
        /// Each saved value is written only when it is absent, so the snapshot taken on the very
        /// first run is never overwritten by later proxy changes. ProxyBypass is stored as "1" or
        /// "0", for example "1" when ProxyOverride is "*.corp;&lt;local&gt;".
        /// </summary>
        private void SaveDefaultInfo()
        {
            string ober = RegistryUtils.GetValue(INTERNET_SETTINGS_KEY, "ProxyOverride");
            bool bypass = (ober != null && ober.IndexOf(BYPASS_STRING) != -1);
            string servidor = RegistryUtils.GetValue(INTERNET_SETTINGS_KEY, "ProxyServer");

            string ob = RegistryUtils.GetValue("ProxyOverride");
            if (ob == null)
                RegistryUtils.SetValue("ProxyOverride", ober);

            string bp = RegistryUtils.GetValue("ProxyBypass");
            if (bp == null)
                RegistryUtils.SetValue("ProxyBypass", Convert.ToInt32(bypass).ToString());

            string sr = RegistryUtils.GetValue("ProxyServer");
            if (sr == null)
                RegistryUtils.SetValue("ProxyServer", servidor);
        }

        /// <summary>
        /// The order matters: Enabled must be true before the first evaluation, which returns at
        /// once when disabled. Removing the handler before adding it keeps repeated Start calls
        /// from subscribing it twice.
        /// </summary>
        public void Start()
        {
            LoadInfo();
            Enabled = true;
            OnNetworkAddressChanged();
            NetworkChange.NetworkAddressChanged -= NetworkAddressChanged;
            NetworkChange.NetworkAddressChanged += NetworkAddressChanged;
        }

        public void Stop()
        {
            Enabled = false;
            NetworkChange.NetworkAddressChanged -= NetworkAddressChanged;
        }

        public void SaveSettings()
        {
            try
            {
                string file = Path.Combine(Utils.GetDataFolder(), "AutoProxy.xml");
                Common.ProxiesInfo.SetToFile(file);
            }
            catch (Exception ex)
            {
            }
        }

        public bool Enabled
        {
            get { return enab; }
            set { enab = value; }
        }

        /// <summary>
        /// Runs the evaluation on a new thread so the NetworkChange callback returns at once;
        /// nothing is started while disabled.
        /// </summary>
        private void NetworkAddressChanged(object sender, EventArgs e)
        {
            System.Threading.Thread procThread = new System.Threading.Thread(OnNetworkAddressChanged);

            if (Enabled)
                procThread.Start();
        }

        /// <summary>
        /// If GetLocalAddress fails, nothing changes. If no candidate answers in time, selected
        /// stays null and the proxy gets switched off.
        /// </summary>
        public virtual void OnNetworkAddressChanged()
        {
            if (!Enabled)
                return;

            try
            {
                System.Net.IPAddress ip = null;
                if (GetLocalAddress(out ip))
                {
                    Proxy selected = null;
                    List<Proxy> proxies = Proxies;
                    if (Proxies != null && proxies.Count > 0)
                    {
                        List<Proxy> availables = new List<Proxy>();
                        // With AutoDetect every proxy is a candidate regardless of IP ranges;
                        // inactive ones are dropped in the loop below.
                        if (Common.ProxiesInfo.AutoDetect)
                        {
                            availables.AddRange(proxies);
                        }
                        else
                        {
                            foreach (AutoProxy.Objects.IpRange range in Common.ProxiesInfo.IpRanges)
                            {
                                if (range.Proxy != null && range.Proxy.Active && range.IsInRange(ip))
                                {
                                    availables.Add(range.Proxy);
                                }
                            }
                        }

                        if (availables.Count > 0)
                        {
                            // Pingers and their events are added in the same order, so an index
                            // returned by WaitAny maps straight back to its pinger.
                            List<ManualResetEvent> events = new List<ManualResetEvent>();
                            List<Pinger> pings = new List<Pinger>();
                            foreach (Proxy proxy in availables)
                            {
                                if (proxy.Active)
                                {
                                    Pinger pinger = new Pinger(proxy);
                                    pings.Add(pinger);
                                    events.Add(pinger.Event);
                                    pinger.Start();
                                }
                            }

                            if (events.Count > 0)
                            {
                                try
                                {
                                    // WaitAny returns the index of the first event set within 500
                                    // ms, or WaitHandle.WaitTimeout (258) on timeout. The
                                    // upper-bound check rejects that value whenever fewer than 259
                                    // pingers were started. Example: with three pingers and the
                                    // second signalling first, index is 1 and the second proxy is
                                    // chosen.
                                    int index = ManualResetEvent.WaitAny(events.ToArray(), 500);
                                    if (index > -1 && index < pings.Count)
                                        selected = pings[index].Proxy;

                                    // All pingers are disposed here, including any that have not
                                    // finished.
                                    foreach (Pinger p in pings)
                                        p.Dispose();
                                }
                                catch (Exception ex)
                                {
                                }
                            }
                        }
                    }

                    // Skips the registry write and the event when both are null or Proxy.IsEqualTo
                    // matches them, so a repeated address change with the same outcome does
                    // nothing.
                    Proxy current = GetCurrentProxy();
                    if ((current == null && selected == null) || ((current != null && selected != null) && current.IsEqualTo(selected)))
                    {
                        return;
                    }

                    SetProxy(selected);
                    OnProxyChanged(selected);
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Exceptions thrown by subscribers are caught here and do not reach the caller.
        /// </summary>
        private void OnProxyChanged(Proxy obj)
        {
            try
            {
                if (ProxyChanged != null)
                    ProxyChanged(obj);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Rebuilds a Proxy from the live registry; returns null when ProxyEnable is not "1" or
        /// ProxyServer is missing. Example: "proxy.lan:8080" gives Name "proxy.lan" and Port 8080;
        /// "proxy.lan" or "proxy.lan:abc" gives Port 80.
        /// </summary>
        private Proxy GetCurrentProxy()
        {
            Proxy result = null;
            string proxyEnable = RegistryUtils.GetValue(INTERNET_SETTINGS_KEY, "ProxyEnable");
            if (proxyEnable == "1")
            {
                string proxyServer = RegistryUtils.GetValue(INTERNET_SETTINGS_KEY, "ProxyServer");
                if (proxyServer != null)
                {
                    string server = "";
                    int port = 80;

                    string[] ss = proxyServer.Split(new string[] { ":" }, StringSplitOptions.RemoveEmptyEntries);
                    if (ss.Length > 0)
                        server = ss[0];

                    if (ss.Length > 1)
                    {
                        int porLect = 80;
                        try
                        {
                            if (Int32.TryParse(ss[1], out porLect))
                                port = porLect;
                        }
                        catch (Exception)
                        { }
                    }

                    result = new Proxy();
                    result.Name = server;
                    result.Port = port;

                    // Bypass is inferred from whether the override list contains "<local>", the
                    // same rule SetProxy uses when writing it.
                    string excepts = RegistryUtils.GetValue(INTERNET_SETTINGS_KEY, "ProxyOverride");
                    result.Exceptions = excepts;
                    result.Bypass = excepts != null && excepts.Contains(BYPASS_STRING);
                }
            }

            return result;
        }

        /// <summary>
        /// this method sets the specified proxy on Windows
        /// </summary>
        private void SetProxy(Proxy proxy)
        {
            // Writing all values and notifying WinINet happen under the lock, so two threads
            // cannot interleave their registry writes.
            lock (proxyChangeLocker)
            {
                RegistryKey registry = null;

                try
                {
                    registry = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS_KEY, true);
                    // A null proxy or a blank name means no proxy: the else branch switches it off
                    // and restores the saved values.
                    if (proxy != null && proxy.Name != null && proxy.Name.Trim().Length > 0)
                    {
                        registry.SetValue("ProxyEnable", 1);
                        registry.SetValue("ProxyServer", proxy.ToString());

                        string ex = "";
                        // ProxyOverride is touched only when SetExceptions is set. Example:
                        // Exceptions "*.corp" with Bypass gives "*.corp;<local>"; without Bypass
                        // any "<local>" is removed from the text.
                        if (proxy.SetExceptions)
                        {
                            ex = proxy.Exceptions.Trim();
                            if (proxy.Bypass)
                            {
                                if (!ex.Contains(BYPASS_STRING))
                                {
                                    if (!ex.EndsWith(";")) ex += ";";
                                    ex += BYPASS_STRING;
                                }
                            }
                            else
                                ex = ex.Replace(BYPASS_STRING, "");
                            registry.SetValue("ProxyOverride", ex);
                        }
                    }
                    else
                    {
                        // The saved ProxyOverride is written back with "<local>" added when
                        // ProxyBypass was "1", and ProxyServer is restored only if it was saved.
                        registry.SetValue("ProxyEnable", 0);

                        bool bypass = RegistryUtils.GetValue("ProxyBypass") == "1";
                        string ex = RegistryUtils.GetValue("ProxyOverride");
                        if (ex != null)
                        {
                            ex = ex.Trim();
                            if (bypass && !ex.Contains(BYPASS_STRING))
                            {
                                if (!ex.Trim().EndsWith(";")) ex += ";";
                                ex += BYPASS_STRING;
                            }
                            registry.SetValue("ProxyOverride", ex);
                        }
                        string sv = RegistryUtils.GetValue("ProxyServer");
                        if (sv != null)
                            registry.SetValue("ProxyServer", sv);
                    }
                    // These two calls make running WinINet clients reload the registry values just
                    // written.
                    settingsReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_SETTINGS_CHANGED, IntPtr.Zero, 0);
                    refreshReturn = InternetSetOption(IntPtr.Zero, INTERNET_OPTION_REFRESH, IntPtr.Zero, 0);
                }
                catch (Exception)
                {
                }
                finally
                {
                    if (registry != null)
                        registry.Close();
                }
            }
        }

        public static bool GetLocalAddress(out IPAddress ip)
        {
            ip = null;
            try
            {
                Console.WriteLine("***************************************************");
                ip = GetAdapterAddress();
                // Fallback when no adapter has a private address: the first IPv4 entry from a DNS
                // lookup of the machine name whose text does not start with "169", else 127.0.0.1.
                if (ip == null)
                {
                    ip = IPAddress.Parse("127.0.0.1");
                    IPHostEntry host = Dns.GetHostEntry(Environment.MachineName);
                    if (host != null)
                    {
                        foreach (IPAddress add in host.AddressList)
                        {
                            if (add.AddressFamily == AddressFamily.InterNetwork && !add.ToString().StartsWith("169"))
                            {
                                ip = add;
                                break;
                            }
                        }
                    }
                }

                Console.WriteLine("IP Address: {0}", ip);
                Console.WriteLine("***************************************************\n");

                return true;
            }
            catch (Exception ex)
            {
            }

            return false;
        }

        /// <summary>
        /// Only adapters that are up and are neither loopback nor tunnel are scanned, and only IPv4
        /// addresses in private ranges are considered. Among these, a DHCP-assigned address wins in
        /// its adapter; a manual one replaces earlier picks; any other is kept only if nothing was
        /// found. Returns null when nothing qualifies or enumeration throws.
        /// </summary>
        private static IPAddress GetAdapterAddress()
        {
            IPAddress retValue = null;

            try
            {
                IPGlobalProperties adapterProperties = IPGlobalProperties.GetIPGlobalProperties();
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface adapter in adapters)
                {
                    if (adapter.OperationalStatus != OperationalStatus.Up || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }

                    IPInterfaceProperties dns = adapter.GetIPProperties();

                    foreach (IPAddressInformation uni in dns.UnicastAddresses)
                    {
                        if (uni.Address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            continue;
                        }

                        if (!(uni is UnicastIPAddressInformation))
                        {
                            continue;
                        }

                        UnicastIPAddressInformation address = uni as UnicastIPAddressInformation;
                        bool isLocal = IsIPLocal(address.Address);
                        if (!isLocal)
                        {
                            continue;
                        }


                        if (address.PrefixOrigin == PrefixOrigin.Manual && address.SuffixOrigin == SuffixOrigin.Manual)
                        {
                            retValue = address.Address;
                        }
                        else if (address.PrefixOrigin == PrefixOrigin.Dhcp && address.SuffixOrigin == SuffixOrigin.OriginDhcp)
                        {
                            retValue = address.Address;
                            // This break leaves only the current adapter's address loop, so an
                            // address from a later adapter can still replace this one.
                            break;
                        }
                        else
                        {
                            if (retValue == null)
                            {
                                retValue = address.Address;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return retValue;
        }

        private static bool IsIPLocal(IPAddress ipaddress)
        {
            string[] values = ipaddress.ToString().Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
            int[] octects = new int[] { Int32.Parse(values[0]), Int32.Parse(values[1]), Int32.Parse(values[2]), Int32.Parse(values[3]) };
            if ((octects[0] == 10) || ((octects[0] == 192) && (octects[1] == 168)) || ((octects[0] == 172) && (octects[1] >= 16) && (octects[1] <= 31)))
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Pings the machine's own name and returns the address that answered, or null when the
        /// ping fails or throws.
        /// </summary>
        public static IPAddress GetIPAddress()
        {
            try
            {
                using (Ping ping = new Ping())
                {
                    PingReply reply = ping.Send(Environment.MachineName);
                    if (reply.Status == IPStatus.Success)
                        return reply.Address;
                }
            }
            catch (Exception e)
            {
            }

            return null;
        }
    }
}
