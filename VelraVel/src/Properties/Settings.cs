/*
 * User-scoped settings through ApplicationSettingsBase. Playing and WindowTopmost are both false
 * until changed and are read and written by name through the indexer. Default is a single
 * synchronized instance shared by the app.
 */
using System.Configuration;

namespace VelraVel.Properties
{
    /* Пользовательские настройки программы, сохраняются между запусками */
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool Playing
        {
            get { return (bool)this["Playing"]; }
            set { this["Playing"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool WindowTopmost
        {
            get { return (bool)this["WindowTopmost"]; }
            set { this["WindowTopmost"] = value; }
        }
    }
}
