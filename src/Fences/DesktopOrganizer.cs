/*
 * Sorts desktop files and folders into fixed categories by lowercased extension, turns each
 * non-empty category into a Fence, then sizes the fences and stacks them in columns from the right
 * edge of the primary screen's working area. CreateFences runs the desktop scan, which clears
 * every category and refills it, pairing each item with the desktop icon whose text matches its
 * name so the icon's point and rectangle travel with it. SortPathsToFences categorizes an
 * arbitrary path list on a fresh organizer, without icon matching. SetFencesLocation packs fences
 * tallest first, while GetFenceFreeLocation searches for one free spot among the fences held in
 * Common.Fence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Fences;
using System.Windows.Forms;
using System.Drawing;
using Fences.Objects;
using System.Diagnostics;

namespace Fences
{
    /*A class for sorting/organizing desktop items into folders*/
    public class DesktopOrganizer
    {
        /// <summary>
        /// Pixel gap kept between fences and between fences and the working-area edges, both in
        /// column packing and in the free-location search.
        /// </summary>
        private static int margin = 10;
        /// <summary>
        /// Zero means the header height has not been measured yet; HeaderHeight fills it on first
        /// use.
        /// </summary>
        private static int headerHeight = 0;

        private static int HeaderHeight
        {
            /*
            Get the height of a fence title.
            */
            get
            {
                // Measured once by creating and disposing a temporary TransparentForm, as its
                // header height plus header margin; the cached sum then serves every later call.
                // If that sum is itself 0, the form is created again on each access.
                if (headerHeight == 0)
                {
                    TransparentForm tmp = new TransparentForm();
                    headerHeight = tmp.HeaderHeight + tmp.HeaderMargin;
                    tmp.Dispose();
                }
                return headerHeight;
            }
        }

        /* A list containg all the predefined fences types avaiable */
        private List<FenceFolder> folderTypes = new List<FenceFolder>();
        /// <summary>
        /// Categories in the order the constructor creates them; Organize gives a file to the first
        /// category whose extension list contains its extension, and CreateFences builds fences in
        /// this same order.
        /// </summary>
        public List<FenceFolder> FolderTypes {
            get { return folderTypes; }
        }

        // A folder containing files with no specific extension
        private FenceFolder other = null;
        // A folder containing directories
        private FenceFolder folders = null;
        // A folder containg shortcuts
        private FenceFolder shortcuts = null;

        /// <summary>
        /// The call order fixes the order of folderTypes. Other and Folders get empty extension
        /// lists, so no extension ever matches them; they are filled only through the other and
        /// folders fields, which is why those two and shortcuts are kept.
        /// </summary>
        public DesktopOrganizer()
        {
            // Extensions are lowercase with a leading dot, to match FileInfo.Extension after
            // ToLower: "Report.PDF" gives ".pdf" and lands in Documents.
            this.CreateFolderType(FenceFolder.Documents, "Documents", new String[] { ".doc", ".docx", ".tif", ".tiff", ".xls", ".xlsx", ".pdf", ".eml", ".txt", ".log", ".csv", ".js" });
            this.CreateFolderType(FenceFolder.Media, "Media", new String[] { ".flv", ".mov", ".wmv", ".mp3", ".mp4", ".wav", ".avi" });
            this.CreateFolderType(FenceFolder.Pictures, "Pictures", new String[] { ".png", ".jpeg", ".jpg", ".bmp", ".gif", ".ico" });
            this.CreateFolderType(FenceFolder.Executables, "Executables", new String[] { ".exe", ".com", ".bat" });
            this.CreateFolderType(FenceFolder.WebShortcuts, "Web Shortcuts", new String[] { ".htm", ".html", ".asp", ".aspx", ".jsp" });
            this.CreateFolderType(FenceFolder.Archives, "Archives", new String[] { ".zip", ".rar", ".gzip" });
            this.shortcuts = this.CreateFolderType(FenceFolder.Shortcuts, "Shortcuts", new String[] { ".lnk" });
            this.other = this.CreateFolderType(FenceFolder.Other, "Other", new String[0] { });
            this.folders = this.CreateFolderType(FenceFolder.Folders, "Folders", new String[0] { });
        }

        /*
        Create a predefined folder
        @param guid
            Guid of the fence folder type
        @param name
            Name of the fence folder type
        @param extensions
            An array containg all the extensions that correspond to this fence folder type
        @return FenceFolder
            Returns the newly created fence folder
        */
        private FenceFolder CreateFolderType(String guid, String name, String[] extensions)
        {
            // The array is copied into a List so the folder can test membership with Contains.
            List<String> extensionList = new List<String>();
            extensionList.AddRange(extensions);
            FenceFolder folder = new FenceFolder(guid, name, extensionList);
            this.folderTypes.Add(folder);
            return folder;
        }

        /// <summary>
        /// One categorized file or directory; ListItem is the matched desktop icon and stays null
        /// when no icon text matched, and always when filled by Organize(paths).
        /// </summary>
        public class FenceFolderItem
        {
            public String Path { get; set; }
            public String Name { get; set; }
            public ListItemHelper.ListItem ListItem { get; set; }
        }

        /// <summary>
        /// A category with a fixed GUID string, display name and extension list, plus the items
        /// gathered by the latest Organize call.
        /// </summary>
        public class FenceFolder
        {
            /// <summary>
            /// CreateFences parses these strings with new Guid to give each fence its Guid, and
            /// compares a folder's Guid with Folders to mark directory items.
            /// </summary>
            public const string Documents = "{04C21104-32C4-4A89-ABD4-0414A72F9A34}";
            public const string Media = "{80D180F0-FE27-4AF6-A507-4B0A64CB8206}";
            public const string Pictures = "{4AEA0392-21A1-44AB-B9C5-C545532A70B3}";
            public const string Executables = "{D83D75C6-FD97-409A-BA04-67EC4300A4F5}";
            public const string WebShortcuts = "{CE469A2D-0F83-49B9-A34F-63E454141197}";
            public const string Archives = "{FCE22CD0-F0F0-43AA-BA97-FF282BF0BA4A}";
            public const string Shortcuts = "{AF14F6BC-6277-4F02-AF13-3A855780B6CC}";
            public const string Other = "{67132C84-54C7-4DC5-ABCC-790E40A6B7D7}";
            public const string Folders = "{3BC3D86B-C9E7-4E8E-9893-53BBAE51FC13}";

            public String Guid { get; private set; }
            public String Name { get; private set; }
            public List<String> Extensions { get; private set; }
            /// <summary>
            /// Leaves Extensions null; Organize calls Extensions.Contains on every entry of
            /// folderTypes, so only folders built with a list may go there.
            /// </summary>
            public FenceFolder(String guid, String name)
                : this(guid, name, null)
            { }

            /// <summary>
            /// Cleared and refilled by each Organize call.
            /// </summary>
            private List<FenceFolderItem> items = new List<FenceFolderItem>();
            public List<FenceFolderItem> Items { get { return items; } }

            public FenceFolder(String guid, string name, List<String> extensions)
            {
                this.Guid = guid;
                this.Name = name;
                this.Extensions = extensions;
            }
        }

        /// <summary>
        /// Snapshots the desktop icons, then claims one icon per desktop file and per desktop
        /// folder by case-insensitive name match. Each claimed icon is removed from the snapshot so
        /// two items never share one. Icons left over are finally tried against shortcut names
        /// without their extension.
        /// </summary>
        private void Organize()
        {
            string dirPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // When the desktop path does not exist nothing is cleared, so the items from the
            // previous scan stay.
            if (Directory.Exists(dirPath))
            {
                List<ListItemHelper.ListItem> listItems = new List<ListItemHelper.ListItem>();
                // Copied into a list because matched icons are removed from it as they are
                // claimed.
                foreach (ListItemHelper.ListItem item in ListItemHelper.EnumDesktopItems())
                {
                    listItems.Add(item);
                }

                // Desktop
                DirectoryInfo desktopDir = new DirectoryInfo(dirPath);

                // Without clearing, a second scan would add every item twice.
                foreach (FenceFolder fenceFolder in this.folderTypes)
                {
                    fenceFolder.Items.Clear();
                }

                // Desktop files
                foreach (FileInfo item in desktopDir.GetFiles())
                {
                    ListItemHelper.ListItem currentListItem = null;
                    // Try to get listItem from enum here so we can ignore ones then set it after
                    foreach (ListItemHelper.ListItem listItem in listItems)
                    {
                        // Icon text is compared with the full file name including extension, so an
                        // icon "notes.txt" matches the file "Notes.TXT".
                        if (listItem.Text.ToLower() == item.Name.ToLower())
                        {
                            currentListItem = listItem;
                            // Removing inside the foreach only works because the break follows at
                            // once; going on with the enumeration after Remove would throw
                            // InvalidOperationException.
                            listItems.Remove(listItem);
                            break;
                        }
                    }

                    String extension = item.Extension.ToLower();
                    bool added = false;
                    foreach (FenceFolder fenceFolder in this.folderTypes)
                    {
                        // First match wins because of the break; ".lnk" appears only in Shortcuts,
                        // so every shortcut file lands there.
                        if (fenceFolder.Extensions.Contains(extension))
                        {
                            added = true;
                            fenceFolder.Items.Add(new FenceFolderItem()
                            {
                                Name = item.Name,
                                Path = item.FullName,
                                ListItem = currentListItem
                            });
                            break;
                        }
                    }

                    // Files with no extension (Extension is "") or an unlisted one go to Other.
                    if (!added)
                    {
                        this.other.Items.Add(new FenceFolderItem()
                        {
                            Name = item.Name,
                            Path = item.FullName,
                            ListItem = currentListItem
                        });
                    }
                }

                // Desktop folders
                foreach (DirectoryInfo item in desktopDir.GetDirectories())
                {
                    // Folders claim icons the same way; icons already taken by files are no longer
                    // in the snapshot.
                    ListItemHelper.ListItem currentListItem = null;
                    // Try to get listItem from enum here so we can ignore ones then set it after
                    foreach (ListItemHelper.ListItem listItem in listItems)
                    {
                        if (listItem.Text.ToLower() == item.Name.ToLower())
                        {
                            currentListItem = listItem;
                            listItems.Remove(listItem);
                            break;
                        }
                    }

                    this.folders.Items.Add(new FenceFolderItem()
                    {
                        Name = item.Name,
                        Path = item.FullName,
                        ListItem = currentListItem
                    });
                }

                // The shortcut pass runs only when some icons are still unclaimed after files and
                // folders.
                if (listItems.Count > 0)
                {
                    foreach (FenceFolderItem item in shortcuts.Items)
                    {
                        FileInfo fInfo = new FileInfo(item.Path);
                        if (fInfo.Extension.ToLower() == ".lnk")
                        {
                            // Replace removes the extension text as FileInfo reports it, so
                            // "Editor.lnk" is compared as "editor".
                            string pathName = fInfo.Name.Replace(fInfo.Extension, "").ToLower();

                            foreach (ListItemHelper.ListItem listItem in listItems)
                            {
                                if (listItem.Text.ToLower() == pathName)
                                {
                                    // This pass visits every shortcut, so an icon matched here
                                    // replaces one the shortcut may already have claimed in the
                                    // file pass.
                                    item.ListItem = listItem;
                                    listItems.Remove(listItem);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same categorization for the given paths, with no icon matching. Paths that are neither
        /// existing files nor existing directories are skipped, and a null or empty array leaves
        /// the previous items uncleared.
        /// </summary>
        private void Organize(string[] paths)
        {
            if (paths != null && paths.Length > 0)
            {
                foreach (FenceFolder fenceFolder in this.folderTypes)
                {
                    fenceFolder.Items.Clear();
                }

                foreach (String path in paths)
                {
                    if (File.Exists(path))
                    {
                        FileInfo item = new FileInfo(path);
                        String extension = item.Extension.ToLower();
                        bool added = false;
                        foreach (FenceFolder fenceFolder in this.folderTypes)
                        {
                            if (fenceFolder.Extensions.Contains(extension))
                            {
                                added = true;
                                fenceFolder.Items.Add(new FenceFolderItem()
                                {
                                    Name = item.Name,
                                    Path = item.FullName
                                });
                                break;
                            }
                        }

                        if (!added)
                        {
                            this.other.Items.Add(new FenceFolderItem()
                            {
                                Name = item.Name,
                                Path = item.FullName
                            });
                        }
                    }
                    else if (Directory.Exists(path))
                    {
                        DirectoryInfo dir = new DirectoryInfo(path);

                        this.folders.Items.Add(new FenceFolderItem()
                        {
                            Name = dir.Name,
                            Path = dir.FullName
                        });
                    }
                }
            }
        }

        /// <summary>
        /// A new organizer per call keeps results independent between calls. The returned list
        /// holds every category, empty ones included, so callers must check Items.
        /// </summary>
        public static List<FenceFolder> SortPathsToFences(String[] paths)
        {
            DesktopOrganizer org = new DesktopOrganizer();
            org.Organize(paths);
            if (org.folderTypes != null && org.folderTypes.Count > 0)
            {
                return org.folderTypes;
            }
            return null;
        }

        /// <summary>
        /// Rescans the desktop, builds one Fence per non-empty category in folderTypes order with
        /// its items, then sizes and positions all of them at once with resetSize true.
        /// </summary>
        public List<FenceWrapper> CreateFences()
        {      
            Organize();
            List<FenceWrapper> fencesList = new List<FenceWrapper>();
            foreach (FenceFolder fenceFolder in FolderTypes)
            {
                if (fenceFolder.Items != null && fenceFolder.Items.Count > 0)
                {
                    Debug.WriteLine(fenceFolder.Name + "(" + fenceFolder.Items.Count + ") " + "\n===========");
                    // Set up the fence
                    Fence fence = new Fence();
                    FenceWrapper wrapper = new FenceWrapper(fence);
                    // The category's braced GUID string becomes the fence's Guid.
                    fence.Guid = new Guid(fenceFolder.Guid);
                    fence.Title = fenceFolder.Name;
                    // Add it to list
                    fencesList.Add(wrapper);

                    foreach (FenceFolderItem item in fenceFolder.Items)
                    {
                        Debug.WriteLine("\t" + item.Path + (item.ListItem != null ? " Found" : " Not found"));
                        FenceItem fenceItem = new FenceItem();
                        // Items with no matched icon keep the FenceItem defaults for
                        // OriginalLocation and Rectangle.
                        if (item.ListItem != null)
                        {
                            fenceItem.OriginalLocation = item.ListItem.Point;
                            fenceItem.Rectangle = item.ListItem.Rectangle;
                        }
                        fenceItem.Path = item.Path;
                        // Only the Folders category yields Directory items; every other category,
                        // shortcuts included, yields File.
                        if (fenceFolder.Guid == FenceFolder.Folders)
                        {
                            fenceItem.Type = FenceItemType.Directory;
                        }
                        else
                        {
                            fenceItem.Type = FenceItemType.File;
                        }
                        fence.AddItem(fenceItem);
                    }
                    // Do not set the locations yet
                }
            }
            // Set locations for all fences (ok to iterate twice this way)
            SetFencesLocation(fencesList, true);
            return fencesList;
        }

        /// <summary>
        /// Width never depends on item count: ItemsPerRow * (ItemWidth + ItemsLeftMargin) + 25.
        /// Height is HeaderHeight plus rows * (ItemHeight + ItemsTopMargin), with the row part
        /// capped at half the working-area height less both margins. With 4 per row and 9 visible
        /// items: 9 / 4 = 2 rows, remainder 1 adds a row, so 3 rows.
        /// </summary>
        public static Size GetFenceSize(Fence fence)
        {
            // Dummy call to force the creation of Common.Settings so we can get Settings.ShowHidden
            TransparentForm tmp = new TransparentForm();
            tmp.Dispose();
            // The test uses the total item count, so a fence with no more items than one row holds
            // is always one row high; only larger fences count their visible items, and if none is
            // visible rows is 0 and the height is the header alone.
            if (fence.Items.Length > FenceForm.ItemsPerRow)
            {
                int visibleCount = fence.Items.Length;
                if (!fence.ShowHidden)
                {
                    visibleCount = 0;
                    for (int i = 0; i < fence.Items.Length; i++)
                    {
                        // An exception while reading Visible is swallowed and that item is counted
                        // as not visible.
                        try
                        {
                            if (fence.Items[i].Visible) visibleCount++;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
                int rows = visibleCount / FenceForm.ItemsPerRow;
                // The remainder is taken from visibleCount too, so hidden items add no row.
                if (visibleCount % FenceForm.ItemsPerRow > 0) rows++;
                int height = rows * (FenceForm.ItemHeight + FenceForm.ItemsTopMargin);
                // Cap example: a working area 1040 high gives (1040 - 20) / 2 = 510 as the tallest
                // item area.
                if (height > (Screen.PrimaryScreen.WorkingArea.Height - (2 * margin)) / 2)
                {
                    height = (Screen.PrimaryScreen.WorkingArea.Height - (2 * margin)) / 2;
                }
                return new Size(FenceForm.ItemsPerRow * (FenceForm.ItemWidth + FenceForm.ItemsLeftMargin) + 25, HeaderHeight + height);
            }
            else // use 1 row
            {
                return new Size(FenceForm.ItemsPerRow * (FenceForm.ItemWidth + FenceForm.ItemsLeftMargin) + 25, HeaderHeight + (FenceForm.ItemHeight + FenceForm.ItemsTopMargin));
            }
        }

        /// <summary>
        /// Unwraps the FenceWrapper list into its Fence objects for the packing overload.
        /// </summary>
        private void SetFencesLocation(List<FenceWrapper> fences, bool resetSize)
        {
            List<Fence> list = new List<Fence>();
            foreach (FenceWrapper wrapper in fences)
            {
                list.Add(wrapper.Fence);
            }
            SetFencesLocation(list, resetSize);
        }

        /// <summary>
        /// Packs fences into columns from the right edge of the screen leftwards, tallest first.
        /// </summary>
        public void SetFencesLocation(List<Fence> fences, bool resetSize)
        {
            // Packing state: top is the y of the next fence in the current column, right is that
            // column's right edge, and remainingHeight is the space still free in it.
            int top = margin,
                right = Screen.PrimaryScreen.WorkingArea.Right - margin,
                fullHeight = Screen.PrimaryScreen.WorkingArea.Height - (2 * margin),
                remainingHeight = fullHeight;
            bool hasMore = true;
            Fence lastSetFence = null;
            List<Fence> visible = new List<Fence>();
            foreach (Fence fence in fences)
            {
                // Top-level fences always take part; child fences only when Visible.
                if (fence.ParentFence == null || (fence.ParentFence != null && fence.Visible))
                {
                    // Every candidate is first set to Point.Empty, which GetNextAvailable reads as
                    // "not placed yet".
                    SetFenceLocation(fence, Point.Empty);
                    if (resetSize)
                    {
                        SetFenceSize(fence, GetFenceSize(fence));
                    }
                    visible.Add(fence);
                }
            }
            // Descending height order lets GetNextAvailable hand back the tallest fence that still
            // fits.
            visible.Sort(new FenceSizeComparer(true));
            while ((remainingHeight > 0) && hasMore)
            {
                // hasMore turns false only when no fence in the list is left unplaced, which ends
                // the loop.
                Fence nextLargest = GetNextAvailable(visible, remainingHeight, out hasMore);
                if (nextLargest != null)
                {
                    lastSetFence = nextLargest;
                    SetFenceLocation(nextLargest, new Point(right - nextLargest.Size.Width, top));
                    //Calculate our next values
                    remainingHeight -= (nextLargest.Size.Height + margin);
                    top = nextLargest.Location.Y + nextLargest.Size.Height + margin;
                    visible.Remove(nextLargest);
                    if (remainingHeight <= 0)
                    {
                        //We need to move in the X direction to create the next column
                        remainingHeight = fullHeight;
                        top = margin;
                        if (lastSetFence != null)
                        {
                            // The next column moves left by the width of the last fence placed;
                            // with resetSize every width comes from GetFenceSize and is the same.
                            right = right - lastSetFence.Size.Width - margin;
                        }
                    }
                }
                else
                {
                    //We need to move in the X direction to create the next column
                    remainingHeight = fullHeight;
                    // Reached when unplaced fences remain but none fits the remaining height, so
                    // packing restarts at the top of a new column to the left.
                    top = margin;
                    if (lastSetFence != null)
                    {
                        right = right - lastSetFence.Size.Width - margin;
                    }
                }
            }
        }
        /// <summary>
        /// Scans in list order, so with the descending sort the first unplaced fence no taller than
        /// height is the tallest that fits. hasMore is set true as soon as any unplaced fence is
        /// seen, even one that does not fit.
        /// </summary>
        private Fence GetNextAvailable(List<Fence> fences, int height, out bool hasMore)
        {
            hasMore = false;    //Default is nothing left
            foreach (Fence fence in fences)
            {
                if (fence.Location == Point.Empty)
                {
                    hasMore = true; //We know now there's something left to set
                    if (fence.Size.Height <= height)
                    {
                        return fence;
                    }
                }
            }
            return null;
        }

        /*
        Get Fence that intersects with given rectangle
        */
        private static Fence GetIntersectedFence(List<Fence> list, Rectangle rect)
        {
            // Returns the first fence in list order whose bounds overlap rect; an empty or null
            // list, or a rect with no width or height, gives null.
            if (list != null && list.Count > 0 && rect.Width > 0 && rect.Height > 0)
            {
                foreach (Fence fence in list)
                {
                    Rectangle fRect = new Rectangle(fence.Location, fence.Size);
                    if (rect.IntersectsWith(fRect))
                    {
                        return fence;
                    }
                }
            }
            return null;
        }

        /*
        Get Fences Free Location
        @param f
            The Fence
        @param resize
            Whether to resize the Fence
        @return Point
            The free location that is found, Point.Empty if none can be found
        */
        public static Point GetFenceFreeLocation(Fence f, bool resize)
        {
            // Tries rectangles of f's size, starting at the top-right corner. A candidate that
            // hits a fence is dropped and replaced by one just below that fence and one just to
            // its left, each only if still inside the working area. Candidates are then re-sorted
            // rightmost first, then highest, and the first one that hits nothing is returned. Each
            // new candidate lies strictly below or left of the one it replaces, and the bounds
            // checks stop both directions, so the search ends.
            if (f != null && Common.Fence != null)
            {
                if (Common.Fence.Items != null)
                {
                    // Get all the Fences
                    List<Fence> list = new List<Fence>();
                    // Gathers top-level fences and visible children; the sort that follows orders
                    // them by X descending, then Y ascending, so the rightmost fence is reported
                    // first when several overlap a candidate.
                    foreach (Fence fence in Common.Fence.Items)
                    {
                        //fences that are not visible are not counted 
                        if (fence.ParentFence == null || (fence.ParentFence != null && fence.Visible))
                        {
                            list.Add(fence);
                        }
                    }
                    // Sort Fences by location (in descending order)
                    list.Sort(new FenceLocationComparer());
                    if (resize)
                    {
                        // Resizing comes before the first candidate is built, because every
                        // candidate takes f.Size.
                        SetFenceSize(f, GetFenceSize(f));
                    }
                    int top = margin,
                        right = Screen.PrimaryScreen.WorkingArea.Right - margin;
                    // Get all available (empty) points
                    List<Rectangle> pointList = new List<Rectangle>();
                    // Add a default one
                    Rectangle rect = new Rectangle(right - f.Size.Width, top, f.Size.Width, f.Size.Height);
                    pointList.Add(rect);
                    while (pointList.Count > 0)
                    {
                        rect = pointList[0];
                        Fence intersectedFence = GetIntersectedFence(list, pointList[0]);
                        if (intersectedFence != null)
                        {
                            // Remove this Rectangle from Rectangle List
                            pointList.Remove(rect);
                            // Remove all the repeats 
                            for (int i = pointList.Count - 1; i >= 0; i--)
                            {
                                // Drops other copies of the rejected candidate so it is not tried
                                // again.
                                if (pointList[i].X == rect.X && pointList[i].Y == rect.Y && pointList[i].Width == rect.Width && pointList[i].Height == rect.Height)
                                {
                                    // This is a repeat
                                    pointList.RemoveAt(i);
                                }
                            }
                            // Get the new Rectangle after intersecting Fence's Bottom Left
                            Rectangle newRect = new Rectangle(rect.X, intersectedFence.Location.Y + intersectedFence.Size.Height + margin, rect.Width, rect.Height);
                            // If within bounds, add it
                            if (newRect.Bottom < Screen.PrimaryScreen.WorkingArea.Bottom - margin)
                            {
                                // Avoid double adding
                                if (!pointList.Contains(newRect))
                                {
                                    // Example: a candidate at y 10 hitting a fence at y 10 that is
                                    // 200 high gives the next candidate at y 10 + 200 + 10 = 220.
                                    pointList.Add(newRect);
                                }
                                else
                                {
                                    // It's already exists so lets search for a new free point
                                }
                            }
                            // Get the new Rectangle that is NOT intersected with the same fence on the left hand of the intersected side
                            Rectangle rect2 = new Rectangle(intersectedFence.Location.X - f.Size.Width - margin, rect.Y, rect.Width, rect.Height);
                            // if within bounds, add it
                            if (rect2.X > Screen.PrimaryScreen.WorkingArea.X + margin)
                            {
                                // avoiding double adding
                                if (!pointList.Contains(rect2))
                                {
                                    // Example: a fence at x 1500 and f 300 wide give a candidate
                                    // at x 1500 - 300 - 10 = 1190 on the same row.
                                    pointList.Add(rect2);
                                }
                                else
                                {
                                    // Already exist, search for new free point

                                }
                            }
                            // Rearrange order
                            pointList.Sort(new RectangleLocationComparer());
                        }
                        else
                        {
                            break;
                        }
                    }
                    if (pointList.Count > 0)
                    {
                        // Rejected candidates are removed, so when the loop breaks, entry 0 is the
                        // one that hit no fence.
                        return pointList[0].Location;
                    }
                }
            }
            return Point.Empty;
        }

        private void SetFenceLocation(Fence f, Point p)
        {
            if (f != null)
            {
                // The working area is handed to Fence.SetLocation along with the point.
                f.SetLocation(p, Screen.PrimaryScreen.WorkingArea);
            }
        }

        private static void SetFenceSize(Fence f, Size s)
        {
            if (f != null)
            {
                // The working area is handed to Fence.SetSize along with the size.
                f.SetSize(s, Screen.PrimaryScreen.WorkingArea);
            }
        }
    }

    /*
    This class is used to be able to store Fences in twos and still have the Fence.SetSize calculations happen
    */
    public class FenceWrapper : Fences.Objects.ISize
    {
        /// <summary>
        /// Reports the wrapped fence's size, or Size.Empty when no fence is wrapped.
        /// </summary>
        public Size Size
        {
            get
            {
                if (Fence != null)
                {
                    return Fence.Size;
                }
                return Size.Empty;
            }
        }
        public Fence Fence { get; private set; }

        public FenceWrapper(Fence fence)
        {
            this.Fence = fence;
        }
    }

    /*
    This class is a comparator for FenceWrapper
    Used when trying to sort generated Fences for screen placement
   */
    public class FenceWrapperSizeComparer : IComparer<FenceWrapper>
    {
        public FenceWrapperSizeComparer()
            : this(false)
        {

        }
        private bool desc = false;
        public FenceWrapperSizeComparer(bool descending)
        {
            desc = descending;
        }

        /// <summary>
        /// Compares heights only; equal heights compare as equal.
        /// </summary>
        public int Compare(FenceWrapper obj1, FenceWrapper obj2)
        {
            int u1 = obj1.Size.Height;
            int u2 = obj2.Size.Height;
            //sort descending (u2 = u1)
            if (desc)
            {
                return u2.CompareTo(u1);
            }
            else
            {
                return u1.CompareTo(u2);
            }
        }
    }

    /*
    This class is a comparator for (real) Fences
    Used when trying to sort generated Fences for screen placement
   */
    public class FenceSizeComparer : IComparer<Fence>
    {
        public FenceSizeComparer()
            : this(false)
        {

        }
        private bool desc = false;
        public FenceSizeComparer(bool descending)
        {
            desc = descending;
        }

        /// <summary>
        /// Compares heights only; SetFencesLocation sorts with descending true so the tallest fence
        /// is packed first.
        /// </summary>
        public int Compare(Fence obj1, Fence obj2)
        {
            int u1 = obj1.Size.Height;
            int u2 = obj2.Size.Height;
            //sort descending (u2 = u1)
            if (desc)
            {
                return u2.CompareTo(u1);
            }
            else
            {
                return u1.CompareTo(u2);
            }
        }
    }
    /*
    This is a comparator for Fence Locations
        First sorted X descending 
        Then sorted Y ascending
    */
    public class FenceLocationComparer : IComparer<Fence>
    {
        public FenceLocationComparer()
            : this(false)
        {

        }
        private bool desc = false;
        public FenceLocationComparer(bool descending)
        {
            desc = descending;
        }

        /// <summary>
        /// The desc flag is not read; the order is always X descending, then Y ascending, so
        /// (1500,10) sorts before (1200,10) and (1500,10) before (1500,300).
        /// </summary>
        public int Compare(Fence obj1, Fence obj2)
        {
            int x1 = obj1.Location.X;
            int x2 = obj2.Location.X;
            int y1 = obj1.Location.Y;
            int y2 = obj2.Location.Y;
            if (x1 > x2)
            {
                return -1;
            }
            else if (x1 < x2)
            {
                return 1;
            }
            else
            {
                return y1.CompareTo(y2);
            }
        }
    }
    
    /*
    This is a comparator for Rectangle locations 
        First sorted X descending
        Then sorted Y ascending
    */
    public class RectangleLocationComparer : IComparer<Rectangle>
    {
        public RectangleLocationComparer()
            : this(false)
        {

        }
        private bool desc = false;
        public RectangleLocationComparer(bool descending)
        {
            desc = descending;
        }

        /// <summary>
        /// Same order as FenceLocationComparer; GetFenceFreeLocation relies on it to try the
        /// rightmost, then topmost candidate next.
        /// </summary>
        public int Compare(Rectangle obj1, Rectangle obj2)
        {
            int x1 = obj1.Location.X;
            int x2 = obj2.Location.X;
            int y1 = obj1.Location.Y;
            int y2 = obj2.Location.Y;
            if (x1 > x2)
            {
                return -1;
            }
            else if (x1 < x2)
            {
                return 1;
            }
            else
            {
                return y1.CompareTo(y2);
            }
        }
    }
}
