/*
 * Describes one non-HomeKit device type for the iOS onboarding device list. Setting DeviceType
 * announces it along with the picture and title derived from it. Image returns bytes from the
 * Resources brought in by the LorroTro.App.Client.Properties using directive. Title uses
 * Properties.Resources, resolved relative to this namespace. A type other than Glass, MiniPower or
 * LorroTro2 gives a null image and an empty title.
 */
using MvvmCross;
using MvvmCross.ViewModels;
using LorroTro.App.Client.Properties;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Schema.iOSOnboarding;

namespace LorroTro.App.Core.Models.iOSOnboarding
{
   public class ChooseDeviceModel : BaseModel
   {
      #region Variables
      //---------------------------------------------------------------------------------------------------
      private NonHomeKitDevice _deviceType;
      //---------------------------------------------------------------------------------------------------
      #endregion

      #region Properties
      //---------------------------------------------------------------------------------------------------
      public NonHomeKitDevice DeviceType
      {
         get { return _deviceType; }
         set
         {
            // There is no equality check, so assigning the same type again still raises all three
            // notifications.
            _deviceType = value;
            // Image and Title are derived from DeviceType, so both are announced with it.
            OnPropertyChanged(nameof(DeviceType));
            OnPropertyChanged(nameof(Image));
            OnPropertyChanged(nameof(Title));
         }
      }
      public byte[] Image
      {
         get
         {
            // Each read recomputes the result through the switch and caches nothing; for example,
            // MiniPower returns Resources.ImageLorroTroMini.
            switch (DeviceType)
            {
               case NonHomeKitDevice.Glass: { return Resources.ImageLorroTroGlassTwoGang; }
               case NonHomeKitDevice.MiniPower: { return Resources.ImageLorroTroMini; }
               case NonHomeKitDevice.LorroTro2: { return Resources.ImageLorroTroTwo; }
               default: { return null; }
            }
         }
      }
      public string Title
      {
         get
         {
            switch (DeviceType)
            {
               case NonHomeKitDevice.Glass: { return Properties.Resources.TitleDeviceGlass; }
               case NonHomeKitDevice.MiniPower: { return Properties.Resources.TitleDeviceLorroTro; }
               case NonHomeKitDevice.LorroTro2: { return Properties.Resources.TitleDeviceLorroTro2; }
               default: { return string.Empty; }
            }
         }
      }
      //---------------------------------------------------------------------------------------------------
      #endregion
   }
}
