/*
 * Backs a support request form: the user picks a request type (question or problem), may pick a
 * problem category, enters an email and comments, then submits. Prepare seeds the two request
 * types, the FAQ article and the Other category, and selects the question type. ViewAppearing
 * loads categories through the overridable LoadDataAsync while none exist. Choosing a type or
 * category rebuilds Articles. A question lists the FAQ article, and a problem lists the selected
 * category's article if it has one. Before sending, an action sheet may suggest reading an
 * unviewed article, and the overridable SubmitRequestAsync does the sending.
 */
using MvvmCross.Commands;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using LorroTro.Api.Private.Entities;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Models;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Schema;
using LorroTro.App.Core.ViewModels;

namespace LorroTro.App.Core.Base
{
    public class SupportViewModel : BaseViewModel
    {
        #region Data Members

        /// <summary>
        /// Both start empty, and their setters store null as empty, so neither field is ever null.
        /// </summary>
        private string _comments = string.Empty;

        private string _emailAddress = string.Empty;
        private bool _isDataLoading;

        private SpinnerModel _selectedCategory;
        private SpinnerModel _selectedRequestType;

        #endregion

        #region Properties

        public IMvxCommand ArticleClickCommand { get; private set; }

        public string ChooseIssueHint
        {
            get
            {
                return Resources.HintChooseIssue;
            }
        }

        public string ChooseRequestTypeHint
        {
            get
            {
                return Resources.HintChooseRequestType;
            }
        }

        public string Comments
        {
            get
            {
                return _comments;
            }
            set
            {
                // Turning null into empty keeps _comments non-null for the Equals call and for the
                // blank check in CriteriaMet.
                value = value ?? string.Empty;

                if (_comments.Equals(value))
                    return;

                _comments = value;
                RaisePropertyChanged(() => Comments);
                // CriteriaMet reads the comments, so it is re-announced with them.
                RaisePropertyChanged(() => CriteriaMet);
            }
        }

        public string CommentsHint
        {
            get
            {
                return Resources.HintComments;
            }
        }

        public MvvmCross.ViewModels.MvxObservableCollection<TroubleshootingArticleModel> Articles { get; } = new MvvmCross.ViewModels.MvxObservableCollection<TroubleshootingArticleModel>();

        public MvvmCross.ViewModels.MvxObservableCollection<SpinnerModel> Categories { get; } = new MvvmCross.ViewModels.MvxObservableCollection<SpinnerModel>();

        public bool CriteriaMet
        {
            get
            {
                // Submitting needs an email the users client accepts and comments that are not
                // blank; whitespace alone does not count.
                return AppClient.Users.IsEmailAddressValid(EmailAddress) && !string.IsNullOrWhiteSpace(Comments);
            }
        }

        public string EmailAddress
        {
            get
            {
                return _emailAddress;
            }
            set
            {
                value = value ?? string.Empty;

                if (_emailAddress.Equals(value))
                    return;

                _emailAddress = value;
                RaisePropertyChanged(() => EmailAddress);
                // CriteriaMet reads the email, so it is re-announced with it.
                RaisePropertyChanged(() => CriteriaMet);
            }
        }

        public string EmailAddressHint
        {
            get
            {
                return Resources.HintEmailAddress;
            }
        }

        /// <summary>
        /// There is no setter, so this is null unless a subclass overrides it. It is re-announced
        /// whenever the request type changes.
        /// </summary>
        public virtual string EnterCommentsHint { get; }

        public TroubleshootingArticleModel FaqArticles { get; private set; }

        public bool IsDataLoading
        {
            get
            {
                return _isDataLoading;
            }
            set
            {
                if (_isDataLoading == value)
                    return;

                _isDataLoading = value;
                RaisePropertyChanged(() => IsDataLoading);
            }
        }

        public string MiddleMessage
        {
            get
            {
                return Resources.MessagingLoading;
            }
        }

        public SpinnerModel OtherOption { get; private set; }

        public SpinnerModel SelectedCategory
        {
            get
            {
                return _selectedCategory;
            }
            set
            {
                // Changes are ignored unless the problem type is selected and categories are
                // loaded, so question mode never alters the category or Articles.
                if (!ShowCategories || _selectedCategory == value)
                    return;

                _selectedCategory = value;
                RaisePropertyChanged(() => SelectedCategory);

                Articles.Clear();

                // Only a category with a link carries an article. For any other, such as
                // OtherOption whose Data is never set, Articles is left empty.
                if (_selectedCategory.Data is TroubleshootingArticleModel model)
                    Articles.Add(model);
            }
        }

        public SpinnerModel SelectedRequestType
        {
            get
            {
                return _selectedRequestType;
            }
            set
            {
                if (_selectedRequestType == value)
                    return;

                _selectedRequestType = value;
                RaisePropertyChanged(() => SelectedRequestType);
                RaisePropertyChanged(() => ShowCategories);
                RaisePropertyChanged(() => EnterCommentsHint);

                // Data holds the string keys question and problem added in Prepare, and the cast
                // expects a string.
                var requestType = (string)_selectedRequestType.Data;

                if (requestType == "question")
                {
                    // A question always lists exactly the FAQ article.
                    Articles.Clear();
                    Articles.Add(FaqArticles);
                }
                else if (requestType == "problem")
                {
                    // Switching to a problem selects the first category when one is loaded. The
                    // selection is cleared first so that its article replaces the FAQ article even
                    // when that category was already selected.
                    _selectedCategory = null;
                    // With no categories loaded, Articles keeps whatever it held, for example the
                    // FAQ article.
                    if (Categories.Count > 0)
                        SelectedCategory = Categories[0];
                }
            }
        }

        public bool ShowArticles
        {
            get
            {
                return Articles.Count > 0;
            }
        }

        public bool ShowCategories
        {
            get
            {
                // Categories are shown only for a problem, and only once loading has produced
                // some.
                return ((string)SelectedRequestType.Data) == "problem" && Categories.Count > 0;
            }
        }

        public MvvmCross.ViewModels.MvxObservableCollection<SpinnerModel> RequestTypes { get; } = new MvvmCross.ViewModels.MvxObservableCollection<SpinnerModel>();

        public IMvxCommand SubmitButtonClickCommand { get; private set; }

        public string SubmitButtonText
        {
            get
            {
                return Resources.ActionSubmitRequest;
            }
        }

        #endregion

        #region Methods

        private void Article_Click(TroubleshootingArticleModel item)
        {
            NavigateToArticle(item);
        }

        /// <summary>
        /// Subscribed in AddEventHandlers, so ShowArticles follows every clear and add on Articles.
        /// </summary>
        private void Articles_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => ShowArticles);
        }

        private void SubmitButton_Click()
        {
            ActionSheetConfig config;

            // For a question, the sheet appears only until the FAQ article has been opened once;
            // after that the request is sent straight away.
            if ((string)SelectedRequestType.Data == "question")
            {
                if (!FaqArticles.HasArticleBeenViewed)
                {
                    config = new ActionSheetConfig
                    {
                        Title = Resources.TitleJustASec,
                        Message = Resources.MessageTryFaq,
                        CancelButtonText = Resources.ActionCancel,
                        Items =
                        {
                            new ActionSheetItem
                            {
                                Text = Resources.ActionViewFaq,
                                ClickAction = () =>
                                {
                                    NavigateToArticle(FaqArticles);
                                }
                            },
                            new ActionSheetItem
                            {
                                Text = Resources.ActionSubmitAnyway,
                                ClickAction = () =>
                                {
                                    SubmitRequest();
                                }
                            }
                        }
                    };

                    MessagingService.ActionSheet(config);
                }
                else
                {
                    SubmitRequest();
                }
            }
            else
            {
                // For a problem, the sheet appears only if the selected category has an article
                // not yet opened. The Other option, or a category without a link, submits straight
                // away.
                if (SelectedCategory?.Data is TroubleshootingArticleModel model && !model.HasArticleBeenViewed)
                {
                    var cancelText = Resources.ActionCancel;

                    config = new ActionSheetConfig
                    {
                        Title = Resources.TitleJustASec,
                        Message = Articles.Count > 1 ? string.Format(Resources.MessageTryTroubleshootingPlural, cancelText) : Resources.MessageTryTroubleshootingSingular,
                        CancelButtonText = cancelText,
                    };

                    // The view article item is offered only when exactly one article is listed,
                    // but submit anyway is always offered.
                    if (Articles.Count == 1)
                    {
                        config.Items.Add(new ActionSheetItem
                        {
                            Text = Resources.ActionViewArticle,
                            ClickAction = () =>
                            {
                                NavigateToArticle(model);
                            }
                        });
                    }

                    config.Items.Add(new ActionSheetItem
                    {
                        Text = Resources.ActionSubmitAnyway,
                        ClickAction = () =>
                        {
                            SubmitRequest();
                        }
                    });

                    MessagingService.ActionSheet(config);
                }
                else
                {
                    SubmitRequest();
                }
            }
        }

        public override void AddEventHandlers()
        {
            base.AddEventHandlers();

            Articles.CollectionChanged += Articles_CollectionChanged;
        }

        /// <summary>
        /// The IsDataLoading guard stops a second load from starting while one is still running,
        /// for example if the view appears again quickly.
        /// </summary>
        public async void LoadData()
        {
            if (IsDataLoading)
                return;

            IsDataLoading = true;
            await AppCore.RunTaskAsync(LoadDataAndUpdateAsync).ConfigureAwait(false);
            IsDataLoading = false;
        }

        public virtual Task<SupportOptionsEntity> LoadDataAsync()
        {
            // Returns null here, which LoadDataAndUpdateAsync treats as no categories; subclasses
            // override it to fetch the support options.
            return Task.FromResult<SupportOptionsEntity>(null);
        }

        public async Task LoadDataAndUpdateAsync()
        {
            var response = await LoadDataAsync().ConfigureAwait(false);

            // A null response, null categories or an empty array leave Categories untouched, so
            // the next ViewAppearing tries again.
            if (response == null || response.Categories == null || response.Categories.Length < 1)
                return;

            UpdateCollection(response.Categories);
            // ShowCategories depends on the category count, so it is re-announced after filling.
            RaisePropertyChanged(() => ShowCategories);
        }

        public override void RemoveEventHandlers()
        {
            base.RemoveEventHandlers();

            Articles.CollectionChanged -= Articles_CollectionChanged;
        }

        public async void SubmitRequest()
        {
            MessagingService.ShowLoading(Resources.MessagingSubmittingRequest);
            // The loading message is hidden after the awaited submit whatever the outcome. The
            // confirmation alert appears only for a true result, and dismissing it closes this
            // screen.
            var success = await AppCore.RunTaskAsync(SubmitRequestAsync).ConfigureAwait(false);
            MessagingService.HideLoading();

            if (success)
            {
                MessagingService.Alert(new AlertConfig
                {
                    Title = Resources.TitleRequestSubmitted,
                    Message = Resources.MessageRequestSuccessful,
                    OkButtonText = Resources.ActionOk,
                    DismissedAction = () =>
                    {
                        NavigationService.Close(this);
                    }
                });
            }
        }

        public virtual Task SubmitRequestAsync()
        {
            // Sends nothing here and completes at once; subclasses override it to send the
            // request.
            return Task.FromResult<bool>(true);
        }

        public override void Prepare()
        {
            base.Prepare();

            // The email starts from the active user and stays editable; the setter stores null as
            // empty.
            EmailAddress = ActiveUser.EmailAddress;

            OtherOption = new SpinnerModel
            {
                Text = Resources.HintOther
            };

            FaqArticles = new TroubleshootingArticleModel
            {
                Title = Resources.TitleFaqs,
                Link = Resources.UrlFaqs,
                Icon = Icon.LibraryBooks
            };

            RequestTypes.Add(new SpinnerModel
            {
                Text = Resources.HintQuestion,
                Data = "question"
            });

            RequestTypes.Add(new SpinnerModel
            {
                Text = Resources.HintIssue,
                Data = "problem"
            });

            // Choosing the question type by default also fills Articles with the FAQ article
            // through the SelectedRequestType setter.
            SelectedRequestType = RequestTypes[0];

            ArticleClickCommand = new MvxCommand<TroubleshootingArticleModel>(Article_Click);
            SubmitButtonClickCommand = new MvxCommand(SubmitButton_Click);
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();

            // Categories load only while none exist, so returning to the screen does not reload
            // them.
            if (Categories.Count < 1)
                LoadData();
        }

        private void NavigateToArticle(TroubleshootingArticleModel model)
        {
            var parameter = new WebViewViewModel.NavigationParams
            {
                Title = model.Title,
                Url = model.Link
            };

            // The navigation task is discarded rather than awaited, so the article is marked
            // viewed as soon as navigation starts. From then on, the submit sheet no longer
            // suggests it.
            var _ = NavigationService.Navigate<WebViewViewModel, WebViewViewModel.NavigationParams>(parameter).ConfigureAwait(false);

            model.HasArticleBeenViewed = true;
        }

        private void UpdateCollection(IEnumerable<SupportContentCategoryEntity> categories)
        {
            // Categories are cleared before the new items are built. If the source yields none,
            // the list stays empty and no category is selected.
            Categories.Clear();

            var items = new List<SpinnerModel>();

            foreach (var category in categories)
            {
                var item = new SpinnerModel
                {
                    Text = category.Title
                };

                items.Add(item);

                // Only categories with a non-blank link get an article as Data; the rest carry
                // none.
                if (!string.IsNullOrWhiteSpace(category.Link))
                {
                    item.Data = new TroubleshootingArticleModel
                    {
                        Title = category.Title,
                        Icon = Icon.LibraryBooks,
                        Link = category.Link
                    };
                }
            }

            if (items.Count < 1)
                return;

            Categories.AddRange(items);

            // Other is appended after the loaded categories, so it always comes last.
            if (!Categories.Contains(OtherOption))
                Categories.Add(OtherOption);

            // Selecting the first category takes effect only in problem mode, because the
            // SelectedCategory setter ignores it otherwise.
            SelectedCategory = Categories[0];
        }

        #endregion
    }
}
