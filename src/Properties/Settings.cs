/*
 * Keeps user-scoped settings through ApplicationSettingsBase, which loads and stores each value by
 * the property's name. Each property reads and writes the base indexer with a key identical to its
 * own name and casts the stored object to the declared type. Callers reach it all through the
 * single shared Default instance.
 */
using System.Collections.Specialized;
using System.Configuration;

namespace Server.Properties
{
    /// <summary>
    /// The user settings of the application, saved between runs. Settings that the code fills in
    /// itself when they are missing (baud rate, last used ports, dealer logo) have no default.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the instance so its settings can be read and written from several
        /// threads, and every caller gets this one wrapper through Default.
        /// </summary>
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        /// <summary>
        /// With no DefaultSettingValue, an unset value comes back as null, so callers must test for
        /// null before using it.
        /// </summary>
        [UserScopedSetting]
        public string update_version_baud_rate
        {
            // The key must match the property name exactly, typo included, and a key with no
            // matching setting makes the indexer throw. Renaming both changes the key under which
            // earlier runs stored the value.
            get { return (string)this["update_version_baud_rate"]; }
            set { this["update_version_baud_rate"] = value; }
        }

        [UserScopedSetting]
        public StringCollection Last_used_com_ports
        {
            // When unset this is null rather than an empty collection, so a new StringCollection
            // must be assigned before the first port can be added.
            get { return (StringCollection)this["Last_used_com_ports"]; }
            set { this["Last_used_com_ports"] = value; }
        }

        [UserScopedSetting]
        public string Dealer_logo_image_path
        {
            get { return (string)this["Dealer_logo_image_path"]; }
            set { this["Dealer_logo_image_path"] = value; }
        }

        /// <summary>
        /// The three remote-access settings default to 0 and empty strings. The base converts each
        /// DefaultSettingValue text to the property type, so "0" becomes the int 0 and the cast
        /// below succeeds.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Remote_access_session_id
        {
            get { return (int)this["Remote_access_session_id"]; }
            set { this["Remote_access_session_id"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Remote_access_staion_name
        {
            get { return (string)this["Remote_access_staion_name"]; }
            set { this["Remote_access_staion_name"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Remote_access_robot_serial_number
        {
            get { return (string)this["Remote_access_robot_serial_number"]; }
            set { this["Remote_access_robot_serial_number"] = value; }
        }

        /// <summary>
        /// The text default "True" is parsed to the bool true, so each flag from here through the
        /// debug window ones reads true until it is set to false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Enable_excel_file
        {
            get { return (bool)this["Enable_excel_file"]; }
            set { this["Enable_excel_file"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool debug_auto_start_enable
        {
            get { return (bool)this["debug_auto_start_enable"]; }
            set { this["debug_auto_start_enable"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Robot_sleep_mode_enable
        {
            get { return (bool)this["Robot_sleep_mode_enable"]; }
            set { this["Robot_sleep_mode_enable"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Debug_window_show_raw_data
        {
            get { return (bool)this["Debug_window_show_raw_data"]; }
            set { this["Debug_window_show_raw_data"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Debug_window_show_selection
        {
            get { return (bool)this["Debug_window_show_selection"]; }
            set { this["Debug_window_show_selection"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool Debug_window_show_graph
        {
            get { return (bool)this["Debug_window_show_graph"]; }
            set { this["Debug_window_show_graph"] = value; }
        }

        /// <summary>
        /// An int setting, and 0 is what a fresh user profile reads.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("0")]
        public int Selected_language
        {
            get { return (int)this["Selected_language"]; }
            set { this["Selected_language"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string Traslation_jason
        {
            get { return (string)this["Traslation_jason"]; }
            set { this["Traslation_jason"] = value; }
        }

        /// <summary>
        /// Unlike the flags above, these two start false.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool distance_format_feet
        {
            get { return (bool)this["distance_format_feet"]; }
            set { this["distance_format_feet"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool time_format_twelve_hours
        {
            get { return (bool)this["time_format_twelve_hours"]; }
            set { this["time_format_twelve_hours"] = value; }
        }
    }
}
