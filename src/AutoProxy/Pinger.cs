/*
 * Checks on a background thread whether the proxy's host answers a ping within 500 ms. Start runs
 * Ping on a new thread, and a successful reply sets IsAlive and signals Event, so callers can wait
 * on Event with their own timeout. Any failure or exception leaves both unchanged. Dispose aborts
 * the thread and closes the event.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading;
using AutoProxy.Objects;

namespace AutoProxy {
    public class Pinger : IDisposable {
        private Proxy proxy;

        private Thread trd = null;
        private bool isAlive = false;
        /// <summary>
        /// Created unsignaled and set only on success, so a wait on it runs out its timeout when
        /// the host does not reply.
        /// </summary>
        private ManualResetEvent eve = new ManualResetEvent(false);

        public bool IsAlive {
            get { return isAlive; }
        }

        public Proxy Proxy {
            get { return proxy; }
        }

        public ManualResetEvent Event {
            get { return eve; }
        }

        public Pinger(Proxy proxy) {
            this.proxy = proxy;
        }

        public void Start() {
            // Repeated Start calls launch only the first thread.
            if (trd == null) {
                trd = new Thread(Ping);
                trd.Start();
            }
        }
        public void Ping() {
            try {
                using (Ping ping = new System.Net.NetworkInformation.Ping()) {
                    string hostNameOrAddress = proxy.Name;

                    PingReply reply = ping.Send(hostNameOrAddress, 500);

                    if (reply.Status == IPStatus.Success) {
                        isAlive = true;
                        eve.Set();
                    }
                }
            } catch (Exception) {
            }
        }

        public void Dispose() {
            try {
                if (trd != null) {
                    trd.Abort();
                }
            } catch { }

            try {
                eve.Close();
            } catch { }
        }
    }
}
