using System;
using System.Xml.Serialization;

namespace AutoProxy.Objects
{
    public delegate void ProxyChangeEventHandler(Proxy proxy);

    /// <summary>
    /// A proxy server as it is written to the user's Internet Settings.
    /// </summary>
    public class Proxy
    {
        [XmlAttribute("Id")]
        public Guid Id { get; set; }

        /// <summary>
        /// Host name or address; it is also what the ping goes to.
        /// </summary>
        [XmlAttribute("Name")]
        public string Name { get; set; }

        [XmlAttribute("Port")]
        public int Port { get; set; }

        /// <summary>
        /// Only an active proxy is ever chosen.
        /// </summary>
        [XmlAttribute("Active")]
        public bool Active { get; set; }

        /// <summary>
        /// Local addresses go around the proxy ("&lt;local&gt;" in ProxyOverride).
        /// </summary>
        [XmlAttribute("Bypass")]
        public bool Bypass { get; set; }

        /// <summary>
        /// ProxyOverride is written only when SetExceptions is set.
        /// </summary>
        [XmlAttribute("SetExceptions")]
        public bool SetExceptions { get; set; }

        [XmlAttribute("Exceptions")]
        public string Exceptions { get; set; }

        /// <summary>
        /// The same server and port; the exceptions are not compared.
        /// </summary>
        public bool IsEqualTo(Proxy other)
        {
            return other != null
                && string.Equals(this.Name, other.Name, StringComparison.OrdinalIgnoreCase)
                && this.Port == other.Port;
        }

        /// <summary>
        /// name:port, the form of the ProxyServer value.
        /// </summary>
        public override string ToString()
        {
            return this.Name + ":" + this.Port;
        }
    }
}
