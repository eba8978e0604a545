/*
 * Lists the settings of one group and opens an editor for the one tapped. Prepare adds the single
 * Display row, tagged with DisplayID. A click on that row builds a colour selector for the group
 * and navigates to EditGroupSettingsViewModel with the row's title. The group comes from the
 * navigation parameters and is saved to and restored from the instance state under GroupBundleKey.
 */
using System.Collections.Generic;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels
{
	public class GroupSettingsViewModel : ListViewModel<GenericListModel, GroupSettingsViewModel.NavigationParams>, IAccentingColor
	{
		public const string DisplayID = "display";
		public const string GroupBundleKey = "group";
		public const string ParentViewModelBundleKey = "parent_view_model";

		public Color AccentingColor
		{
			get
			{
				return Group.Settings.DisplayColor;
			}
		}

		public GroupEntity Group { get; private set; }

		public override void OnItemClicked(GenericListModel item)
		{
			base.OnItemClicked(item);

			// Rows whose Data is not a string are ignored, and any string other than DisplayID
			// returns before navigating.
			if (!(item.Data is string setting))
			{
				return;
			}

			var settings = new List<EditGroupSettingModel>();

			if (setting == DisplayID)
			{
				settings.Add(new SelectGroupColorModel(Group));
			}
			else
			{
				return;
			}

			// Example: tapping Display sends one SelectGroupColorModel, and the edit page takes
			// the title of the tapped row.
			var parameters = new EditGroupSettingsViewModel.NavigationParams()
			{
				Group = Group,
				Items = settings.ToArray(),
				Title = item.Title
			};

			NavigationService.Navigate<EditGroupSettingsViewModel, EditGroupSettingsViewModel.NavigationParams>(parameters);
		}

		public override void Prepare()
		{
			base.Prepare();
			Title = Resources.TitleGroupSettings;
			GenerateGroupSettings();
		}

		public override void Prepare(NavigationParams parameter)
		{
			Group = parameter.Group;
		}

		public override void OnSaveInstanceState(IDictionary<string, object> outState)
		{
			base.OnSaveInstanceState(outState);
			outState.Add(GroupBundleKey, Group);
		}

		public override void OnRestoreSavedInstanceState(IDictionary<string, object> inState)
		{
			base.OnRestoreSavedInstanceState(inState);
			// Expects the entry written by OnSaveInstanceState; the cast requires a GroupEntity
			// under that key.
			Group = (GroupEntity)inState[GroupBundleKey];
		}

		private void GenerateGroupSettings()
		{
			Data.Add(new GenericListModel()
			{
				Title = Resources.TitleDisplay,
				Description = Resources.MessageGroupDisplayDescription,
				Icon = Icon.Brightness,
				Data = DisplayID
			});
		}

		public class NavigationParams : ListViewModel<GenericListModel, NavigationParams>.NavigationParams
		{
			public GroupEntity Group { get; set; }
		}
	}
}
