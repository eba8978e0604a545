/*
 * A support form for the app itself. The comment hint follows the selected request type, the
 * categories come from the support API, and submitting sends one request built from the form
 * fields.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.Api.Private.Entities;
using LorroTro.Api.Private.Interfaces;

namespace LorroTro.App.Core.ViewModels
{
    public class AppSupportViewModel : SupportViewModel
    {
        public override string EnterCommentsHint
        {
            get
            {
                // The request type's Data is read as a string; any value other than question or
                // feedback gets the issue hint.
                switch ((string)SelectedRequestType.Data)
                {
                    case "question":
                        return Resources.HintDescribeQuestion;
                    case "feedback":
                        return Resources.HintEnterFeedback;
                    default:
                        return Resources.HintDescribeIssue;
                }
            }
        }

        public override string Title
            => Resources.TitleFeedbackAndSupport;

        public override Task<SupportOptionsEntity> LoadDataAsync()
            => ApiClient.Support.GetCategoriesAsync();

        public override async Task SubmitRequestAsync()
        {
            // Questions, and requests with no category chosen, are filed under Other. The email is
            // sent empty when it equals the active user's own address, so only a different address
            // is passed on. HasTried carries the links of the articles the user opened.
            var request = new SupportRequestEntity
            {
                Category = ((string)SelectedRequestType.Data == "question" || SelectedCategory == null) ? "Other" : SelectedCategory.Text,
                Comments = Comments,
                Email = (EmailAddress.Equals(ActiveUser.EmailAddress)) ? String.Empty : EmailAddress,
                HasTried = Articles.Where(a => a.HasArticleBeenViewed).Select(a => a.Link).ToArray(),
                Regarding = "app",
                RequestType = (string)SelectedRequestType.Data
            };

            await ApiClient.Support.SubmitAsync(request).ConfigureAwait(false);
        }
    }
}
