using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Fences.Objects
{
    /// <summary>
    /// One fence: its title, its items, and where it stands and how large it is on each screen
    /// it has been shown on.
    /// </summary>
    public class Fence : ISize
    {
        #region Public Properties
        [XmlAttribute("Guid")]
        public Guid Guid { get; set; }

        [XmlAttribute("Title")]
        public string Title { get; set; }

        /// <summary>
        /// A nested fence is hidden until it is opened from its parent; a top-level fence is
        /// always shown.
        /// </summary>
        [XmlAttribute("Visible")]
        public bool Visible
        {
            get { return this.visible; }
            set { this.visible = value; }
        }

        [XmlAttribute("ShowHidden")]
        public bool ShowHidden { get; set; }

        /// <summary>
        /// The Guid of the fence this one is nested in, or null for a top-level fence.
        /// </summary>
        [XmlElement("ParentFence")]
        public Guid? ParentFence { get; set; }

        /// <summary>
        /// One entry per screen working area.
        /// </summary>
        [XmlElement("Position")]
        public List<FencePosition> Positions
        {
            get { return this.positions; }
            set { this.positions = value; }
        }

        /// <summary>
        /// Items loaded from XML get this fence as their parent here.
        /// </summary>
        [XmlElement("Item")]
        public FenceItem[] Items
        {
            get { return this.items; }
            set
            {
                this.items = value ?? new FenceItem[0];
                foreach (FenceItem item in this.items)
                {
                    item.Parent = this;
                }
            }
        }

        /// <summary>
        /// Where the fence stands on the primary screen's working area, or Point.Empty before it
        /// has been placed.
        /// </summary>
        [XmlIgnore]
        public Point Location
        {
            get
            {
                FencePosition position = GetPosition(Screen.PrimaryScreen.WorkingArea);
                return position != null ? position.Location : Point.Empty;
            }
        }

        [XmlIgnore]
        public Size Size
        {
            get
            {
                FencePosition position = GetPosition(Screen.PrimaryScreen.WorkingArea);
                return position != null ? position.Size : Size.Empty;
            }
        }
        #endregion

        #region Private Properties
        private bool visible = true;
        private List<FencePosition> positions = new List<FencePosition>();
        private FenceItem[] items = new FenceItem[0];
        #endregion

        public void AddItem(FenceItem item)
        {
            FenceItem[] newItems = new FenceItem[this.items.Length + 1];
            this.items.CopyTo(newItems, 0);
            newItems[this.items.Length] = item;
            this.items = newItems;
            item.Parent = this;
        }

        public void RemoveItem(FenceItem item)
        {
            this.items = Array.FindAll(this.items, i => i != item);
        }

        public void SetLocation(Point location, Rectangle screen)
        {
            GetOrAddPosition(screen).Location = location;
        }

        public void SetSize(Size size, Rectangle screen)
        {
            GetOrAddPosition(screen).Size = size;
        }

        /// <summary>
        /// The last entry for the screen. A screen the fence was never shown on takes the place
        /// and size of the last entry of any screen.
        /// </summary>
        private FencePosition GetPosition(Rectangle screen)
        {
            FencePosition position = this.positions.FindLast(p => p.Screen == screen);
            if (position == null && this.positions.Count > 0)
            {
                position = this.positions[this.positions.Count - 1];
            }
            return position;
        }

        /// <summary>
        /// A new entry starts from where the fence stands now, so setting only the location keeps
        /// the size and the other way round.
        /// </summary>
        private FencePosition GetOrAddPosition(Rectangle screen)
        {
            FencePosition position = this.positions.FindLast(p => p.Screen == screen);
            if (position == null)
            {
                position = new FencePosition() { Screen = screen, Location = this.Location, Size = this.Size };
                this.positions.Add(position);
            }
            return position;
        }
    }

    /// <summary>
    /// Place and size of a fence on one screen working area.
    /// </summary>
    public class FencePosition
    {
        [XmlElement("Screen")]
        public Rectangle Screen { get; set; }

        [XmlElement("Location")]
        public Point Location { get; set; }

        [XmlElement("Size")]
        public Size Size { get; set; }
    }
}
