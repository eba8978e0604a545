/*
 * Settings handed to every onboarder: the token, a cloud host and port that have built-in
 * defaults, and a logging switch.
 */
namespace LorroTro.DeviceSdk.Cloud
{
    public class OnboarderConfiguration
    {
        public string Token          { get; set; }

        public string Host           { get; set; } = "cloud-node.example";
        public int    Port           { get; set; } = 5623;
        
        public bool   VerboseLogging { get; set; }
    }
}
