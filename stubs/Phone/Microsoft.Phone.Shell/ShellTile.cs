// Stand-in for the phone SDK's Microsoft.Phone.Shell.ShellTile, ShellTileData and StandardTileData: the Start screen's tiles, kept (as the Start screen keeps them) in a file of the phone's storage.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PhoneStub;

namespace Microsoft.Phone.Shell
{
    public abstract class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
        public string BackTitle { get; set; }
        public string BackContent { get; set; }
        public Uri BackBackgroundImage { get; set; }
    }

    /// <summary>
    /// A tile on the Start screen. ActiveTiles lists the app's own tile first, then the pinned ones in
    /// the order they were created; the host launches one by opening its NavigationUri.
    /// </summary>
    public sealed class ShellTile
    {
        static readonly List<ShellTile> tiles = new List<ShellTile>();
        readonly bool primary;

        /// <summary>
        /// Only each pinned tile's URI, title and background image are read back, so Count and the
        /// back side are lost across starts in this stub; the phone keeps all of a tile's data.
        /// </summary>
        static ShellTile()
        {
            ShellTile own = new ShellTile(new Uri("/", UriKind.Relative), true);
            own.Data.Title = "TalmeTra";
            tiles.Add(own);
            if (File.Exists(StartScreen))
            {
                foreach (string line in File.ReadAllLines(StartScreen))
                {
                    string[] f = line.Split('\t');
                    ShellTile tile = new ShellTile(new Uri(f[0], UriKind.RelativeOrAbsolute), false);
                    tile.Data.Title = f[1];
                    tile.Data.BackgroundImage = f[2].Length > 0 ? new Uri(f[2], UriKind.RelativeOrAbsolute) : null;
                    tiles.Add(tile);
                }
            }
        }

        static readonly string StartScreen = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "StartScreenTiles.txt");

        static void Save()
        {
            List<string> lines = new List<string>();
            foreach (ShellTile tile in tiles)
            {
                if (!tile.primary) lines.Add(tile.NavigationUri + "\t" + tile.Data.Title + "\t" + tile.Data.BackgroundImage);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(StartScreen));
            File.WriteAllLines(StartScreen, lines);
        }

        ShellTile(Uri navigationUri, bool primary)
        {
            NavigationUri = navigationUri;
            this.primary = primary;
            Data = new StandardTileData();
        }

        public static IEnumerable<ShellTile> ActiveTiles
        {
            get
            {
                lock (tiles)
                {
                    return tiles.ToArray();
                }
            }
        }

        public Uri NavigationUri { get; private set; }

        /// <summary>Host: what the tile shows now (its data as created, then updated).</summary>
        public StandardTileData Data { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (navigationUri == null)
            {
                throw new ArgumentNullException("navigationUri");
            }
            if (initialData == null)
            {
                throw new ArgumentNullException("initialData");
            }
            ShellTile tile = new ShellTile(navigationUri, false);
            lock (tiles)
            {
                foreach (ShellTile existing in tiles)
                {
                    if (existing.NavigationUri.ToString() == navigationUri.ToString())
                    {
                        throw new InvalidOperationException("A tile with this NavigationUri already exists.");
                    }
                }
                tile.Merge(initialData);
                tiles.Add(tile);
                Save();
            }
            // Pinning here only prints the tile; on the phone Create leaves the app for the Start
            // screen, which deactivates it.
            Screen.Show("Tile pinned: " + tile.Describe());
        }

        /// <summary>
        /// Update changes the tile in memory only and writes no file in this stub, so a restart
        /// reads what Save wrote at the last Create or Delete; the phone keeps the update.
        /// </summary>
        public void Update(ShellTileData data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            lock (tiles)
            {
                Merge(data);
            }
            Screen.Show("Tile updated: " + Describe());
        }

        public void Delete()
        {
            if (primary)
            {
                throw new InvalidOperationException("The application's own tile cannot be deleted.");
            }
            lock (tiles)
            {
                if (!tiles.Remove(this))
                {
                    throw new InvalidOperationException("The tile has already been deleted.");
                }
                Save();
            }
            Screen.Show("Tile removed: " + NavigationUri);
        }

        // As on the phone, a property left null keeps the tile's current value.
        void Merge(ShellTileData data)
        {
            if (data.Title != null)
            {
                Data.Title = data.Title;
            }
            StandardTileData standard = data as StandardTileData;
            if (standard == null)
            {
                return;
            }
            if (standard.BackgroundImage != null)
            {
                Data.BackgroundImage = standard.BackgroundImage;
            }
            if (standard.Count != null)
            {
                Data.Count = standard.Count;
            }
            if (standard.BackTitle != null)
            {
                Data.BackTitle = standard.BackTitle;
            }
            if (standard.BackContent != null)
            {
                Data.BackContent = standard.BackContent;
            }
            if (standard.BackBackgroundImage != null)
            {
                Data.BackBackgroundImage = standard.BackBackgroundImage;
            }
        }

        string Describe()
        {
            StringBuilder text = new StringBuilder();
            text.Append(NavigationUri);
            text.Append(" title=\"").Append(Data.Title).Append('"');
            if (Data.Count != null && Data.Count != 0)
            {
                text.Append(" count=").Append(Data.Count);
            }
            if (Data.BackgroundImage != null)
            {
                text.Append(" image=").Append(Data.BackgroundImage);
            }
            if (!string.IsNullOrEmpty(Data.BackTitle) || !string.IsNullOrEmpty(Data.BackContent))
            {
                text.Append(" back=\"").Append(Data.BackTitle).Append(' ').Append(Data.BackContent).Append('"');
            }
            return text.ToString();
        }
    }
}
