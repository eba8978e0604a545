/*
 * Translates each Icon value from the shared schema into the drawable resource ID used to show it
 * on Android. The enum name and the drawable name do not always match: Alarm uses ic_timer, Sync
 * uses ic_refresh, LibraryBooks uses ic_faq and EnergyBolt uses ic_lightning. Changing which
 * artwork an icon shows therefore means changing its entry here, not renaming a resource.
 * WifiSignal0 to WifiSignal4 each get their own drawable, so all five levels of that scale
 * resolve.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Droid.Dictionaries
{
    /// <summary>
    /// The map is filled by a collection initializer, so a duplicate Icon key throws while the
    /// class initializes, and no entry can then be read. An Icon without an entry makes the indexer
    /// throw KeyNotFoundException, while TryGetValue returns false. Adding an Icon value therefore
    /// needs a matching line here before it can be shown.
    /// </summary>
    public static class IconDictionaries
    {
        /*
         * Icons
         */
        public static Dictionary<Icon, int> Icons { get; } = new Dictionary<Icon, int>()
        {
            { Icon.AccountCircle, Resource.Drawable.ic_person },
            { Icon.Brightness, Resource.Drawable.ic_brightness },
            { Icon.CancelOutline, Resource.Drawable.ic_cancel_outline },
            { Icon.CheckCircleOutline, Resource.Drawable.ic_check_circle_outline },
            { Icon.ContactSupport, Resource.Drawable.ic_contact_support },
            { Icon.DeviceInfo, Resource.Drawable.ic_device_info },
            { Icon.Dialpad, Resource.Drawable.ic_dialpad },
            { Icon.EnergyBolt, Resource.Drawable.ic_lightning },
            { Icon.Extension, Resource.Drawable.ic_extension },
            { Icon.Face, Resource.Drawable.ic_face },
            { Icon.Group, Resource.Drawable.ic_group },
            { Icon.HelpOutline, Resource.Drawable.ic_help_outline },
            { Icon.Home, Resource.Drawable.ic_home },
            { Icon.Lock, Resource.Drawable.ic_lock },
            { Icon.Power, Resource.Drawable.ic_power },
            { Icon.PowerOff, Resource.Drawable.ic_power_off },
            { Icon.PowerSettingsNew, Resource.Drawable.ic_power_settings_new },
            { Icon.Timeline, Resource.Drawable.ic_timeline },
            { Icon.VolumeOff, Resource.Drawable.ic_volume_off },
            { Icon.VolumeUp, Resource.Drawable.ic_volume_up },
            { Icon.Boost, Resource.Drawable.ic_boost },
            { Icon.Wifi, Resource.Drawable.ic_wifi },
            { Icon.Alarm, Resource.Drawable.ic_timer },
            { Icon.History, Resource.Drawable.ic_history },
            { Icon.Edit, Resource.Drawable.ic_edit },
            { Icon.Settings, Resource.Drawable.ic_settings },
            { Icon.SystemUpdate, Resource.Drawable.ic_system_update },
            { Icon.Delete, Resource.Drawable.ic_delete },
            { Icon.AddCircle, Resource.Drawable.ic_add },
            { Icon.Help, Resource.Drawable.ic_help },
            { Icon.InfoOutline, Resource.Drawable.ic_info },
            { Icon.DeveloperMode, Resource.Drawable.ic_developer_mode },
            { Icon.LockOutline, Resource.Drawable.ic_lock_outline },
            { Icon.ExitToApp, Resource.Drawable.ic_exit_to_app },
            { Icon.Save, Resource.Drawable.ic_save },
            { Icon.Photo, Resource.Drawable.ic_photo },
            { Icon.WifiSignal0, Resource.Drawable.ic_wifi_0 },
            { Icon.WifiSignal1, Resource.Drawable.ic_wifi_signal_1 },
            { Icon.WifiSignal2, Resource.Drawable.ic_wifi_50 },
            { Icon.WifiSignal3, Resource.Drawable.ic_wifi_signal_3 },
            { Icon.WifiSignal4, Resource.Drawable.ic_wifi_100 },
            { Icon.CloudDownload, Resource.Drawable.ic_cloud_download },
            { Icon.CloudUpload, Resource.Drawable.ic_cloud_upload },
            { Icon.Configuring, Resource.Drawable.ic_configuring },
            { Icon.SearchForDevice, Resource.Drawable.ic_search_for_device },
            { Icon.Sync, Resource.Drawable.ic_refresh },
            { Icon.LiveHelp, Resource.Drawable.ic_live_help },
            { Icon.LibraryBooks, Resource.Drawable.ic_faq },
            { Icon.LockOpenOutline, Resource.Drawable.ic_lock_open_outline },
        };
    }
}
