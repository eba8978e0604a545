using System;
using System.Linq;

using MvvmCross.Navigation;

using LorroTro.App.Core.Base;
using LorroTro.App.Core.Models.AndroidOnboarding;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Properties;
using LorroTro.App.Core.Onboarding;
using LorroTro.App.Core.Models;

namespace LorroTro.App.Core.ViewModels.AndroidOnboarding
{
	/// <summary>
	/// Drives the add-device wizard through up to three steps: pairing mode, device choice and home
	/// Wi-Fi details; steps are appended to Steps only as the user reaches them.
	/// </summary>
	public class NewDeviceViewModel : PendingCriteriaViewModel<NewDeviceViewModel.NavigationParams>
	{
		public class NavigationParams : PendingCriteriaViewModel<NewDeviceViewModel.NavigationParams>.NavigationParams
		{
			// The Wifi information of the device to configure. If defined, the pairing mode and device selection steps are considered complete.
			public WifiItem DeviceWifi { get; set; }
		}
		
		public ChooseDeviceModel ChooseDeviceStep { get; } = new ChooseDeviceModel(Resources.ActionNext);
		public EnablePairingModeModel EnablePairingModeStep { get; } = new EnablePairingModeModel(Resources.ActionNext);
		public WifiInformationModel WifiInformationStep { get; } = new WifiInformationModel(Resources.ActionBeginSetup);
		
		
		
		
		/// <summary>
		/// Rescans can reveal the user's network after the page opened, so each completed scan
		/// retries filling it in.
		/// </summary>
		private void NetworkService_ScanComplete(object sender, EventArgs e)
		{
			FillInCurrentWifiInformation();
		}
		
		
		public override void OnNextClick()
		{
			base.OnNextClick();
			
			/** 
			 * STEP 1: Enable Pairing Mode
			 * */
			if(CurrentStep == EnablePairingModeStep)
			{
				EnablePairingModeStep.IsStepComplete = true;
				
				// The Contains check keeps a repeated Next from adding the same step twice.
				if(!Steps.Contains(ChooseDeviceStep))
					Steps.Add(ChooseDeviceStep);
				
				CurrentStep = ChooseDeviceStep;
				// The step just entered starts incomplete so the user has to act on it before
				// moving on.
				ChooseDeviceStep.IsStepComplete = false;
			}
			
			/** 
			 * STEP 2: Choose a Device for onboarding
			 * */
			else if(CurrentStep == ChooseDeviceStep)
			{
				ChooseDeviceStep.IsStepComplete = true;
				
				if(!Steps.Contains(WifiInformationStep))
					Steps.Add(WifiInformationStep);
				
				CurrentStep = WifiInformationStep;
				WifiInformationStep.IsStepComplete = false;
			}
			
			/**
			 * STEP 3: Enter the Wifi information of the user's network
			 * */
			else if(CurrentStep == WifiInformationStep)
			{
				WifiInformationStep.IsStepComplete = true;
				// The password is copied onto the network model here because the entry field keeps
				// it separately from the chosen network.
				WifiInformationStep.Wifi.WifiInformation.Password = WifiInformationStep.WifiPassword;
				
				// Check if mobile data is enabled and subsequently warn the user against its usage
				if(OnboardingService.IsMobileDataEnabled)
				{
					var config = new AlertConfig
					{
						Title = Resources.TitleJustASec,
						Message = Resources.MessageDisableMobileData,
						OkButtonText = Resources.ActionOk
					};
					
					MessagingService.Alert(config);
					// Returning leaves the user on the Wi-Fi step, already marked complete, so
					// pressing Next again re-runs this check.
					return;
				}
				
				var vmParams = new ConfiguringDeviceViewModel.NavigationParams
				{
					DeviceWifi = ChooseDeviceStep.Device.WifiInformation,
					StartImmediately = true,
					UserWifi = WifiInformationStep.Wifi.WifiInformation
				};
				
				// This view model is closed before navigating so the finished wizard is not left
				// on the back stack.
				NavigationService.Close(this);
				NavigationService.Navigate<ConfiguringDeviceViewModel, ConfiguringDeviceViewModel.NavigationParams>(vmParams);
			}
		}
		
		public override void AddEventHandlers()
		{
			base.AddEventHandlers();
			NetworkService.ScanComplete += NetworkService_ScanComplete;
		}
		
		/// <summary>
		/// Unhooking the scan handler is needed to match AddEventHandlers so the shared network
		/// service doesn't keep calling this page.
		/// </summary>
		public override void RemoveEventHandlers()
		{
			base.RemoveEventHandlers();
			NetworkService.ScanComplete -= NetworkService_ScanComplete;
		}
		
		
		
		
		public override void Prepare()
		{
			base.Prepare();
			
			FillInCurrentWifiInformation();
			Title = Resources.TitleAddDevice;
		}
		
		/// <summary>
		/// Without device Wi-Fi details the wizard starts from pairing mode; with them it jumps
		/// straight to the Wi-Fi step, with the earlier two marked complete.
		/// </summary>
		public override void Prepare(NavigationParams parameter)
		{
			/**
			 * PARAMETER VALIDATION 1: Wifi Device Information
			 * */
			// Start off by adding the "Enable Paring Mode" pending step.
			// If the user is configuring a generic device, we should prompt user to put it into pairing mode.
			if(parameter.DeviceWifi == null)
			{
				Steps.Add(EnablePairingModeStep);
				CurrentStep = EnablePairingModeStep;
				return;
			}
			
			// If the user is configuring a specific, branded device, we assume the device is in pairing mode as they have interacted with the app from there
			EnablePairingModeStep.IsStepComplete = true;
			
			// Add information about the device to configure
			ChooseDeviceStep.Device = new WifiModel()
			{
				WifiInformation = parameter.DeviceWifi
			};
			
			// We've already got the device, so consider that step "complete" ahead of time
			ChooseDeviceStep.IsStepComplete = true;
			
			// Add the relevant steps.
			Steps.Add(EnablePairingModeStep);
			Steps.Add(ChooseDeviceStep);
			Steps.Add(WifiInformationStep);
			
			CurrentStep = WifiInformationStep;
		}
		
		public override void ViewAppearing()
		{
			base.ViewAppearing();
			
			// Prevent showing progress dialogs when we see a new device during onboarding
			NetworkService.NotifyUserForDeviceFound = false;
		}
		
		
		/// <summary>
		/// Pre-fills the Wi-Fi step with the phone's current network, but only a 2.4GHz one; a
		/// value of 24 in Frequency is taken as 2.4GHz.
		/// </summary>
		private void FillInCurrentWifiInformation()
		{
			// Prevent overriding user-defined names
			if(WifiInformationStep.Wifi != null && !string.IsNullOrWhiteSpace(WifiInformationStep.Wifi.Title))
				return;
			
			// Check if the user is already connected to a network we're allowed to join
			var currentConnection = NetworkService.WifiNetworks.FirstOrDefault(w => w.SSID.Equals(OnboardingService.CurrentSSID));
			if(currentConnection == null)
				return;
			
			// Check if the user's connection is a 2.4GHz access point. If not, let's try to find a 2.4GHz connection similar to the one we're on
			if(currentConnection.Frequency != 24)
			{
				// Looks for another access point with the same SSID on 2.4GHz, for when a network
				// broadcasts on both bands.
				currentConnection = NetworkService.WifiNetworks.FirstOrDefault(w => w.SSID.Equals(currentConnection.SSID) && w.Frequency == 24);
				if(currentConnection == null || currentConnection.Frequency != 24)
					return;
			}
			
			WifiInformationStep.Wifi = new WifiModel
			{
				WifiInformation = currentConnection
			};
		}
	}
}
