/*
 * Holds one entry of a fence as an XML-serializable record: its path, stored rectangle and
 * original location, display text, visibility, activation count and item type. Key derives an
 * uppercase identity from the two paths, preferring OriginalPath for fence items and Path for
 * every other type. Parent and FenceRef are runtime links that are left out of the XML.
 */
using System;
using System.Xml.Serialization;
using System.Drawing;

namespace Fences.Objects
{
    public class FenceItem
    {
        [XmlIgnore]
        public string Key
        {
            // Key is recomputed on each read, and when both paths are null or empty it returns a
            // new GUID every time, so two reads of the same item give different keys.
            get
            {
                switch (this.Type)
                {
                    case FenceItemType.Fence:
                        if (!string.IsNullOrEmpty(this.OriginalPath))
                        {
                            // Uppercasing makes the key ignore case, so "c:\a" and "C:\A" give the
                            // same key.
                            return this.OriginalPath.ToUpper();
                        }
                        else if (!string.IsNullOrEmpty(this.Path))
                        {
                            return this.Path.ToUpper();
                        }
                        else
                        {
                            return Guid.NewGuid().ToString().ToUpper();
                        }
                    case FenceItemType.File:
                    case FenceItemType.Directory:
                    case FenceItemType.Url:
                    // Enum values not listed above also land here, so they key by Path first.
                    default:
                        if (!string.IsNullOrEmpty(this.Path))
                        {
                            return this.Path.ToUpper();
                        }
                        else if (!string.IsNullOrEmpty(this.OriginalPath))
                        {
                            return this.OriginalPath.ToUpper();
                        }
                        else
                        {
                            return Guid.NewGuid().ToString().ToUpper();
                        }
                }
            }
        }

        private string path;
        [XmlAttribute("Path")]
        public string Path
        {
            get { return path; }
            set { path = value; }
        }

        /// <summary>
        /// Starts as Rectangle.Empty, with all four values zero, until it is assigned.
        /// </summary>
        private Rectangle rect = Rectangle.Empty;
        [XmlElement("Rectangle")]
        public Rectangle Rectangle
        {
            get { return rect; }
            set { rect = value; }
        }

        private Point originalLocation = Point.Empty;
        [XmlElement("OriginalLocation")]
        public Point OriginalLocation
        {
            get { return originalLocation; }
            set { originalLocation = value; }
        }

        private string originalPath;
        [XmlAttribute("OriginalPath")]
        public string OriginalPath
        {
            get { return originalPath; }
            set { originalPath = value; }
        }

        private string text;
        [XmlAttribute("Text")]
        public string Text
        {
            get { return text; }
            set { text = value; }
        }

        /// <summary>
        /// The initializer runs before deserialization, so XML with no Visible attribute yields a
        /// visible item.
        /// </summary>
        private bool visible = true;
        [XmlAttribute("Visible")]
        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        private int activationCount;

        /// <summary>
        /// The XML attribute is named CValue rather than ActivationCount, so stored files must use
        /// that name.
        /// </summary>
        [XmlAttribute("CValue")]
        public int ActivationCount
        {
            get { return activationCount; }
            set { activationCount = value; }
        }

        private FenceItemType type;

        [XmlAttribute("FenceItemType")]
        public FenceItemType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// Parent and FenceRef are not serialized, so both are null after loading from XML until
        /// other code sets them.
        /// </summary>
        private Fence parent;

        [XmlIgnore]
        public Fence Parent
        {
            get { return parent; }
            set { parent = value; }
        }

        private Fence fenceRef;

        [XmlIgnore]
        public Fence FenceRef
        {
            get { return fenceRef; }
            set { fenceRef = value; }
        }
    }
}
