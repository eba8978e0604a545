/*
 * Holds app-wide static values for the Android project: credential and license string constants, a
 * style identifier that can be changed at runtime, and a shared list of saved state entries keyed
 * by Guid.
 */
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Java.Interop;
using MvvmCross;
using MvvmCross.Binding.Combiners;
using MvvmCross.Logging;
using Sentry;
using Sentry.Protocol;
using Syncfusion.Licensing;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using LorroTro.App.Client;
using LorroTro.App.Core.Interfaces;

namespace LorroTro.App.Droid
{
    public static class DroidCore
    {
        public const string DroidApiKey = "YOUR_API_KEY";

        public const string DroidApiSecret = "YOUR_API_SECRET";

        public const string DroidClientId = "YOUR_CLIENT_ID";

        public const string DroidClientSecret = "YOUR_CLIENT_SECRET";

        public const string SentryDsn = "YOUR_SENTRY_DSN";
        public const string SyncfusionLicenseKey = "YOUR_SYNCFUSION_LICENSE_KEY";


        /// <summary>
        /// Any caller can set this, and it reads 0 until something assigns it.
        /// </summary>
        public static int StyleID { get; set; }

        /// <summary>
        /// Each entry pairs a Guid with a dictionary of named values. The list is created once and
        /// the property can't be reassigned, but any code in the assembly can add to it or clear
        /// it.
        /// </summary>
        internal static List<KeyValuePair<Guid, IDictionary<string, object>>> SavedInstanceStates { get; } = new List<KeyValuePair<Guid, IDictionary<string, object>>>();
    }
}
