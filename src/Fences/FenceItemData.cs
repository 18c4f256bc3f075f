/*
 * Holds the display state of one fence entry built from a FenceItem. It turns the item's kind
 * (file, directory, URL or linked fence) into an icon, a file name and a Type string, fits the
 * icon and label inside the item's rectangle, and paints them. The constructor keeps a fixed
 * order: Text is taken first, then the kind-specific branch sets FileName or Icon, then FilePath
 * loads file details, and Rectangle last computes the layout from the chosen icon. Label edits are
 * written straight back to the wrapped FenceItem, and UpdateItem copies the rectangle back.
 */
using System;
using Fences.Objects;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;
using System.IO;
using Fences.Properties;
using System.Windows.Forms;

namespace Fences
{
    public class FenceItemData : ITextEditble
    {
        #region events implement
        public event EventHandler TextChanged;

        public event EventHandler Changed;
        #endregion

        #region public props
        public StringFormat StringFormat
        {
            get { return sf; }
        }

        #endregion
        #region hidden public inner props
        /// <summary>
        /// A null bitmap is replaced by the missing-image resource, so icoBmp is non-null once
        /// assigned. Only a real change recomputes iconRect; assigning null while already null just
        /// swaps in the placeholder without relayout.
        /// </summary>
        private Bitmap Icon
        {
            get
            {
                return icoBmp;
            }
            set
            {
                if (icoBmp != value)
                {
                    icoBmp = value;
                    if (icoBmp == null) icoBmp = Resources.image_missing;
                    SetIconRect();
                }
                else
                {
                    if (value == null) icoBmp = Resources.image_missing;
                }
            }
        }

        int nIndex = 0;
        public string Key { get => key; set => key = value; }
        /// <summary>
        /// Only File and Directory items read the file system here; for a fence item the path holds
        /// the fence title and is stored with no further effect. A path that exists as neither file
        /// nor directory leaves icon, name and Type unchanged.
        /// </summary>
        public string FilePath
        {
            get { return filePath; }
            set
            {
                if(filePath != value)
                {
                    filePath = value;
                    if(filePath != null && IsFileOrDirectory())
                    {
                        if (File.Exists(filePath))
                        {
                            Icon = Common.GetPathBitmap(filePath);
                            FileInfo fi = new FileInfo(filePath);
                            FileName = fi.Name;
                            // Extension keeps its leading dot, e.g. ".pdf" for report.pdf, so
                            // GetPureFileName can strip it and Type becomes "2_file.pdf".
                            if (fi.Extension != null && fi.Extension.Length > 0) Extension = fi.Extension;

                            // An existing non-blank Type is kept, so a later path change does not
                            // overwrite it.
                            if (Type == null || (Type != null && Type.Trim().Length == 0))
                                Type = "2_file" + fi.Extension;

                        }
                        else if (Directory.Exists(filePath))
                        {
                            Icon = Common.GetPathBitmap(filePath);
                            DirectoryInfo di = new DirectoryInfo(filePath);
                            FileName = di.Name;
                            Type = "1_dir";
                        }
                    }

                }
            }
        }
        public string FileName { get => fileName; set => fileName = value; }
        public string Extension { get => extension; set => extension = value; }
        /// <summary>
        /// An empty stored label falls back to the file name without extension, so an unedited item
        /// follows its file's name.
        /// </summary>
        public string Text
        {
            get
            {
                if (text == null || (text != null && text.Length == 0)) return GetPureFileName();
                else return text.Trim();
            }
            set
            {
                if(text != value)
                {
                    // Storing null when the value equals the derived name keeps the item tracking
                    // its file name instead of freezing a copy; during construction FileName is
                    // still unset, so the comparison there is against "Not Found".
                    if(value == GetPureFileName())
                        text = null;
                    else
                        text = value;

                    // The label, possibly null, is pushed into the wrapped FenceItem before
                    // listeners are notified.
                    this.FenceItem.Text = text;

                    OnTextChanged();
                }
            }
        }

        Rectangle rect = Rectangle.Empty;
        public Rectangle Rectangle
        {
            get
            {
                return rect;
            }
            set
            {
                // The layout is rebuilt only when the bounds change; SetIconRect must run first
                // because the text area starts below iconRect.
                if(rect != value && !rect.Equals(value))
                {
                    rect = value;
                    this.path = GraphicsUtils.GetRoundedRectangle(rect, 1);
                    #region update bitmap and text region
                    SetIconRect();
                    int iconY = this.iconRect.Bottom;
                    int textY = iconY + this.textTopMargin;
                    // For rect (0,0,80,70) and a 25x25 icon: iconRect is (27,2,25,25) with bottom
                    // 27, so textRect becomes (0,33,80,35) after the 6-pixel gap and the 2-pixel
                    // bottom margin.
                    this.textRect = new Rectangle(rect.X, textY, this.Rectangle.Width, rect.Bottom - textY - this.margin);
                    #endregion


                }
            }
        }
        internal Rectangle TextRectangle
        {
            get
            {
                return this.textRect;
            }
        }
        bool highlight = false;
        public bool Highlight { get => highlight; set => highlight = value; }

        bool selected = false;
        public bool Selected
        {
            get
            {
                return selected;
            }
            // Every assignment counts as a click: changing the selection resets the counter to 0
            // and then increments, so the first select gives 1 and re-selecting an already
            // selected item gives 2, which enables CanEditText. Repeatedly assigning false also
            // counts up.
            set
            {
                if (selected != value)
                {
                    this.selectedClicks = 0;
                    selected = value;
                }
                this.selectedClicks++;
            }
        }

        public bool CanEditText
        {
            get
            {
                return this.selectedClicks > 1;
            }
        }

        bool isDir = false;
        public bool IsDirectory { get => isDir; set => isDir = value; }

        string fileType = null;
        /// <summary>
        /// Type uses a leading digit per kind: "0_Fence", "1_dir", "2_file" plus extension,
        /// "3_url", and "zzzz" for a file or directory whose path is gone.
        /// </summary>
        internal string Type { get => fileType; private set => fileType = value; }
        #endregion

        #region construct func
        public FenceItemData(FenceItem item)
        {
            // Labels are centered and cut with an ellipsis when they do not fit the text area.
            this.sf = new StringFormat();
            this.sf.Alignment = StringAlignment.Center;
            this.sf.Trimming = StringTrimming.EllipsisCharacter;
            // itemObj must be assigned before Text, because the Text setter writes back through
            // FenceItem.
            this.itemObj = item;
            this.Text = item.Text;

            string path = item.Path;
            string key = item.Key;
            if (item.Type == FenceItemType.File || item.Type == FenceItemType.Directory)
            {
                if (File.Exists(item.Path))
                {
                }
                else if (Directory.Exists(item.Path))
                {
                    IsDirectory = true;
                }
                else
                {
                    // A file or directory item whose path no longer exists shows no label of its
                    // own and the missing-image icon; the label kept in its FenceItem stays.
                    text = null;
                    this.Icon = null;
                    Type = "zzzz";
                }
            }
            else if (item.Type == FenceItemType.Url)
            {
                // URL items reuse FileName for the address; Extension stays null, so the label
                // defaults to the whole URL text.
                this.FileName = item.Path;
                this.Icon = Common.GetDefaultBrowserIcon();
                Type = "3_url";
            }
            else if (item.Type == FenceItemType.Fence)
            {
                // A fence item's Key must parse as a Guid; a malformed key throws in the Guid
                // constructor and lands in the catch below, while a valid id with no matching
                // fence leaves the item without name, icon or Type.
                if (!string.IsNullOrEmpty(item.Key))
                {
                    try
                    {
                        Guid fID = new Guid(item.Key);
                        Fence f = Common.Fence.GetById(fID);
                        if (f != null)
                        {
                            item.FenceRef = f;
                            FileName = f.Title;
                            // path becomes the fence title; FilePath only stores it, since
                            // IsFileOrDirectory is false for fence items.
                            path = FileName;
                            Type = "0_Fence";
                            this.Icon = Resources.Fence;

                        }
                    }
                    catch (Exception ex)
                    {
                        FileName = null;
                        path  = FileName;
                        Type = "0_Fence";
                        Icon = Resources.image_missing;
                        Common.AddToErrorLog(ex);
                    }
                }
            }

            // FilePath runs after the kind-specific branch so that files and directories load
            // their real icon, name and Type, and before Rectangle so the icon size is known when
            // the layout is computed.
            this.FilePath = path;
            this.Key = key.ToUpper();
            this.Rectangle = item.Rectangle;
        }

        private void SetIconRect()
        {
            try
            {
                // Each icon dimension is capped at iconSize (25), and a missing icon assumes the
                // full size: a 32x32 icon gets a 25x25 box and is scaled down when drawn, while a
                // 16x16 icon stays 16x16. The box is centered horizontally and sits margin pixels
                // below the item's top.
                int iconWidth = Icon != null ? (Icon.Width <= iconSize ? Icon.Width : iconSize) : iconSize;
                int iconHeight = Icon != null ? (Icon.Height <= iconSize ? Icon.Height : iconSize) : iconSize;
                if (iconWidth > 0 && iconHeight > 0)
                {
                    this.iconRect = new Rectangle(rect.X + (rect.Width - iconWidth) / 2, rect.Y + this.margin, iconWidth, iconHeight);
                }

            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }

        }
        #endregion
        #region public func
        /// <summary>
        /// Removes every occurrence of Extension from FileName, e.g. "report.pdf" gives "report";
        /// with no file name the label reads "Not Found".
        /// </summary>
        private string GetPureFileName()
        {
            if (FileName != null)
            {
                if (Extension != null)
                    return FileName.Replace(Extension, "").Trim();
                else
                    return FileName.Trim();
            }
            return "Not Found";
        }

        public bool IsFileOrDirectory()
        {
            if (itemObj != null)
            {
                return itemObj.Type == FenceItemType.File || itemObj.Type == FenceItemType.Directory;
            }
            return false;
        }

        internal bool IsPointIn(Point p)
        {
            // Both edges are inclusive, so a point on Right or Bottom also counts as inside,
            // unlike Rectangle.Contains.
            if (this.Rectangle.X <= p.X && this.Rectangle.Right >= p.X && this.Rectangle.Y <= p.Y && this.Rectangle.Bottom >= p.Y)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Paints in layers: selection and highlight fills first, then the icon, then the label,
        /// then the borders on top so nothing covers them. fadeLevel is read as a percentage for
        /// icon opacity.
        /// </summary>
        internal void Paint(Graphics g, Font font, Color foreColor, bool focused, bool faded, int fadeLevel)
        {
            if (highlight || this.Selected)
            {
                if (this.Selected && focused)
                {
                    Color fillColor = GraphicsUtils.GetColor(focused ? selectedColor : selectedNotFocusedColor, faded, fadeLevel);
                    using (Brush br = new SolidBrush(fillColor))
                    {
                        g.FillPath(br, path);
                    }
                }
                if (highlight)
                {
                    Color fillColor = GraphicsUtils.GetColor(highlightColor, faded, fadeLevel);
                    using (Brush br = new SolidBrush(fillColor))
                    {
                        g.FillPath(br, path);
                    }
                }
            }

            if (icoBmp != null && iconRect.Width > 0 && iconRect.Height > 0)
            {
                if (faded)
                {
                    ColorMatrix matrix = new ColorMatrix();
                    // Matrix33 scales the alpha channel, so fadeLevel 40 draws the icon at 40
                    // percent opacity.
                    matrix.Matrix33 = fadeLevel / 100f;

                    using (ImageAttributes attributes = new ImageAttributes())
                    {
                        attributes.SetColorMatrix(matrix);

                        g.DrawImage(icoBmp, iconRect, 0, 0, icoBmp.Width, icoBmp.Height, GraphicsUnit.Pixel, attributes);
                    }
                }
                else
                {
                    // An icon whose FenceItem is marked not visible is drawn at half opacity.
                    if (this.FenceItem != null && !this.FenceItem.Visible)
                    {
                        ColorMatrix matrix = new ColorMatrix();
                        matrix.Matrix33 = 0.5f;

                        using (ImageAttributes attributes = new ImageAttributes())
                        {
                            attributes.SetColorMatrix(matrix);

                            g.DrawImage(icoBmp, iconRect, 0, 0, icoBmp.Width, icoBmp.Height, GraphicsUnit.Pixel, attributes);
                        }
                    }
                    else
                        g.DrawImage(icoBmp, iconRect);
                }
            }

            string txt = this.Text;
            if (textRect.Width > 0 && textRect.Height > 0)
            {
                if (txt != null && txt.Length > 0)
                {
                    if (this.FenceItem != null && !this.FenceItem.Visible)
                    {
                        // Labels of hidden items always take the faded color path, with the fade
                        // level capped at 80.
                        int fd = fadeLevel > 80 ? 80 : fadeLevel;
                        Color c = GraphicsUtils.GetColor(foreColor, true, fd);
                        GraphicsUtils.DrawText(g, txt, textRect, font, c, this.sf);
                    }
                    else
                    {
                        Color c = GraphicsUtils.GetColor(foreColor, faded, fadeLevel);
                        GraphicsUtils.DrawText(g, txt, textRect, font, c, this.sf);
                    }

                }
            }
            if (highlight || this.Selected)
            {
                if (this.Selected && focused)
                {
                    Color borderColor = GraphicsUtils.GetColor(focused ? selectedBorderColor : selectedNotFocusedBorderColor, faded, fadeLevel);
                    using (Pen pen = new Pen(borderColor))
                    {
                        g.DrawPath(pen, this.path);
                    }
                }
                if (highlight)
                {
                    // The highlight outline uses the fixed Snow pen and is not faded with the
                    // rest.
                    g.DrawPath(Pens.Snow, this.path);
                }
            }
        }
        #endregion

        #region inner filed
        /// <summary>
        /// Static ARGB colors shared by every item; the low alpha values (70 and 40) make the fills
        /// translucent over the background.
        /// </summary>
        internal static Color highlightColor = Color.FromArgb(70, 255, 255, 255);
        internal static Color selectedColor = Color.FromArgb(70, 160, 212, 255);
        internal static Color selectedBorderColor = Color.FromArgb(255, 126, 162, 205);

        internal static Color selectedNotFocusedColor = Color.FromArgb(40, 160, 212, 255);
        internal static Color selectedNotFocusedBorderColor = Color.FromArgb(100, 126, 162, 205);

        StringFormat sf;
        GraphicsPath path;

        Rectangle iconRect = Rectangle.Empty;
        Rectangle textRect = Rectangle.Empty;
        string text = null;
        internal int selectedClicks = 0;
        string filePath = null;
        string fileName = null;
        string extension = null;
        int margin = 2;
        Bitmap icoBmp = null;
        /// <summary>
        /// Largest icon edge in pixels; bigger bitmaps are scaled down into this box.
        /// </summary>
        internal int iconSize = 25;
        string key = null;
        FenceItem itemObj = null;
        int textTopMargin = 6;

        protected virtual void OnTextChanged()
        {
            try
            {
                // Exceptions thrown by a TextChanged handler are logged and do not reach the code
                // that set Text.
                if (this.TextChanged != null)
                {
                    this.TextChanged(this, EventArgs.Empty);

                }
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }

        /// <summary>
        /// Copies the current bounds back to the wrapped FenceItem; Text is already written by its
        /// own setter.
        /// </summary>
        internal void UpdateItem()
        {
            this.FenceItem.Rectangle = this.Rectangle;

        }


        protected virtual void OnChanged()
        {
            // The FenceItem is brought up to date before Changed listeners run, so they see the
            // new rectangle.
            UpdateItem();

            if (this.Changed != null)
            {
                this.Changed(this, EventArgs.Empty);
            }
        }
        public FenceItem FenceItem
        {
            get
            {
                return itemObj;
            }
        }
        #endregion
    }
}
