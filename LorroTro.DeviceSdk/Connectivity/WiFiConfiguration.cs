/*
 * Holds Wi-Fi credentials and an encryption mode, and rejects any string longer than 255
 * characters when it is assigned.
 */
using System;


namespace LorroTro.DeviceSdk.Connectivity
{
    public class WiFiConfiguration
    {
        private string          _ssid;
        private string          _username;
        private string          _password;
        private WifiEncryptionMode _encryptionMode;

        public string SSID
        {
            get => _ssid;
            // The check reads value.Length, so assigning null throws NullReferenceException
            // instead of clearing the field.
            set
            {
                // Max SSID length is 255 bytes
                if (value.Length > 255)
                    throw new ArgumentException("The SSID cannot be longer than 255 characters");

                _ssid = value;
            }
        }

        public string Username
        {
            get => _username;
            set
            {
                if (value.Length > 255)
                    throw new ArgumentException("The username cannot be longer than 255 characters");

                _username = value;
            }
        }

        public string Password
        {
            get => _password;
            set
            {
                // ASCII encodes one byte per character, so this 255 limit keeps each string within
                // a single length byte in the Glass payload.
                if (value.Length > 255)
                    throw new ArgumentException("The password cannot be longer than 255 characters");

                _password = value;
            }
        }

        /// <summary>
        /// If never set, this stays Auto, the enum's zero value, which GlassConfigurator rejects
        /// when sending credentials.
        /// </summary>
        public WifiEncryptionMode EncryptionMode
        {
            get => _encryptionMode;
            set => _encryptionMode = value;
        }
    }
}
