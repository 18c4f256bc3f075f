using System;
using System.IO;
using System.Net;
using AutoProxy;
using AutoProxy.Objects;
using Microsoft.Win32;
using Xunit;

namespace Fences.Tests
{
    /// <summary>
    /// The user's Internet Settings are read in Mono's registry. Pings go to 127.0.0.1 only.
    /// </summary>
    public class AutoProxyTests : TestEnvironment
    {
        private const string INTERNET_SETTINGS = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";
        /// <summary>
        /// Shared by the proxy and its range, so the range's ProxyGuid finds the proxy.
        /// </summary>
        private static readonly Guid proxyId = Guid.NewGuid();
        /// <summary>
        /// The address the manager itself reports, so a range from it to itself covers this machine
        /// and nothing else.
        /// </summary>
        private readonly IPAddress local;

        public AutoProxyTests()
        {
            // false means no exception is thrown when the key is missing, as on the first run.
            Registry.CurrentUser.DeleteSubKeyTree(INTERNET_SETTINGS, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(INTERNET_SETTINGS))
            {
                key.SetValue("ProxyEnable", 0);
                key.SetValue("ProxyServer", "saved:8080");
            }
            Common.ProxiesInfo = null;
            // Every test relies on a local address, so the constructor fails without one.
            Assert.True(AutoProxyManager.GetLocalAddress(out local));
        }

        public override void Dispose()
        {
            AutoProxyManager.Instance.Stop();
            base.Dispose();
        }

        /// <summary>
        /// Returns the raw value; ProxyEnable is stored as an integer, hence the ToString in the
        /// asserts.
        /// </summary>
        private static object Setting(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS))
            {
                return key.GetValue(name);
            }
        }

        /// <summary>
        /// Overwrites the settings file on each call, so every Start sees only this one proxy and
        /// range.
        /// </summary>
        private static void WriteAutoProxy(string from, string to, bool active = true, bool autoDetect = false)
        {
            ProxiesInfo info = new ProxiesInfo() { AutoDetect = autoDetect };
            info.Proxies.Add(new Proxy() { Id = proxyId, Name = "127.0.0.1", Port = 3128, Active = active });
            info.IpRanges.Add(new IpRange() { From = from, To = to, ProxyGuid = proxyId });
            info.SetToFile(DataFile("AutoProxy.xml"));
        }

        [Fact]
        public void TheProxyOfTheLocalRangeIsSetAndTheSavedOneComesBackElsewhere()
        {
            int changes = 0;
            ProxyChangeEventHandler onChange = proxy => changes++;
            AutoProxyManager.Instance.ProxyChanged += onChange;
            try
            {
                // There is no settings file yet, so Start changes nothing and raises no event.
                AutoProxyManager.Instance.Start();
                Assert.Equal(0, changes);
                Assert.Equal("saved:8080", RegistryUtils.GetValue("ProxyServer"));

                // A range of just the local address matches, so the proxy is switched on and
                // written as host:port.
                WriteAutoProxy(local.ToString(), local.ToString());
                AutoProxyManager.Instance.Start();
                Assert.Equal("1", Setting("ProxyEnable").ToString());
                Assert.Equal("127.0.0.1:3128", Setting("ProxyServer"));
                Assert.Equal(1, changes);

                WriteAutoProxy("10.255.255.1", "10.255.255.2");
                AutoProxyManager.Instance.Start();
                Assert.Equal("0", Setting("ProxyEnable").ToString());
                Assert.Equal("saved:8080", Setting("ProxyServer"));
                Assert.Equal(2, changes);
            }
            finally
            {
                AutoProxyManager.Instance.ProxyChanged -= onChange;
            }
        }

        [Fact]
        public void AnInactiveProxyIsSkippedAndNoChangeLeavesTheRegistryAlone()
        {
            int changes = 0;
            ProxyChangeEventHandler onChange = proxy => changes++;
            AutoProxyManager.Instance.ProxyChanged += onChange;
            try
            {
                // The range matches but the proxy is inactive, so it is skipped: ProxyEnable stays
                // 0 and no event fires.
                WriteAutoProxy(local.ToString(), local.ToString(), active: false, autoDetect: true);
                AutoProxyManager.Instance.Start();
                Assert.Equal("0", Setting("ProxyEnable").ToString());
                Assert.Equal(0, changes);

                WriteAutoProxy("0.0.0.0", "255.255.255.255", autoDetect: true);
                AutoProxyManager.Instance.Start();
                Assert.Equal(1, changes);
                // Marks the key by hand, to show that the later pass writes nothing.
                Registry.CurrentUser.OpenSubKey(INTERNET_SETTINGS, true).SetValue("ProxyOverride", "untouched");

                // The address-change pass finds the same proxy, so it raises no event and leaves
                // the marker in place.
                AutoProxyManager.Instance.OnNetworkAddressChanged();
                Assert.Equal(1, changes);
                Assert.Equal("untouched", Setting("ProxyOverride"));
            }
            finally
            {
                AutoProxyManager.Instance.ProxyChanged -= onChange;
            }
        }

        [Fact]
        public void RangesHoldTheirEdgesInNumericOrderAndOnlyIPv4()
        {
            IpRange range = new IpRange() { From = "10.0.0.9", To = "10.0.0.10" };

            Assert.True(range.IsInRange(IPAddress.Parse("10.0.0.9")));
            Assert.True(range.IsInRange(IPAddress.Parse("10.0.0.10")));
            Assert.False(range.IsInRange(IPAddress.Parse("10.0.0.8")));
            Assert.False(range.IsInRange(IPAddress.Parse("10.0.0.11")));
            Assert.False(range.IsInRange(IPAddress.Parse("10.0.0.100")));
            Assert.False(range.IsInRange(IPAddress.IPv6Loopback));
            Assert.False(new IpRange() { From = "x", To = "10.0.0.1" }.IsInRange(IPAddress.Parse("10.0.0.1")));
        }

        [Fact]
        public void SettingsAreSavedAndTheSwitchIsKept()
        {
            WriteAutoProxy("10.0.0.1", "10.0.0.20");
            AutoProxyManager.Instance.Start();
            // Deleting the file shows that SaveSettings writes what Start loaded into memory.
            File.Delete(DataFile("AutoProxy.xml"));

            AutoProxyManager.Instance.SaveSettings();
            ProxiesInfo saved = ProxiesInfo.GetFromFile(DataFile("AutoProxy.xml"));
            Assert.Equal("127.0.0.1:3128", saved.GetProxyById(saved.IpRanges[0].ProxyGuid).ToString());

            // The registry switch and the manager's Enabled report the same state.
            RegistryUtils.EnableAutoProxy(false);
            Assert.False(AutoProxyManager.Instance.Enabled);
            Assert.False(RegistryUtils.AutoProxyEnabled());
        }
    }
}
