/*
 * Explains the HomeKit choice and routes from it. The help command opens a web view with the
 * HomeKit help page, the not-HomeKit command opens the device-type list, and NavigateToChooseHome
 * opens the home list.
 */
using MvvmCross.Commands;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;

namespace LorroTro.App.Core.ViewModels.iOSOnboarding
{
    public class HomeKitConfirmationViewModel : BaseViewModel
    {
        /// <summary>
        /// The Next and Not-HomeKit button labels are passed as the format arguments, so the
        /// message names the same labels the buttons show.
        /// </summary>
        public string Description => string.Format(Resources.MessageHomeKitDescription, NextButtonText, NotHomeKitButtonText);

        public IMvxCommand HelpButtonClickCommand { get; private set; }

        public string NextButtonText => Resources.ActionNext;

        public IMvxCommand NotHomeKitButtonClickCommand { get; private set; }

        public string NotHomeKitButtonText => Resources.ActionNotHomeKit;

        public string NotSureDescription => Resources.MessageHomeKitNotSure;

        public override string Title => Resources.TitleAddDevice;

        private void Help_Click()
        {
            var navArgs = new WebViewViewModel.NavigationParams
            {
                Title = Resources.TitleHomeKitHelp,
                Url = Resources.UrlHomeKitHelp
            };
            NavigationService.Navigate<WebViewViewModel, WebViewViewModel.NavigationParams>(navArgs);
        }

        private void NotHomeKit_Click()
        {
            NavigationService.Navigate<ChooseDeviceViewModel>();
        }

        public void NavigateToChooseHome()
        {
            NavigationService.Navigate<ChooseHomeViewModel>();
        }

        /// <summary>
        /// Both commands stay null until Prepare runs, so bindings made before then see no command.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            HelpButtonClickCommand = new MvxCommand(Help_Click);
            NotHomeKitButtonClickCommand = new MvxCommand(NotHomeKit_Click);
        }
    }
}
