/*
 * Stores the host name and port of the LbServer for each user, with the defaults localhost and
 * 1234. Both are read and written through the one instance that Default returns.
 */
using System.Configuration;

namespace net.sf.loconetovertcp.lnmsgtest {
    /// <summary>
    /// The user's settings: the server that connected last.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase {
        /// <summary>
        /// Synchronized wraps the instance so that reads and writes from several threads are
        /// serialized.
        /// </summary>
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("localhost")]
        public string LbServer_Hostname {
            get { return (string)this["LbServer_Hostname"]; }
            set { this["LbServer_Hostname"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("1234")]
        public int LbServer_Port {
            get { return (int)this["LbServer_Port"]; }
            set { this["LbServer_Port"] = value; }
        }
    } // class Settings
} // namespace
