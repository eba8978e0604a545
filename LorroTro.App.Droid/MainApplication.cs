/*
 * Registers the Android application class, which passes the MvvmCross Setup type and the core App
 * type to the AppCompat base.
 */
using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Logging;
using Sentry;
using Sentry.Protocol;
using Syncfusion.Licensing;
using LorroTro.App.Core;

namespace LorroTro.App.Droid
{
    [Application]
    public class MainApplication : MvxAppCompatApplication<Setup, App.Core.App>
    {
        /// <summary>
        /// The runtime uses this constructor to wrap an existing Java object.
        /// </summary>
        public MainApplication(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }
}
