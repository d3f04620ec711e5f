/*
 * Keeps settings as string values in a registry key under the current user, one key per provider.
 * GetPropertyValues reads each requested property from that key and leaves any property without a
 * stored value at its default, while SetPropertyValues creates the key when needed and writes each
 * non-null serialized value as a string. The key path is the common registry root followed by
 * SubKey(), which a subclass can override to get its own key.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using Microsoft.Win32;

namespace Zalbemex.DbTools.Common.AppSettings
{
    /// <summary>
    /// Keeps each setting as a value under HKEY_CURRENT_USER\GetSubKeyPath().
    /// </summary>
    public class DbToolsRegistrySettingsProvider : SettingsProvider
    {
        /// <summary>
        /// Reads follow SubKey(); assignments are dropped, so the name can't drift from the key.
        /// </summary>
        public override string ApplicationName
        {
            get { return SubKey(); }
            set { }
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            // A null or empty name falls back to the runtime type's name, because the base
            // Initialize rejects a missing name.
            base.Initialize(string.IsNullOrEmpty(name) ? GetType().Name : name, config);
        }

        public virtual string SubKey()
        {
            return GetType().Name;
        }

        protected virtual string GetSubKeyPath()
        {
            // The root ends in a backslash, so appending SubKey() gives root\TypeName by default.
            return CommonConst.strOLAPDefaultRegPath + SubKey();
        }

        public override SettingsPropertyValueCollection GetPropertyValues(SettingsContext context, SettingsPropertyCollection collection)
        {
            SettingsPropertyValueCollection values = new SettingsPropertyValueCollection();
            // OpenSubKey opens read-only and gives null when nothing was saved yet; then every
            // property keeps its default.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(GetSubKeyPath()))
            {
                foreach (SettingsProperty property in collection)
                {
                    SettingsPropertyValue value = new SettingsPropertyValue(property);
                    object stored = key == null ? null : key.GetValue(property.Name);
                    if (stored != null)
                    {
                        // The settings base deserializes from this stored value, and IsDirty false
                        // marks it as unchanged since loading.
                        value.SerializedValue = stored;
                        value.IsDirty = false;
                    }
                    values.Add(value);
                }
            }
            return values;
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(GetSubKeyPath()))
            {
                foreach (SettingsPropertyValue value in collection)
                {
                    // Null serialized values are skipped, so whatever the registry held for that
                    // setting stays.
                    if (value.SerializedValue != null)
                        key.SetValue(value.Name, Convert.ToString(value.SerializedValue));
                }
            }
        }
    }
}
