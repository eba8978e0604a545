/*
 * Carries a title and a URL for a web view screen, both copied from the navigation parameters in
 * Prepare.
 */
using MvvmCross.ViewModels;
using LorroTro.App.Core.Base;

namespace LorroTro.App.Core.ViewModels
{
    public class WebViewViewModel : BaseViewModel, IMvxViewModel<WebViewViewModel.NavigationParams>
    {
        public class NavigationParams
        {
            public string Title { get; set; }
            public string Url { get; set; }
        }

        private string _url;

        /// <summary>
        /// Raises a change notification on every assignment, even when the value is the same.
        /// </summary>
        public string Url
        {
            get { return _url; }
            set
            {
                _url = value;
                RaisePropertyChanged(() => Url);
            }
        }

        public void Prepare(NavigationParams parameter)
        {
            Title = parameter.Title;
            Url = parameter.Url;
        }
    }
}
