namespace DownLoadManager.Properties
{
    /// <summary>
    /// The user settings: the current and the future download folder, and whether the update
    /// offer was refused.
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string CurrentDownloadPath
        {
            get { return ((string)(this["CurrentDownloadPath"])); }
            set { this["CurrentDownloadPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string FutureDownloadPath
        {
            get { return ((string)(this["FutureDownloadPath"])); }
            set { this["FutureDownloadPath"] = value; }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int UpdateRejected
        {
            get { return ((int)(this["UpdateRejected"])); }
            set { this["UpdateRejected"] = value; }
        }
    }
}
