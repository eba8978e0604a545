/*
 * Base bottom sheet dialog fragment that lets subclasses save and restore arbitrary objects across
 * recreation. The objects go into DroidCore.SavedInstanceStates under a fresh GUID, and only that
 * GUID string is written into the Bundle, so values need not be Bundle types. On recreation,
 * OnCreate finds the entry by that GUID, hands its dictionary to the restore hook and removes the
 * entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Android.Support.Design.Widget;
using LorroTro.App.Droid.Attributes;
using LorroTro.App.Droid.Dictionaries;
using Object = Java.Lang.Object;

namespace LorroTro.App.Droid.Base
{
    public class BaseBottomSheetDialogFragment : BottomSheetDialogFragment
    {
        public const string SavedInstanceStateUUID = "saved_instance_state_uuid";

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (savedInstanceState == null)
                return;

            string savedInstanceUuid = savedInstanceState.GetString(SavedInstanceStateUUID, null);

            if (string.IsNullOrWhiteSpace(savedInstanceUuid))
                return;

            // If no stored entry matches, FirstOrDefault yields a default pair, and the hook
            // receives a null dictionary.
            var saveState = DroidCore.SavedInstanceStates.FirstOrDefault(s => s.Key == Guid.Parse(savedInstanceUuid));
            OnRestoreSavedInstanceState(saveState.Value);
            DroidCore.SavedInstanceStates.Remove(saveState);
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            var saveState = new Dictionary<string, object>();
            OnSaveInstanceState(saveState);

            // When a subclass saves nothing, no GUID is written, so OnCreate later returns at the
            // whitespace check.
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
