/*
 * Holds the root of the saved fence settings as one XML document: the default title and body
 * colours, hotkeys, fade and collapse options, the desktop area, page counts and the list of
 * fences. Each Color is left out of the XML and written through an int property that carries its
 * ARGB value. That property's setter falls back to a built-in default when the stored value is
 * zero, the conversion throws, or the result is empty. Before the object is turned into a string,
 * each fence drops duplicate positions so one entry remains per screen rectangle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Fences;
using Fences.Objects;
using System.Drawing;
using System.Windows.Forms;


namespace Fences.Objects {
    [XmlRoot("Fences")]
    public class Fences : BaseSerializableObject<Fences>, IFenceColors {

        /// <summary>
        /// Raised only when DefaultArrangeType changes to a different value, which includes the
        /// setter calls made while XML is being loaded.
        /// </summary>
        public event EventHandler ArrangeTypeChanged;

        /// <summary>
        /// New settings start with the default colours; a loaded file replaces them.
        /// </summary>
        public Fences() {
            this.TitleDefaultBackColor = Constants.DEFAULT_FENCE_TITLEBAR_BACK_COLOR;
            this.TitleDefaultForeColor = Constants.DEFAULT_FENCE_TITLEBAR_FORE_COLOR;
            this.FenceDefaultForeColor = Constants.DEFAULT_FENCE_FORE_COLOR;
            this.FenceDefaultBackColor = Constants.DEFAULT_FENCE_BACK_COLOR;
        }

        /// <summary>
        /// Exceptions thrown by subscribers are caught and logged, so a failing handler does not
        /// break the property setter that raised the event.
        /// </summary>
        protected virtual void OnArrangeTypeChanged() {
            try {
                if (ArrangeTypeChanged != null) {
                    ArrangeTypeChanged(this, EventArgs.Empty);
                }
            } catch (Exception ex) {
                Common.AddToErrorLog(ex);
            }
        }

        #region Public Properties
        /// <summary>
        /// The Color itself is not serialized; TitleDefaultBackColorAsArgb below carries it in the
        /// XML as an int.
        /// </summary>
        [XmlIgnore]
        public Color TitleDefaultBackColor { get; set; }
        [XmlElement("TitleDefaultBackColor")]
        public int TitleDefaultBackColorAsArgb {
            get {
                return this.TitleDefaultBackColor.ToArgb();
            }
            set {
                // A zero ARGB value is treated as missing and leaves the current colour as it is,
                // so a newly constructed object keeps the default set in the constructor.
                if (value != 0) {
                    try {
                        this.TitleDefaultBackColor = Color.FromArgb(value);
                    } catch (Exception) {
                        this.TitleDefaultBackColor = Color.Empty;
                    }
                }
                // If the result compares equal to Color.Empty, for example after a failed
                // conversion, the built-in title bar back colour is restored.
                if (Utils.IsSameColor(this.TitleDefaultBackColor, Color.Empty)) {
                    this.TitleDefaultBackColor = Constants.DEFAULT_FENCE_TITLEBAR_BACK_COLOR;
                }
            }
        }

        [XmlIgnore]
        public Color TitleDefaultForeColor { get; set; }
        /// <summary>
        /// Follows the same pattern as the back colour: zero keeps the current value, and an empty
        /// result falls back to the title bar fore colour default.
        /// </summary>
        [XmlElement("TitleDefaultForeColor")]
        public int TitleDefaultForeColorAsArgb {
            get {
                return this.TitleDefaultForeColor.ToArgb();
            }
            set {
                if (value != 0) {
                    try {
                        this.TitleDefaultForeColor = Color.FromArgb(value);
                    } catch (Exception) {
                        this.TitleDefaultForeColor = Color.Empty;
                    }
                }
                if (Utils.IsSameColor(this.TitleDefaultForeColor, Color.Empty)) {
                    this.TitleDefaultForeColor = Constants.DEFAULT_FENCE_TITLEBAR_FORE_COLOR;
                }
            }
        }

        [XmlIgnore]
        public Color FenceDefaultForeColor { get; set; }
        /// <summary>
        /// Follows the same zero-keeps and empty-falls-back rules, using the fence fore colour
        /// default.
        /// </summary>
        [XmlElement("FenceDefaultForeColor")]
        public int FenceDefaultForeColorAsArgb {
            get {
                return this.FenceDefaultForeColor.ToArgb();
            }
            set {
                if (value != 0) {
                    try {
                        this.FenceDefaultForeColor = Color.FromArgb(value);
                    } catch (Exception) {
                        this.FenceDefaultForeColor = Color.Empty;
                    }
                }
                if (Utils.IsSameColor(this.FenceDefaultForeColor, Color.Empty)) {
                    this.FenceDefaultForeColor = Constants.DEFAULT_FENCE_FORE_COLOR;
                }
            }
        }

        [XmlIgnore]
        public Color FenceDefaultBackColor { get; set; }
        /// <summary>
        /// Follows the same zero-keeps and empty-falls-back rules, using the fence back colour
        /// default.
        /// </summary>
        [XmlElement("FenceDefaultBackColor")]
        public int FenceDefaultBackColorAsArgb {
            get {
                return this.FenceDefaultBackColor.ToArgb();
            }
            set {
                if (value != 0) {
                    try {
                        this.FenceDefaultBackColor = Color.FromArgb(value);
                    } catch (Exception) {
                        this.FenceDefaultBackColor = Color.Empty;
                    }
                }
                if (Utils.IsSameColor(this.FenceDefaultBackColor, Color.Empty)) {
                    this.FenceDefaultBackColor = Constants.DEFAULT_FENCE_BACK_COLOR;
                }
            }
        }

        [XmlElement("KBHM_ShowDesktop")]
        public KeyboardHook.ModifierKeys KBHM_ShowDesktop { get; set; }
        
        [XmlElement("KBHK_ShowDesktop")]
        public Keys KBHK_ShowDesktop { get; set; }
        
        [XmlElement("KBHM_ShowFences")]
        public KeyboardHook.ModifierKeys KBHM_ShowFences { get; set; }
        
        [XmlElement("KBHK_ShowFences")]
        public Keys KBHK_ShowFences { get; set; }
        
        [XmlElement("AutoCollapse")]
        public bool AutoCollapse { get; set; }
        
        /// <summary>
        /// The XML element is named FadeWhenOut while the property is AutoHide, so renaming the
        /// element would stop existing files from loading this value.
        /// </summary>
        [XmlElement("FadeWhenOut")]
        public bool AutoHide { get; set; }

        /// <summary>
        /// Nullable, so a file without this element leaves the value null rather than zero.
        /// </summary>
        [XmlElement("FenceCornerRadius")]
        public int? FenceCornerRadius { get; set; }

        [XmlElement("FadeSpeed")]
        public FadeSpeed FadeSpeed { get; set; }

        /// <summary>
        /// List of Fences
        /// </summary>
        [XmlElement("Fence")]
        public List<Fence> Items {
            get { return this.items; }
            // Each Fence is written as its own repeated Fence element directly under the root,
            // with no wrapping list element.
            set {
                this.items = value;
            }
        }

        [XmlElement("ClientArea")]
        public Rectangle ClientArea { get; set; }

        [XmlElement("DebugMode")]
        public bool DebugMode { get; set; }

        [XmlElement("DefaultArrangeType")]
        public ArrangeType DefaultArrangeType {
            get {
                return this.arrangeType;
            }
            set {
                // Assigning the current value is ignored, so the event fires only on a real
                // change.
                if (this.arrangeType != value) {
                    this.arrangeType = value;
                    OnArrangeTypeChanged();
                }
            }
        }

        /// <summary>
        /// How many pages of Fences are active
        /// </summary>
        [XmlAttribute("NumPages")]
        public int NumPages {
            get { return this.numPages; }
            set {
                this.numPages = value;
            }
        }
        
        /// <summary>
        /// Which page of Fences is selected
        /// </summary>
        [XmlAttribute("SelectedPage")]
        public int SelectedPage {
            get { return this.selectedPage; }
            set {
                this.selectedPage = value;
            }
        }
        #endregion
        #region Private Properties
        /// <summary>
        /// These defaults apply when the XML lacks the values: arrange by Type, an empty fence
        /// list, one page, and page 0 selected.
        /// </summary>
        private ArrangeType arrangeType = ArrangeType.Type;
        private List<Fence> items = new List<Fence>();
        private int numPages = 1;
        private int selectedPage = 0;
        #endregion

        /// <summary>
        /// Changes the fences before serializing them. For each fence, positions are walked from
        /// last to first, and any position whose Screen rectangle has already been seen is removed,
        /// so the last entry per screen survives. Example: positions for screens A, B, A keep
        /// indexes 2 and 1 and drop index 0.
        /// </summary>
        public override string GetString() {
            foreach (Fence fence in this.items) {
                List<Rectangle> screens = new List<Rectangle>();
                // Iterating backwards lets RemoveAt run without shifting the indexes that are
                // still to be visited.
                for (int i = fence.Positions.Count - 1; i >= 0; --i) {
                    if (screens.Contains(fence.Positions[i].Screen)) {
                        fence.Positions.RemoveAt(i);
                    } else {
                        screens.Add(fence.Positions[i].Screen);
                    }
                }
            }
            return base.GetString();
        }

        /// <summary>
        /// A linear search that returns the first fence with a matching Guid, or null when the list
        /// is null, empty, or has no match.
        /// </summary>
        public Fence GetById(Guid id) {
            if (this.Items != null && this.Items.Count > 0) {
                foreach (Fence fence in this.Items) {
                    if (fence.Guid == id) return fence;
                }
            }

            return null;
        }
    }
}
