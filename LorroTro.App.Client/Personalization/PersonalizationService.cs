using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Advanced;
using SixLabors.ImageSharp.Formats;
using SixLabors.ImageSharp.Processing;
using LorroTro.App.Client.Properties;

namespace LorroTro.App.Client.Personalization
{
    /// <summary>
    /// Uses the static AppClient, so an AppClient must be constructed before any greeting is
    /// requested.
    /// </summary>
    public class PersonalizationService : ClientCore, IPersonalizationService
    {
        /// <summary>
        /// Given a macAddress in a non separated format such as AABBCCDDEEFF formats it so that each 2 letters are seperated
        /// by a colon character (:)
        /// </summary>
        public string FormatMacAddress(string macAddress)
        {
            // Splits the string into pairs, e.g. "AABBCCDDEEFF" gives "AA:BB:CC:DD:EE:FF". A
            // trailing odd character is dropped, and an empty string gives an empty result.
            return String.Join(":", Enumerable.Range(0, macAddress.Length / 2).Select(m => macAddress.Substring(m * 2, 2)));
        }

        /// <summary>
        /// Returns a greeting based on the current time of day
        /// </summary>
        /// <param name="personalized">Whether or not to personalize the message using given name portion of the account</param>
        public string GetGreeting(bool personalized)
        {
            string message;
            // Uses local time. Hour 12 is the first afternoon hour and hour 17 the first evening
            // hour.
            int currentHour = DateTime.Now.Hour;
            if (currentHour >= 0 && currentHour < 12)
            {
                message = Resources.GreetingMorning;
            }
            else if (currentHour >= 12 && currentHour < 17)
            {
                message = Resources.GreetingAfternoon;
            }
            else if (currentHour >= 17 && currentHour <= 23)
            {
                message = Resources.GreetingEvening;
            }
            else
            {
                message = Resources.GreetingDefault;
            }
            string personal = AppClient.ActiveUser == null ? string.Empty : AppClient.ActiveUser.GivenName;
            // Falls back to the plain greeting when the user or their given name is missing or
            // blank.
            if (!personalized || string.IsNullOrWhiteSpace(personal))
            {
                return message; // Full message 'Good afternoon'
            }
            return $"{message}, {personal}"; // Combined message with the given name
        }

        /// <summary>
        /// Returns a welcome back greeting (opposed to going to the login screen or anywhere other greeting type is normal)
        /// </summary>
        /// <param name="personalized">Whether or not to personalize the message using given name portion of the account</param>
        public string GetWelcomeBack(bool personalized)
        {
            if (!personalized || AppClient.ActiveUser == null || string.IsNullOrWhiteSpace(AppClient.ActiveUser.GivenName))
            {
                return Resources.GreetingWelcomeBack;
            }
            return string.Format(Resources.GreetingWelcomeBackPersonal, AppClient.ActiveUser.GivenName);
        }

        /// <summary>
        /// Returns a byte array of a picture taken from the Internet given it's URL
        ///
        /// If the width or height of the image is greater than 1080 pixels the image is resized so that it's largest dimension is 1080 pixels while maintaining the aspect ratio
        /// </summary>
        /// <param name="uri">A URL that points directly to an image on a webserver</param>
        public async Task<byte[]> LoadPictureFromWebAsync(Uri uri)
        {
            byte[] binaryStream = null;
            using (var webClient = new WebClient())
            {
                binaryStream = await webClient.DownloadDataTaskAsync(uri);
            }
            using (Image<SixLabors.ImageSharp.PixelFormats.Rgba32> image = Image.Load<SixLabors.ImageSharp.PixelFormats.Rgba32>(binaryStream))
            {
                var maxLength = Math.Max(image.Width, image.Height);
                // Images up to 1080 pixels on the longest side are returned as the downloaded
                // bytes, without re-encoding.
                if (maxLength <= 1080)
                {
                    return binaryStream;
                }
                // Example: 4000x3000 gives a scale of 0.27 and a result of 1080x810. The int casts
                // truncate toward zero.
                var scale = 1080.0 / maxLength;
                image.Mutate(i => i.Resize((int)(image.Width * scale), (int)(image.Height * scale)));
                using (var memory = new MemoryStream())
                {
                    // The output format is the one detected from the downloaded bytes, so a URL
                    // with a query string or no extension works too.
                    image.Save(memory, Image.DetectFormat(binaryStream));
                    return memory.ToArray();
                }
            }
        }
    }
}
