/*
 * Shows the shared energy view for one group, taken from the navigation parameters in
 * Prepare(parameter) and used for the accent colour, so AccentingColor needs that group set first;
 * the nested parameter class adds the group to the base energy parameters.
 */
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels
{
	public class GroupEnergyViewModel : EnergyViewModel<GroupEnergyViewModel.NavigationParams>, IAccentingColor
	{
		public Color AccentingColor
		{
			get
			{
				return Group.Settings.DisplayColor;
			}
		}

		public GroupEntity Group { get; private set; }

		public override void Prepare()
		{
			base.Prepare();
			Title = Resources.TitleEnergy;
		}

		public override void Prepare(NavigationParams parameter)
		{
			base.Prepare(parameter);
			Group = parameter.Group;
		}

		public class NavigationParams : EnergyViewModel<GroupEnergyViewModel.NavigationParams>.NavigationParams
		{
			public GroupEntity Group { get; set; }
		}
	}
}
