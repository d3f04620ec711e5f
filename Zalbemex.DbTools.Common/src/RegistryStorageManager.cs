/*
 * Keeps a list of value collections under a key of HKEY_CURRENT_USER, with one numbered subkey per
 * item. Load empties the shared Items list and refills it in numeric subkey order, creating each
 * item as RecentItemType. Save replaces the whole key tree, renumbering the items 0, 1, 2 and so
 * on. RecentItemType must be set before Load, because items already loaded keep their type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Win32;

namespace Zalbemex.DbTools.Common
{
    /// <summary>
    /// Keeps a list of items under a key of HKEY_CURRENT_USER: each item is a numbered subkey
    /// holding its values, and is loaded back as RecentItemType.
    /// </summary>
    public class RegistryStorageManager
    {
        /// <summary>
        /// The type is created with Activator.CreateInstance and cast to HashbasedValueCollection,
        /// so it needs a public parameterless constructor and that base class.
        /// </summary>
        private Type _recentItemType = typeof(HashbasedValueCollection);
        private List<HashbasedValueCollection> _items = new List<HashbasedValueCollection>();

        public Type RecentItemType
        {
            get { return _recentItemType; }
            set { _recentItemType = value; }
        }

        public List<HashbasedValueCollection> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Replaces the items with the ones stored under the path; a missing key gives none.
        /// </summary>
        public void Load(string path)
        {
            // The list is cleared before the key is opened, so a missing key leaves it empty
            // rather than holding older items.
            _items.Clear();
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                if (key == null)
                    return;
                List<string> names = new List<string>(key.GetSubKeyNames());
                // Sorting by number keeps the saved order, so "10" comes after "2" where ordinal
                // order would put it first.
                names.Sort(delegate(string a, string b) { return CompareNumbers(a, b); });
                foreach (string name in names)
                {
                    using (RegistryKey itemKey = key.OpenSubKey(name))
                    {
                        HashbasedValueCollection item = (HashbasedValueCollection)Activator.CreateInstance(_recentItemType);
                        foreach (string valueName in itemKey.GetValueNames())
                            item[valueName] = itemKey.GetValue(valueName);
                        _items.Add(item);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the items under the path, replacing what was stored there.
        /// </summary>
        public void Save(string path)
        {
            // Deleting the tree first drops items that were removed from the list. The false
            // argument makes a missing key no error.
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                for (int i = 0; i < _items.Count; i++)
                {
                    using (RegistryKey itemKey = key.CreateSubKey(i.ToString(CultureInfo.InvariantCulture)))
                    {
                        foreach (string name in _items[i].Names)
                        {
                            object value = _items[i][name];
                            // An int is stored as an int, and any other value as an
                            // invariant-culture string. Null values are skipped, so they read back
                            // as absent.
                            if (value is int)
                                itemKey.SetValue(name, value);
                            else if (value != null)
                                itemKey.SetValue(name, Convert.ToString(value, CultureInfo.InvariantCulture));
                        }
                    }
                }
            }
        }

        private static int CompareNumbers(string a, string b)
        {
            int x, y;
            if (int.TryParse(a, out x) && int.TryParse(b, out y))
                return x.CompareTo(y);
            return string.CompareOrdinal(a, b);
        }
    }
}
