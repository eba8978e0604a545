/*
 * Shows account options as a list through ListActivity on the activity_list layout. The
 * LinearLayoutManager argument makes the base use a grid of
 * DimensionHelper.ListViewHorizontalCount columns.
 */
using Android.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.activity_list)]
    public class AccountOptionsActivity : ListActivity<AccountOptionsViewModel, LinearLayoutManager>
    {
    }
}
