/*
 * Group version of the settings editor. It shows caller-supplied setting items for one group,
 * takes the title from navigation and uses the group's display color as accent, which fails until
 * Prepare has set Group.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels {
	public class EditGroupSettingsViewModel : ListViewModel<EditGroupSettingModel, EditGroupSettingsViewModel.NavigationParams>, IAccentingColor {
		public Color AccentingColor => Group.Settings.DisplayColor;
		public GroupEntity Group { get; private set; }

		public override void Prepare(NavigationParams parameter) {
			Data.AddRange(parameter.Items);

			Group = parameter.Group;
			Title = parameter.Title;
		}

		public class NavigationParams : ListViewModel<EditGroupSettingModel, NavigationParams>.NavigationParams {
			public GroupEntity Group { get; set; }
			public string Title { get; set; }
		}
	}
}
