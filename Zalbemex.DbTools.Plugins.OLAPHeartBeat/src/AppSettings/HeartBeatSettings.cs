/*
 * Holds the OLAP heart-beat plugin's per-user options: two time filters, two integer settings for
 * the online graphics, and several on/off display flags, each with a default given as a string.
 * Every property reads and writes the inherited indexer under a string key equal to its own name,
 * and casts the boxed value back to its declared type. The attribute on the class sends loading
 * and saving to HeartBeatSettingsProvider, so the values are stored under that provider's registry
 * subkey. Callers normally share one instance through Default.
 */
using Zalbemex.DbTools.Common;

namespace Zalbemex.DbTools.Plugins.OLAPHeartBeat.AppSettings {
    
    
    /// <summary>
    /// Ties this class to HeartBeatSettingsProvider, so persisted values come from and go to the
    /// registry path that provider builds, not to a config file.
    /// </summary>
    [global::System.Configuration.SettingsProviderAttribute(typeof(HeartBeatSettingsProvider))]
    public sealed class HeartBeatSettings : global::Zalbemex.DbTools.Common.AppSettings.CustomAppSettingsBase {
        
        /// <summary>
        /// Created once, when the type is initialised; every read of Default returns this same
        /// object, so a change made through it is seen by all callers in the process.
        /// </summary>
        private static HeartBeatSettings _defaultInstance = new HeartBeatSettings();
        
        /// <summary>
        /// Public so that a separate instance can be made, but it does not share values with
        /// Default.
        /// </summary>
        public HeartBeatSettings() {
        }
        
        public static HeartBeatSettings Default {
            get {
                return _defaultInstance;
            }
        }
        
        /// <summary>
        /// Only this property has a published name that differs from its property name; the indexer
        /// key still uses the property name.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [PublishedName("Normalize to hour")]
        public bool NormalizeToHour {
            get {
                // The key string must stay equal to the property name; renaming one without the
                // other breaks the lookup, and the unboxing cast throws if the stored value is not
                // a bool.
                return ((bool)(this["NormalizeToHour"]));
            }
            set {
                this["NormalizeToHour"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [PublishedName("ShowSunday")]
        public bool ShowSunday {
            get {
                return ((bool)(this["ShowSunday"]));
            }
            set {
                this["ShowSunday"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [PublishedName("ShowSaturday")]
        public bool ShowSaturday {
            get {
                return ((bool)(this["ShowSaturday"]));
            }
            set {
                this["ShowSaturday"] = value;
            }
        }
        
        /// <summary>
        /// With the default 0 here and 24 in HourFilterTo, the filter covers the whole day; no
        /// check here keeps From at or below To.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        [PublishedName("HourFilterFrom")]
        public int HourFilterFrom {
            get {
                return ((int)(this["HourFilterFrom"]));
            }
            set {
                this["HourFilterFrom"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("24")]
        [PublishedName("HourFilterTo")]
        public int HourFilterTo {
            get {
                return ((int)(this["HourFilterTo"]));
            }
            set {
                this["HourFilterTo"] = value;
            }
        }
        
        /// <summary>
        /// Integer defaults are written as strings and turned into ints when the setting is first
        /// read; the unit is not stated here.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("2")]
        [PublishedName("RefreshOnlineGraphics")]
        public int RefreshOnlineGraphics {
            get {
                return ((int)(this["RefreshOnlineGraphics"]));
            }
            set {
                this["RefreshOnlineGraphics"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("120")]
        [PublishedName("HistoryOnlineGraphics")]
        public int HistoryOnlineGraphics {
            get {
                return ((int)(this["HistoryOnlineGraphics"]));
            }
            set {
                this["HistoryOnlineGraphics"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [PublishedName("DisplayNetwork")]
        public bool DisplayNetwork {
            get {
                return ((bool)(this["DisplayNetwork"]));
            }
            set {
                this["DisplayNetwork"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        [PublishedName("ShowSmiles")]
        public bool ShowSmiles {
            get {
                return ((bool)(this["ShowSmiles"]));
            }
            set {
                this["ShowSmiles"] = value;
            }
        }
        
        /// <summary>
        /// Off by default, unlike DisplayNetwork and ShowSmiles, which start on.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [PublishedName("ShowLocks")]
        public bool ShowLocks {
            get {
                return ((bool)(this["ShowLocks"]));
            }
            set {
                this["ShowLocks"] = value;
            }
        }
        
        /// <summary>
        /// Defaults to False, so unless the user changes it the setting starts out off.
        /// </summary>
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        [PublishedName("UseUniversalTime")]
        public bool UseUniversalTime {
            get {
                return ((bool)(this["UseUniversalTime"]));
            }
            set {
                this["UseUniversalTime"] = value;
            }
        }
    }
}
