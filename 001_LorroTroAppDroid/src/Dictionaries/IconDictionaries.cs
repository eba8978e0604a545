using System.Collections.Generic;
using LorroTro.App.Core.Schema;

namespace LorroTro.App.Droid.Dictionaries
{
    /// <summary>
    /// Maps each app icon value to its drawable. Adding a value to Icon without an entry here makes
    /// the indexer throw when that icon is shown.
    /// </summary>
    public static class IconDictionaries
    {
        /*
         * Icons
         */
        public static Dictionary<Icon, int> Icons { get; } = new Dictionary<Icon, int>()
        {
            { Icon.Add, Resource.Drawable.ic_add },
            { Icon.Analytics, Resource.Drawable.ic_analytics },
            { Icon.ArrowBackward, Resource.Drawable.ic_arrow_backward },
            { Icon.ArrowDown, Resource.Drawable.ic_arrow_down },
            { Icon.ArrowForward, Resource.Drawable.ic_arrow_forward },
            { Icon.ArrowUp, Resource.Drawable.ic_arrow_up },
            { Icon.Back, Resource.Drawable.ic_back },
            { Icon.BarChart, Resource.Drawable.ic_bar_chart },
            { Icon.Calendar, Resource.Drawable.ic_calendar },
            { Icon.Close, Resource.Drawable.ic_close },
            { Icon.Copy, Resource.Drawable.ic_copy },
            { Icon.Devices, Resource.Drawable.ic_devices },
            { Icon.Dismiss, Resource.Drawable.ic_dismiss },
            { Icon.Edit, Resource.Drawable.ic_edit },
            { Icon.Email, Resource.Drawable.ic_mail },
            { Icon.Energy0, Resource.Drawable.ic_battery_0 },
            { Icon.Energy50, Resource.Drawable.ic_battery_50 },
            { Icon.Energy100, Resource.Drawable.ic_battery_100 },
            { Icon.Error, Resource.Drawable.ic_error },
            { Icon.Faq, Resource.Drawable.ic_faq },
            { Icon.Help, Resource.Drawable.ic_help },
            { Icon.Home, Resource.Drawable.ic_home },
            { Icon.Info, Resource.Drawable.ic_info },
            { Icon.Last, Resource.Drawable.ic_last },
            { Icon.Lightning, Resource.Drawable.ic_lightning },
            { Icon.List, Resource.Drawable.ic_list },
            { Icon.MacAddress, Resource.Drawable.ic_mac_address },
            { Icon.Menu, Resource.Drawable.ic_menu },
            { Icon.More, Resource.Drawable.ic_more },
            { Icon.Next, Resource.Drawable.ic_next },
            { Icon.Online, Resource.Drawable.ic_online },
            { Icon.Pair, Resource.Drawable.ic_pair },
            { Icon.Person, Resource.Drawable.ic_person },
            { Icon.PieChart, Resource.Drawable.ic_pie_chart },
            { Icon.Plug, Resource.Drawable.ic_plug },
            { Icon.Power, Resource.Drawable.ic_power },
            { Icon.RemoveCircle, Resource.Drawable.ic_remove_circle },
            { Icon.Right, Resource.Drawable.ic_right },
            { Icon.Settings, Resource.Drawable.ic_settings },
            { Icon.SetupAssistance, Resource.Drawable.ic_setup_assistance },
            { Icon.Time, Resource.Drawable.ic_time },
            { Icon.Timer, Resource.Drawable.ic_timer },
            { Icon.Warning, Resource.Drawable.ic_warning },
            { Icon.Wifi0, Resource.Drawable.ic_wifi_0 },
            { Icon.Wifi50, Resource.Drawable.ic_wifi_50 },
            { Icon.Wifi100, Resource.Drawable.ic_wifi_100 },
            { Icon.WifiOff, Resource.Drawable.ic_wifi_off },
            { Icon.Refresh, Resource.Drawable.ic_refresh },
        };
    }
}
