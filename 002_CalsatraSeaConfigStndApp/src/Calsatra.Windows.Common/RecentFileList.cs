using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Calsatra.Windows.Common
{
    /// <summary>
    /// Most-recently-used file list inside a menu: placed among the items of a <see cref="MenuItem"/>, it shows as a
    /// separator followed by one numbered item per recent file. The list is one per program (all instances share it)
    /// and is kept in a text file in the user's local application data.
    /// </summary>
    public class RecentFileList : Separator
    {
        /// <summary>
        /// Nine files keep the access keys _1 to _9 single-digit.
        /// </summary>
        private const int MaxNumberOfFiles = 9;

        private readonly List<MenuItem> fileItems = new List<MenuItem>();
        private MenuItem parentMenu;
        private bool isMenuEnabled = true;

        public class MenuClickEventArgs : EventArgs
        {
            public MenuClickEventArgs(string filepath)
            {
                Filepath = filepath;
            }

            public string Filepath { get; }
        }

        /// <summary>Raised when the user picks a recent file.</summary>
        public event EventHandler<MenuClickEventArgs> MenuClick;

        public RecentFileList()
        {
            // Hidden until there is at least one file to show.
            Visibility = Visibility.Collapsed;
            // Parent is only known once the element is loaded. Loaded can fire again, so
            // HookParentMenu guards against hooking twice.
            Loaded += (s, e) => HookParentMenu();
        }

        /// <summary>Enables or disables the file items (the list still shows).</summary>
        public bool IsMenuEnabled
        {
            get => isMenuEnabled;
            set
            {
                isMenuEnabled = value;
                foreach (var item in fileItems)
                {
                    item.IsEnabled = value;
                }
            }
        }

        /// <summary>Puts the file at the top of the list.</summary>
        public void InsertFile(string filepath)
        {
            if (string.IsNullOrEmpty(filepath))
            {
                return;
            }

            var files = Load();
            // Matched case-insensitively, so re-adding a file moves it to the top instead of
            // duplicating it.
            files.RemoveAll(f => string.Equals(f, filepath, StringComparison.OrdinalIgnoreCase));
            files.Insert(0, filepath);
            Save(files.Take(MaxNumberOfFiles).ToList());
        }

        /// <summary>
        /// Keyed by entry-assembly name, so each program keeps its own list, shared by all its
        /// instances.
        /// </summary>
        private static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Calsatra",
            Assembly.GetEntryAssembly()?.GetName().Name ?? "Calsatra", "RecentFiles.txt");

        private static List<string> Load()
        {
            try
            {
                // Blank lines are dropped. Any IOException gives an empty list instead of failing.
                return File.Exists(StorePath) ? File.ReadAllLines(StorePath).Where(l => l.Length > 0).ToList() : new List<string>();
            }
            catch (IOException)
            {
                return new List<string>();
            }
        }

        private static void Save(List<string> files)
        {
            // Creates the folder on first save; this does nothing if it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath));
            File.WriteAllLines(StorePath, files);
        }

        private void HookParentMenu()
        {
            if (parentMenu != null || !(Parent is MenuItem menu))
            {
                return;
            }

            parentMenu = menu;
            // Reloading on every submenu open picks up files added by other instances.
            parentMenu.SubmenuOpened += (s, e) => RefreshItems();
            RefreshItems();
        }

        private void RefreshItems()
        {
            // The previous items are removed first, so refreshes do not stack duplicates.
            foreach (var item in fileItems)
            {
                parentMenu.Items.Remove(item);
            }
            fileItems.Clear();

            var files = Load();
            int index = parentMenu.Items.IndexOf(this);
            for (int i = 0; i < files.Count; i++)
            {
                string file = files[i];
                var item = new MenuItem
                {
                    Header = $"_{i + 1} {Path.GetFileName(file).Replace("_", "__")}",
                    ToolTip = file,
                    IsEnabled = isMenuEnabled
                };
                // file is a per-iteration local, so each handler captures its own path.
                item.Click += (s, e) => MenuClick?.Invoke(this, new MenuClickEventArgs(file));
                // ++index places the items straight after this separator, in list order.
                parentMenu.Items.Insert(++index, item);
                fileItems.Add(item);
            }

            Visibility = files.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
