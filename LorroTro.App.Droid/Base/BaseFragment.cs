/*
 * MvvmCross fragment base whose layout and options menu come from a FragmentLayoutAttribute on the
 * concrete class. OnCreate enables the options menu from the attribute's menu id. OnCreateView
 * binding-inflates the attribute's layout and takes the app bar from the host activity.
 * OnCreateOptionsMenu inflates the menu when it is enabled.
 */
using System.Diagnostics;
using System.Reflection;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Views;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using LorroTro.App.Droid.Attributes;
using Debug = System.Diagnostics.Debug;

namespace LorroTro.App.Droid.Base
{
    public class BaseFragment : MvxFragment
    {
        public AppBarLayout AppBar { get; private set; }

        public FragmentLayoutAttribute LayoutAttributes
        {
            get
            {
                // The attribute is read by reflection on each access, and the true flag lets an
                // attribute declared on a base class apply.
                return GetType().GetCustomAttribute<FragmentLayoutAttribute>(true);
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // A menu id of 0 means no menu. With no attribute, the null-conditional gives null,
            // which is unequal to 0, so the flag is set.
            HasOptionsMenu = LayoutAttributes?.MenuResourceId != 0;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // The app bar is looked up in the host activity, so the activity layout must contain
            // MyAppBarLayout.
            AppBar = Activity.FindViewById<AppBarLayout>(Resource.Id.MyAppBarLayout);

            var view = this.BindingInflate(LayoutAttributes.LayoutResourceId, null, false);
            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            base.OnCreateOptionsMenu(menu, inflater);

            if (HasOptionsMenu)
                inflater.Inflate(LayoutAttributes.MenuResourceId, menu);
        }
    }
}
