namespace DownLoadManagerEntities
{
    /// <summary>
    ///     Download settings which is used to hold key and value properties in Download manager..
    /// </summary>
    public class DownloadSettings
    {
        /// <summary>
        ///     Gets or sets settings key...
        /// </summary>
        public string Settingskey { get; set; }

        /// <summary>
        ///     Gets or sets settings Value.
        /// </summary>
        public string SettingsValue { get; set; }
    }
}
