/*
 * Generic list screen whose title comes from navigation; a null, empty or whitespace-only Title
 * leaves the current title in place.
 */
using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.ViewModels {
	public class EditAccountOptionsViewModel : ListViewModel<BaseModel, EditAccountOptionsViewModel.NavigationParams> {
		public override void Prepare(NavigationParams parameter) {
			base.Prepare(parameter);

			if (!string.IsNullOrWhiteSpace(parameter.Title)) {
				Title = parameter.Title;
			}
		}

		public class NavigationParams : ListViewModel<BaseModel, NavigationParams>.NavigationParams {
			public string Title { get; set; }
		}
	}
}
