// Stand-in for the Android phone's platform services (LorroTro.App.Droid's Services): dialogs, analytics, clipboard, styling and the picture chooser at the console.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LorroTro.App.Core;
using LorroTro.App.Core.Interactions;
using LorroTro.App.Core.Services;
using LorroTro.App.Data.Schema;
using MvvmCross.Plugin.PictureChooser;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.Processing;

namespace LorroTro.ConsoleHost
{
    /// <summary>
    /// Prints each dialog; alerts, action sheets and prompts wait for the next typed line, as the
    /// Droid dialog fragments wait for a tap (the chosen action runs before the dismissed action).
    /// </summary>
    public class ConsoleMessagingService : IMessagingService
    {
        /// <summary>Prints the sheet; a line with an option's number picks it, "cancel" cancels.</summary>
        public void ActionSheet(ActionSheetConfig config)
        {
            var options = string.Join("  ", config.Items.Select((item, i) => $"{i + 1}={item.Text}"));
            Phone.Ask($"[action sheet] {config.Title} {config.Message}: {options}  cancel={config.CancelButtonText}", line =>
            {
                if (Is(line, "cancel"))
                    config.CancelButtonClickAction?.Invoke();
                else if (int.TryParse(line, out var n) && n >= 1 && n <= config.Items.Count)
                    config.Items[n - 1].ClickAction?.Invoke();
                else
                    return false;
                config.DismissedAction?.Invoke();
                return true;
            });
        }

        /// <summary>Prints the alert; "ok" (or an empty line) or "cancel" answers it.</summary>
        public void Alert(AlertConfig config)
        {
            Phone.Ask($"[alert] {config.Title}: {config.Message}  ok={config.OkButtonText}  cancel={config.CancelButtonText}", line =>
            {
                if (line.Length == 0 || Is(line, "ok"))
                    config.OkButtonClickAction?.Invoke();
                else if (Is(line, "cancel"))
                    config.CancelButtonClickAction?.Invoke();
                else
                    return false;
                config.DismissedAction?.Invoke();
                return true;
            });
        }

        /// <summary>Prints that the loading dialog went away.</summary>
        public void HideLoading() => Phone.Print("[loading done]");

        /// <summary>Prints the prompt; the typed line is the result, "cancel" cancels.</summary>
        public void Prompt(PromptConfig config)
        {
            Phone.Ask($"[prompt] {config.Title}: {config.Message} ({config.Hint}; type the text or cancel)", line =>
            {
                if (Is(line, "cancel"))
                    config.CancelButtonClickAction?.Invoke();
                else
                {
                    config.Result = line;
                    config.OkButtonClickAction?.Invoke();
                }
                config.DismissedAction?.Invoke();
                return true;
            });
        }

        /// <summary>Prints the loading message.</summary>
        public void ShowLoading(string message) => Phone.Print($"[loading] {message}");

        /// <summary>Prints the snackbar.</summary>
        public void Snackbar(string message) => Phone.Print($"[snackbar] {message}");

        /// <summary>Prints the toast.</summary>
        public void Toast(string message) => Phone.Print($"[toast] {message}");

        private static bool Is(string line, string word) => line.Equals(word, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>Prints what would go to the analytics backend.</summary>
    public class ConsoleAnalyticsService : IAnalyticsService
    {
        /// <summary>Prints the event and its parameters.</summary>
        public void LogEvent(string eventName, params KeyValuePair<string, string>[] data)
            => Phone.Print($"[analytics] {eventName} {string.Join(" ", data.Select(d => $"{d.Key}={d.Value}"))}");

        /// <summary>Prints the user property.</summary>
        public void SetUserProperty(string propertyName, string value) => Phone.Print($"[analytics] user {propertyName}={value}");

        /// <summary>Prints the active user's UUID, as Droid reads it from AppCore.ActiveUser.</summary>
        public void SetUserUUID() => Phone.Print($"[analytics] user uuid={AppCore.ActiveUser?.UUID}");
    }

    /// <summary>Keeps and prints the copied text.</summary>
    public class ConsoleClipboardService : IClipboardService
    {
        /// <summary>The text last copied.</summary>
        public string Text { get; private set; }

        /// <summary>Copies <paramref name="toCopy"/>.</summary>
        public void CopyToClipboard(string toCopy) => Phone.Print($"[clipboard] {Text = toCopy}");
    }

    /// <summary>Dark mode as on Android P and later: Dark and Auto offered, Auto by default.</summary>
    public class ConsoleStylingService : IStylingService
    {
        /// <summary>Dark, and Auto since native dark mode is supported.</summary>
        public DarkModeStyle DarkModeCapabilities => DarkModeStyle.Dark | DarkModeStyle.Auto;

        /// <summary>The style in force; setting it prints it.</summary>
        public DarkModeStyle DarkModeStyle
        {
            get => _style;
            set => Phone.Print($"[style] {_style = value}");
        }

        /// <summary>Auto, as on a phone with native dark mode.</summary>
        public DarkModeStyle DefaultDarkModeStyle => DarkModeStyle.Auto;

        /// <summary>True, as on Android P and later.</summary>
        public bool DoesSupportNativeDarkMode => true;

        private DarkModeStyle _style = DarkModeStyle.Light;
    }

    /// <summary>
    /// Asks for an image file at the console, then scales it to the maximum dimension and
    /// re-encodes it as JPEG at the given quality, as the picture chooser plugin does.
    /// </summary>
    public class ConsolePictureChooserTask : IMvxPictureChooserTask
    {
        /// <summary>Asks for the file of a picture from the library.</summary>
        public void ChoosePictureFromLibrary(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
            => Choose("choose a picture", maxPixelDimension, percentQuality, pictureAvailable, assumeCancelled);

        /// <summary>Asks for the file standing for the photo taken.</summary>
        public void TakePicture(int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
            => Choose("take a picture", maxPixelDimension, percentQuality, pictureAvailable, assumeCancelled);

        private static void Choose(string what, int maxPixelDimension, int percentQuality, Action<Stream> pictureAvailable, Action assumeCancelled)
        {
            Phone.Ask($"[picture] {what}: type an image file path or cancel", line =>
            {
                if (line.Equals("cancel", StringComparison.OrdinalIgnoreCase))
                {
                    assumeCancelled();
                    return true;
                }
                Image image;
                try
                {
                    image = Image.Load(line);
                }
                catch (Exception e) when (e is IOException || e is ImageFormatException)
                {
                    return false;
                }
                using var _ = image;
                if (image.Width > maxPixelDimension || image.Height > maxPixelDimension)
                    image.Mutate(x => x.Resize(new ResizeOptions { Mode = ResizeMode.Max, Size = new Size(maxPixelDimension, maxPixelDimension) }));
                var stream = new MemoryStream();
                image.SaveAsJpeg(stream, new JpegEncoder { Quality = percentQuality });
                stream.Position = 0;
                pictureAvailable(stream);
                return true;
            });
        }
    }
}
