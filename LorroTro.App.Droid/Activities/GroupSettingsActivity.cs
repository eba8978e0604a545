/*
 * Shows GroupSettingsViewModel as a list in the shared activity_settings_list layout; ListActivity
 * does all of the setup, with LinearLayoutManager as its layout manager type.
 */
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Base;

namespace LorroTro.App.Droid.Activities
{
    [MvxActivityPresentation]
    [Activity(Label = "", WindowSoftInputMode = SoftInput.AdjustResize)]
    [ActivityLayout(LayoutResourceId = Resource.Layout.activity_settings_list, EnableBackButton = true)]
    public class GroupSettingsActivity : ListActivity<GroupSettingsViewModel, LinearLayoutManager>
    {
    }
}
