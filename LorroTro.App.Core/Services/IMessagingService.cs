/*
 * User messaging: config-driven action sheets, alerts and prompts, a loading indicator shown with
 * a message and hidden by a separate call, and snackbar or toast text.
 */
using LorroTro.App.Core.Interactions;

namespace LorroTro.App.Core.Services
{
    public interface IMessagingService
    {
        #region Methods

        void ActionSheet(ActionSheetConfig config);

        void Alert(AlertConfig config);

        void HideLoading();

        void Prompt(PromptConfig config);

        void ShowLoading(string message);

        void Snackbar(string message);

        void Toast(string message);

        #endregion
    }
}
