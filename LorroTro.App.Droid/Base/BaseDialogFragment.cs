/*
 * Support-library dialog fragment base that keeps subclass state as plain objects instead of
 * Bundle values. OnSaveInstanceState collects a dictionary from the overridable hook, parks it in
 * DroidCore.SavedInstanceStates under a new GUID and stores only the GUID string. OnCreate reads
 * that string back, passes the matching dictionary to OnRestoreSavedInstanceState and drops the
 * entry, so each entry is consumed once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.V4.App;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Dictionaries;
using Object = Java.Lang.Object;

namespace LorroTro.App.Droid.Base
{
    public class BaseDialogFragment : DialogFragment
    {
        public const string SavedInstanceStateUUID = "saved_instance_state_uuid";

        /// <summary>
        /// This runs before OnCreateView in the fragment lifecycle, so subclasses already have
        /// their restored state when they build their views.
        /// </summary>
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState == null)
                return;

            string savedInstanceUuid = savedInstanceState.GetString(SavedInstanceStateUUID, null);

            if (string.IsNullOrWhiteSpace(savedInstanceUuid))
                return;

            var saveState = DroidCore.SavedInstanceStates.FirstOrDefault(s => s.Key == Guid.Parse(savedInstanceUuid));
            OnRestoreSavedInstanceState(saveState.Value);
            DroidCore.SavedInstanceStates.Remove(saveState);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            var saveState = new Dictionary<string, object>();
            OnSaveInstanceState(saveState);

            if (saveState.Count < 1)
                return;

            Guid uuid = Guid.NewGuid();
            DroidCore.SavedInstanceStates.Add(new KeyValuePair<Guid, IDictionary<string, object>>(uuid, saveState));
            outState.PutString(SavedInstanceStateUUID, uuid.ToString());
        }

        public virtual void OnSaveInstanceState(IDictionary<string, object> outState)
        {
        }

        public virtual void OnRestoreSavedInstanceState(IDictionary<string, object> inState)
        {
        }
    }
}
