/*
 * Holds one stage code, Onboarding, with the value zero.
 */
namespace LorroTro.DeviceSdk.Networking
{
    public enum PhoenixOnboardStage
    {
        Onboarding = 0x00
    }
}
