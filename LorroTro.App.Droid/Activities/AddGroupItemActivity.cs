/*
 * Shows the items that can be added to a group as a refreshable list. ListActivity sets the item
 * template selector, and the LinearLayoutManager argument yields ListViewHorizontalCount grid
 * columns.
 */
using Android.App;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Commands;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Entities;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;
using LorroTro.App.Droid.Helper;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.activity_refreshable_list)]
    public class AddGroupItemActivity : ListActivity<AddGroupItemViewModel, LinearLayoutManager>
    {
    }
}
