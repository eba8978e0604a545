using System.Collections.Generic;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Dictionaries;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.Models
{
    /// <summary>
    /// Colour picker for a device. Setting DisplayColor stores it in the settings and saves them.
    /// </summary>
    public class SelectDeviceColorModel : EditDeviceSettingModel
    {
        public Dictionary<Color, string> Colors => ColorDictionaries.Titles;
        public Color DisplayColor { get => Device.Settings.DisplayColor; set { Device.Settings.DisplayColor = value; OnPropertyChanged(nameof(DisplayColor)); Save(); } }
        public SelectDeviceColorModel(DeviceEntity device) : base(device) { }
    }

    /// <summary>
    /// The same picker for a group.
    /// </summary>
    public class SelectGroupColorModel : EditGroupSettingModel
    {
        public Dictionary<Color, string> Colors => ColorDictionaries.Titles;
        public Color DisplayColor { get => Group.Settings.DisplayColor; set { Group.Settings.DisplayColor = value; OnPropertyChanged(nameof(DisplayColor)); Save(); } }
        public SelectGroupColorModel(GroupEntity group) : base(group) { }
    }
}
