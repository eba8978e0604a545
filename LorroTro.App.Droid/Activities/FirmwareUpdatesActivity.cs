/*
 * Lists firmware updates on a refreshable list. ListActivity turns the LinearLayoutManager
 * argument into a ListViewHorizontalCount-column grid.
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
    [ActivityLayout(EnableBackButton = true, LayoutResourceId = Resource.Layout.activity_refreshable_list)]
    public class FirmwareUpdatesActivity : ListActivity<FirmwareUpdatesViewModel, LinearLayoutManager>
    {
    }
}
