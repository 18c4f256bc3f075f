using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Fences.Objects;

namespace AutoProxy.Objects
{
    /// <summary>
    /// The proxies and the address ranges they serve, kept in AutoProxy.xml.
    /// </summary>
    [XmlRoot("AutoProxy")]
    public class ProxiesInfo : BaseSerializableObject<ProxiesInfo>
    {
        /// <summary>
        /// Every active proxy is tried, whatever the ranges say.
        /// </summary>
        [XmlAttribute("AutoDetect")]
        public bool AutoDetect { get; set; }

        [XmlElement("Proxy")]
        public List<Proxy> Proxies
        {
            get { return this.proxies; }
            set { this.proxies = value; }
        }

        [XmlElement("IpRange")]
        public List<IpRange> IpRanges
        {
            get { return this.ipRanges; }
            set { this.ipRanges = value; }
        }

        private List<Proxy> proxies = new List<Proxy>();
        private List<IpRange> ipRanges = new List<IpRange>();

        public Proxy GetProxyById(Guid id)
        {
            return this.proxies.Find(p => p.Id == id);
        }
    }
}
