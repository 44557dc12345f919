namespace GalleryDownloader.Properties
{
    /// <summary>
    /// The user settings of Settings.settings.
    /// </summary>
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("True")]
        public bool AutoSaveUrls
        {
            get
            {
                return ((bool)(this["AutoSaveUrls"]));
            }
            set
            {
                this["AutoSaveUrls"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool ShutdownAppOnCompletion
        {
            get
            {
                return ((bool)(this["ShutdownAppOnCompletion"]));
            }
            set
            {
                this["ShutdownAppOnCompletion"] = value;
            }
        }
    }
}
