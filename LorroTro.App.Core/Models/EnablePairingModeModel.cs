/*
 * A setup step whose criteria count as met from construction, so its next button works at once.
 * Its only action opens a web view with a localized title and URL. That navigation uses the
 * MvvmCross navigation service, which is resolved from the IoC container when the model is built.
 */
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.ViewModels;

namespace LorroTro.App.Core.Models
{
    public class EnablePairingModeModel : PendingCriteriaModel
    {
        private IMvxCommand _enablePairingModeClickCommand;

        /// <summary>
        /// Built on first access and cached, so every binding shares one command instance.
        /// </summary>
        public IMvxCommand EnablePairingModeClickCommand => _enablePairingModeClickCommand ?? (_enablePairingModeClickCommand = new MvxAsyncCommand(EnablePairingMode_ClickAsync));

        public string EnablePairingModeHint => Resources.MessageConfirmEnablePairingMode;

        public string EnablePairingModeTitle => Resources.HintEnablePairingMode;

        public async Task EnablePairingMode_ClickAsync()
        { 
            await NavigationService.Navigate<WebViewViewModel, WebViewViewModel.NavigationParams>(new WebViewViewModel.NavigationParams
            {
                Title = Resources.TitleEnablePairingMode,
                Url = Resources.UrlEnablePairingMode
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// Resolved by the property initializer, so the service must be registered before any
        /// instance is created.
        /// </summary>
        public IMvxNavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<IMvxNavigationService>();

        public EnablePairingModeModel(string nextButtonText) : base(nextButtonText)
        {
            // Nothing has to be satisfied on this step.
            CriteriaMet = true;
        }
    }
}
