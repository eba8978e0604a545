/*
 * Support screen for one device. It loads the device's support categories from the API and sends
 * the completed form as an issue report for that device. It reuses the base support form's request
 * type, category, comments, email and viewed articles, and needs Device set by Prepare before
 * loading or submitting.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross.ViewModels;

using LorroTro.Api.Private.Entities;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Interfaces;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Data.Entities;
using LorroTro.App.Data.Schema;

namespace LorroTro.App.Core.ViewModels {
	public class DeviceSupportViewModel : SupportViewModel, IMvxViewModel<DeviceSupportViewModel.NavigationParams>, IAccentingColor {
		public Color AccentingColor => Device.Settings.DisplayColor;
		public DeviceEntity Device { get; private set; }
		/// <summary>
		/// The hint depends on whether the selected request type's Data is the string "question";
		/// the cast assumes Data is a string.
		/// </summary>
		public override string EnterCommentsHint => (string)SelectedRequestType.Data == "question" ? Resources.HintDescribeQuestion : Resources.HintDescribeIssue;
		public override string Title => Resources.TitleSupport;

		public override Task<SupportOptionsEntity> LoadDataAsync() {
			return ApiClient.Support.GetCategoriesForDeviceAsync(Device.UUID);
		}

		public override async Task SubmitRequestAsync() {
			// Questions, and issues with no category chosen, are filed as "Other". Email is sent
			// empty when it matches the signed-in user's address, and HasTried lists the links of
			// the articles the user opened.
			SupportRequestEntity request = new SupportRequestEntity {
				Category = (string)SelectedRequestType.Data == "question" || SelectedCategory == null ? "Other" : SelectedCategory.Text,
				Comments = Comments,
				Email = EmailAddress.Equals(ActiveUser.EmailAddress) ? string.Empty : EmailAddress,
				HasTried = Articles.Where(a => a.HasArticleBeenViewed).Select(a => a.Link).ToArray(),
				Regarding = "device",
				RequestType = (string)SelectedRequestType.Data
			};

			await ApiClient.Devices.ReportIssueAsync(Device.UUID, request).ConfigureAwait(false);
		}

		public void Prepare(NavigationParams parameter) {
			Device = parameter.Device;
		}

		public class NavigationParams {
			public DeviceEntity Device { get; set; }
		}
	}
}
