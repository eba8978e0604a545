/*
 * Configures the MvvmCross Android startup for the shared Core app. It registers AppCompat binding
 * targets, pushes platform identity and API and client credentials into static fields of the
 * shared layers, and registers Android implementations of the Core services as IoC singletons. It
 * also supplies an AppCompat view presenter.
 */
using MvvmCross;
using Sentry.Protocol;
using Sentry;

namespace LorroTro.App.Droid
{
    public class Setup : MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatSetup<LorroTro.App.Core.App>
    {
        protected override void FillTargetFactories(MvvmCross.Binding.Bindings.Target.Construction.IMvxTargetBindingFactoryRegistry registry)
        {
            // The AppCompat helper adds binding factories for support-library widgets, and the
            // base call then adds the standard MvvmCross ones.
            MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatSetupHelper.FillTargetFactories(registry);
            base.FillTargetFactories(registry);
        }

        protected override void InitializeFirstChance()
        {
            base.InitializeFirstChance();

            // InitializeFirstChance runs early in MvvmCross setup, so these static values are
            // assigned before the IoC registrations below and later setup stages.
            Data.DataCore.RuntimePlatform = Data.Schema.RuntimePlatform.Android;
            Core.AppCore.LorroTroApiKey = DroidCore.DroidApiKey;
            Core.AppCore.LorroTroApiSecret = DroidCore.DroidApiSecret;
            Client.ClientCore.LorroTroClientId = DroidCore.DroidClientId;
            Client.ClientCore.LorroTroClientSecret = DroidCore.DroidClientSecret;

            // Each factory runs at most once; every resolve of the interface returns that same
            // instance.
            Mvx.IoCProvider.RegisterSingleton<Services.IPermissionsService>(() => new Services.PermissionsService());
            Mvx.IoCProvider.RegisterSingleton<Core.Services.IAnalyticsService>(() => new Services.AnalyticsService());
            Mvx.IoCProvider.RegisterSingleton<Core.Services.IMessagingService>(() => new Services.MessagingService());
            Mvx.IoCProvider.RegisterSingleton<Core.Services.IOnboardingService>(() => new Services.OnboardingService());
            Mvx.IoCProvider.RegisterSingleton<Core.Services.IClipboardService>(() => new Services.ClipboardService());
            Mvx.IoCProvider.RegisterSingleton<Core.Services.IStylingService>(() => new Services.StylingService());
            Mvx.IoCProvider.RegisterSingleton<Core.Services.INetworkService>(() => new Services.NetworkService());
        }

        protected override MvvmCross.Platforms.Android.Presenters.IMvxAndroidViewPresenter CreateViewPresenter()
        {
            // AndroidViewAssemblies tells the presenter which assemblies to search for view types.
            return new MvvmCross.Droid.Support.V7.AppCompat.MvxAppCompatViewPresenter(AndroidViewAssemblies);
        }
    }
}
