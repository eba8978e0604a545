/*
 * Shows the user's groups and opens a group, or the add-group page, on tap. When the view is
 * created, the list is filled from ActiveUser.Groups. LoadInitialPageAsync fetches the groups from
 * the API, and UpdateCollection then reconciles Data against them by UUID on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;

namespace LorroTro.App.Core.ViewModels
{
	public class GroupsViewModel : RefreshableListViewModel<GroupModel>
	{
		/// <summary>
		/// LoadInitialPage passes to the base only once this is at least 1, that is after
		/// LoadInitialPageAsync has been entered at least once.
		/// </summary>
		private int _loadCount;

		public MvvmCross.Commands.IMvxCommand AddGroupButtonClickCommand
		{
			get;
			private set;
		}
		
		public virtual void OnAddGroupClicked()
		{
			NavigationService.Navigate<AddGroupViewModel>();
		}

		public override void OnItemClicked(GroupModel item)
		{
			base.OnItemClicked(item);

			// The tapped group's entity is passed to ViewGroupViewModel.
			var parameters = new ViewToggleableViewModel<GroupEntity>.NavigationParams()
			{
				Entity = item.Entity
			};

			NavigationService.Navigate<ViewGroupViewModel, ViewToggleableViewModel<GroupEntity>.NavigationParams>(parameters);
		}

		public override void LoadInitialPage()
		{
			// The app does not require the groups to load at startup since they can be got from the DB
			if (_loadCount < 1)
			{
				return;
			}

			base.LoadInitialPage();
		}

		public override async Task LoadInitialPageAsync()
		{
			// Counted here so that LoadInitialPage skips only the first call and lets later reloads
			// through.
			_loadCount++;
			var groups = await AppClient.Groups.GetGroupsAsync().ConfigureAwait(false);

			InvokeOnMainThread(() =>
			{
				UpdateCollection(groups);
			});
		}

		public override void Prepare()
		{
			base.Prepare();

			DataEmptyHint = Resources.HintNoGroupsFound;
			LoadingHint = Resources.MessagingLoadingGroups;
			Title = Resources.TitleGroups;
			AddGroupButtonClickCommand = new MvvmCross.Commands.MvxCommand(OnAddGroupClicked);
		}

		public override void ViewCreated()
		{
			base.ViewCreated();
			UpdateCollection(ActiveUser.Groups);
		}

		private void UpdateCollection(IEnumerable<GroupEntity> groups)
		{
			// Example: Data holds A and B, and groups holds A and C; B is removed, C is added as a
			// new GroupModel, and A keeps its existing model.
			var unknownModels = Data.Where(d => !groups.Any(g => g.UUID == d.Entity.UUID)).ToArray();
			
			if (unknownModels.Length > 0)
			{
				foreach (var group in unknownModels)
				{
					Data.Remove(group);
				}
			}
			
			var newGroups = groups.Where(g => !Data.Any(da => da.Entity.UUID == g.UUID)).ToArray();

			if (newGroups.Length > 0)
			{
				Data.AddRange(newGroups.Select(group => new GroupModel(group)));
			}

			// Raised after both passes so the empty state is checked again.
			RaisePropertyChanged(() => IsDataEmpty);
		}
	}
}
