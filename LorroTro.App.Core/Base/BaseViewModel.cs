/*
 * Base for the app's view models: services are resolved from the MvvmCross IoC container when each
 * instance is built, and shared objects are read through from AppCore. Title stores null as an
 * empty string. Bundle save and restore go through OnSaveInstanceState and
 * OnRestoreSavedInstanceState, which subclasses override. Saving puts the filled dictionary into
 * the shared AppCore.SavedInstanceStates list and writes only its GUID string into the bundle.
 * Reloading finds the entry by that GUID, hands it to the subclass and removes it. The generic
 * subclass adds a typed Prepare for navigation parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using LorroTro.Api.Private;
using LorroTro.App.Client;
using LorroTro.App.Core.Services;
using LorroTro.App.Data.Entities;
using LorroTro.App.Extended.EventClient;

namespace LorroTro.App.Core.Base
{
	public class BaseViewModel : MvxViewModel
	{
		// Public References to Services
		public IAnalyticsService AnalyticsService { get; } = Mvx.IoCProvider.Resolve<IAnalyticsService>();
		/// <summary>
		/// Each service is resolved once per instance, so it must be registered before any view
		/// model is created.
		/// </summary>
		public IClipboardService ClipboardService { get; } = Mvx.IoCProvider.Resolve<IClipboardService>();
		public IMessagingService MessagingService { get; } = Mvx.IoCProvider.Resolve<IMessagingService>();
		public IMvxNavigationService NavigationService { get; } = Mvx.IoCProvider.Resolve<IMvxNavigationService>();
		public IOnboardingService OnboardingService { get; } = Mvx.IoCProvider.Resolve<IOnboardingService>();
		public IStylingService StylingService { get; } = Mvx.IoCProvider.Resolve<IStylingService>();
		
		/// <summary>
		/// These read AppCore on every access, so they always reflect its current values and hold
		/// no copy of their own.
		/// </summary>
		public UserEntity ActiveUser => AppCore.ActiveUser;
		public PrivateApiClient ApiClient => AppCore.ApiClient;
		public AppClient AppClient => AppCore.AppClient;
		public ExtendedEventClient EventClient => AppCore.EventClient;
		public NetworkServiceWrapper NetworkService => AppCore.NetworkService;
		
		// Public Properties
		public virtual string Title
		{
			get { return _title; }
			set
			{
				// Null becomes empty so the Equals check below never runs on a null _title.
				if(value == null)
					value = string.Empty;
				
				if(_title.Equals(value))
					return;
				
				_title = value;
				
				RaisePropertyChanged(() => Title);
			}
		}
		
		
		// Event handler declarations
		public virtual void AddEventHandlers() { }
		public virtual void RemoveEventHandlers() { }
		
		public Task<bool> RunTaskAsync(Func<Task> execute)
		{
			return AppCore.RunTaskAsync(execute);
		}
		
		/// <summary>
		/// Bundle key under which the GUID string of the saved state is stored.
		/// </summary>
		public const string SavedInstanceStateUUID = "saved_instance_state_uuid";
		public virtual void OnSaveInstanceState(IDictionary<string, object> outState) { }
		public virtual void OnRestoreSavedInstanceState(IDictionary<string, object> inState) { }

		/// <summary>
		/// The state is stored in AppCore.SavedInstanceStates and only its GUID goes into the
		/// bundle; when nothing is saved, no key is written. Each save replaces this view model's
		/// earlier entry, which only an older bundle could name.
		/// </summary>
		protected override void SaveStateToBundle(IMvxBundle bundle)
		{
			base.SaveStateToBundle(bundle);

			var outState = new Dictionary<string, object>();
			OnSaveInstanceState(outState);
			// The removal runs before the empty check, so a save that adds nothing still drops the
			// earlier entry.
			AppCore.SavedInstanceStates.RemoveAll(s => s.Key == _savedInstanceStateUuid);

			if(outState.Count < 1)
				return;

			// A fresh GUID is made on each save and remembered, so the next save can find and
			// remove this entry.
			var uuid = _savedInstanceStateUuid = System.Guid.NewGuid();

			AppCore.SavedInstanceStates.Add(new KeyValuePair<System.Guid, IDictionary<string, object>>(uuid, outState));
			bundle.Data.Add(SavedInstanceStateUUID, uuid.ToString());
		}

		protected override void ReloadFromBundle(IMvxBundle state)
		{
			base.ReloadFromBundle(state);

			if(state == null)
				return;

			// When the key is missing, savedInstanceUuid stays null and the whitespace check below
			// returns early.
			state.Data.TryGetValue(SavedInstanceStateUUID, out var savedInstanceUuid);

			if(string.IsNullOrWhiteSpace(savedInstanceUuid))
				return;

			// Guid.Parse throws if the bundle holds a string that is not a GUID. If no entry
			// matches, FirstOrDefault returns a default pair whose Value is null, and that null is
			// passed on.
			var savedState = AppCore.SavedInstanceStates.FirstOrDefault(s => s.Key == System.Guid.Parse(savedInstanceUuid));

			OnRestoreSavedInstanceState(savedState.Value);

			// Removing the entry makes restored state single-use, so a second reload with the same
			// bundle finds nothing.
			AppCore.SavedInstanceStates.Remove(savedState);
		}
		
		// Private Declarations
		private string _title = string.Empty;
		private System.Guid _savedInstanceStateUuid;
	}

	/// <summary>
	/// Adds a typed Prepare(TNavigationParams) for view models navigated to with parameters.
	/// </summary>
	public class BaseViewModel<TNavigationParams> : BaseViewModel, IMvxViewModel<TNavigationParams> where TNavigationParams : class
	{
		public virtual void Prepare(TNavigationParams parameter) { }
	}
}
