/*
 * Declares personalization helpers: MAC address formatting, greeting and welcome-back text with an
 * optional personalized form, and loading a picture from a Uri as bytes.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using LorroTro.App.Client;

namespace LorroTro.App.Client.Personalization
{
    public interface IPersonalizationService
    {
        string FormatMacAddress(string macAddress);
        string GetGreeting(bool personalized);
        string GetWelcomeBack(bool personalized);
        Task<byte[]> LoadPictureFromWebAsync(Uri uri);
    }
}
