/*
 * Named icons for dialogs and views; the view model's rename prompt passes Edit and its
 * picture-link prompt passes Photo. Members take implicit values from 0 in listed order, so
 * inserting one mid-list shifts every later value wherever these are stored as numbers.
 */
namespace LorroTro.App.Core.Schema
{
    public enum Icon
    {
        AccountCircle,
        Brightness,
        CancelOutline,
        CheckCircleOutline,
        ContactSupport,
        DeviceInfo,
        Dialpad,
        EnergyBolt,
        Extension,
        Face,
        Group,
        HelpOutline,
        Home,
        Lock,
        Power,
        PowerOff,
        PowerSettingsNew,
        Timeline,
        VolumeOff,
        VolumeUp,
        Boost,
        Wifi,
        Alarm,
        History,
        Edit,
        Settings,
        SystemUpdate,
        Delete,
        AddCircle,
        Help,
        InfoOutline,
        DeveloperMode,
        LockOutline,
        ExitToApp,
        Save,
        Photo,
        WifiSignal0,
        WifiSignal1,
        WifiSignal2,
        WifiSignal3,
        WifiSignal4,
        CloudDownload,
        CloudUpload,
        Configuring,
        SearchForDevice,
        Sync,
        LiveHelp,
        LibraryBooks,
        LockOpenOutline
    }
}
