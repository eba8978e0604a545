// Stand-in for the Android phone and MvvmCross's Android layer: LorroTro.App.Droid's Setup, the activity stack and the screens, shown as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using LorroTro.App.Client;
using LorroTro.App.Core;
using LorroTro.App.Core.Base;
using LorroTro.App.Core.Services;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data;
using LorroTro.App.Data.Schema;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Plugin.PictureChooser;
using MvvmCross.ViewModels;

namespace LorroTro.ConsoleHost
{
    /// <summary>
    /// The phone: sets the app up as Setup.InitializeFirstChance does, keeps the stack of shown view
    /// models (one per activity) and drives their life cycle as MvxActivity and LorroTro.App.Droid's BaseActivity
    /// and fragments do. Dialogs wait in a queue for the next typed line.
    /// </summary>
    public class Phone : IMvxViewPresenter
    {
        #region Fields

        private static readonly object _lock = new object();
        private static readonly List<(string Text, Func<string, bool> Answer)> _questions = new List<(string, Func<string, bool>)>();
        private static long _lastActivity = Environment.TickCount64;

        #endregion

        #region Properties

        /// <summary>The phone started last.</summary>
        public static Phone Current { get; private set; }

        /// <summary>Where the phone writes; tests may point it elsewhere.</summary>
        public static TextWriter Out { get; set; } = Console.Out;

        /// <summary>Tabs of MainViewModel, in the order of LorroTro.App.Droid's bottom navigation.</summary>
        public static readonly string[] Tabs = { "devices", "groups", "analytics" };

        /// <summary>Shown view models, the top last.</summary>
        public List<IMvxViewModel> Stack { get; } = new List<IMvxViewModel>();

        /// <summary>The view model on top, or null.</summary>
        public IMvxViewModel Top { get { lock (_lock) return Stack.LastOrDefault(); } }

        /// <summary>Index in <see cref="Tabs"/> of MainViewModel's shown tab.</summary>
        public int Tab { get; private set; }

        /// <summary>True while a dialog waits for an answer.</summary>
        public static bool IsAsking { get { lock (_questions) return _questions.Count > 0; } }

        /// <summary>Set when the app has been left (back on a root screen).</summary>
        public bool Finished { get; private set; }

        #endregion

        #region Start

        /// <summary>
        /// What Setup.InitializeFirstChance does: the platform flag, the placeholder keys and the
        /// platform services; the database goes in <paramref name="dataFolder"/>. Then App.Initialize.
        /// <paramref name="platform"/> iOS runs the core's iOS flows on the same stand-ins.
        /// </summary>
        public static Phone Setup(string dataFolder, INetworkService networkService, IOnboardingService onboardingService, RuntimePlatform platform = RuntimePlatform.Android)
        {
            var phone = Current = new Phone();
            lock (_questions)
                _questions.Clear();
            DataCore.DatabaseFolder = dataFolder;
            DataCore.RuntimePlatform = platform;
            AppCore.LorroTroApiKey = "YOUR_API_KEY";
            AppCore.LorroTroApiSecret = "YOUR_API_SECRET";
            ClientCore.LorroTroClientId = "YOUR_CLIENT_ID";
            ClientCore.LorroTroClientSecret = "YOUR_CLIENT_SECRET";

            var ioc = Mvx.IoCProvider = new MvxIoCProvider();
            ioc.RegisterSingleton<IAnalyticsService>(() => new ConsoleAnalyticsService());
            ioc.RegisterSingleton<IMessagingService>(() => new ConsoleMessagingService());
            ioc.RegisterSingleton<IOnboardingService>(() => onboardingService);
            ioc.RegisterSingleton<IClipboardService>(() => new ConsoleClipboardService());
            ioc.RegisterSingleton<IStylingService>(() => new ConsoleStylingService());
            ioc.RegisterSingleton<INetworkService>(() => networkService);
            ioc.RegisterSingleton<IMvxPictureChooserTask>(() => new ConsolePictureChooserTask());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService(phone));
            var app = new App.Core.App();
            ioc.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
            return phone;
        }

        /// <summary>Runs the registered app start, as the splash screen's first navigation does.</summary>
        public Task StartAsync() => ((App.Core.App)Mvx.IoCProvider.Resolve<IMvxApplication>()).Start();

        #endregion

        #region Presenter

        /// <summary>Starts an activity for <paramref name="viewModel"/> on top of the stack.</summary>
        public void Show(IMvxViewModel viewModel)
        {
            lock (_lock)
            {
                var below = Stack.LastOrDefault();
                if (below != null)
                    Pause(below);
                Stack.Add(viewModel);
                Watch(viewModel);
                foreach (var vm in Views(viewModel))
                    vm.ViewCreated();
                if (viewModel is AboutAppViewModel about)
                    Fill(about);
                if (viewModel is MainViewModel main)
                    ShowTab(main, 0);
                Resume(viewModel);
                Print(Describe(viewModel));
            }
        }

        /// <summary>Finishes the activity of <paramref name="viewModel"/>; the one below comes back.</summary>
        public void Close(IMvxViewModel viewModel)
        {
            lock (_lock)
            {
                var index = Stack.IndexOf(viewModel);
                if (index < 0)
                    return;
                var wasTop = index == Stack.Count - 1;
                if (wasTop)
                    Pause(viewModel);
                Stack.RemoveAt(index);
                if (wasTop && Stack.Count > 0)
                    Resume(Stack.Last());
                foreach (var vm in Views(viewModel))
                    vm.ViewDestroy(true);
                Print($"(closed {viewModel.GetType().Name})");
                if (wasTop && Stack.Count > 0)
                    Print(Describe(Stack.Last()));
            }
        }

        /// <summary>
        /// The back key: Login and Main leave the app (FinishAffinity); ConfiguringDevice refuses
        /// while setup runs; any other screen closes.
        /// </summary>
        public void Back()
        {
            var top = Top;
            if (top is LoginViewModel || top is MainViewModel)
                Finished = true;
            else if (top is ConfiguringDeviceViewModel configuring && configuring.IsSetupInProgress)
                Mvx.IoCProvider.Resolve<IMessagingService>().Snackbar(App.Core.Properties.Resources.MessageBackButtonDisabled);
            else if (top != null)
                Close(top);
        }

        /// <summary>Shows MainViewModel's tab <paramref name="index"/>, as the bottom navigation does.</summary>
        public void SwitchTab(int index)
        {
            if (!(Top is MainViewModel main))
                throw new InvalidOperationException("tabs exist only on MainViewModel");
            ShowTab(main, index);
            Print(Describe(main));
        }

        // What AboutAppActivity.OnCreate fills in: the app's name and its package version; no Firebase token is issued here.
        private static void Fill(AboutAppViewModel about)
        {
            var version = typeof(Phone).Assembly.GetName().Version;
            about.Name = "LorroTro";
            about.AppVersionItem.Value = version.ToString(3);
            about.BuildNumberItem.Value = version.Revision.ToString();
        }

        // The toolbar title follows the shown fragment's view model.
        private void ShowTab(MainViewModel main, int index)
        {
            Tab = index;
            main.Title = ((BaseViewModel)Views(main)[index + 1]).Title;
        }

        /// <summary>The view model and, for MainViewModel, its devices, groups and analytics fragments.</summary>
        public static List<IMvxViewModel> Views(IMvxViewModel viewModel)
            => viewModel is MainViewModel main
                ? new List<IMvxViewModel> { main, main.DevicesViewModel, main.GroupsViewModel, main.AnalyticsViewModel }
                : new List<IMvxViewModel> { viewModel };

        // OnStart: the fragments start first, then the activity, whose BaseActivity adds its event
        // handlers; OnResume: the activity, then the fragments, which add theirs.
        private static void Resume(IMvxViewModel viewModel)
        {
            var views = Views(viewModel);
            views.Skip(1).Append(views[0]).ToList().ForEach(vm => vm.ViewAppearing());
            ((BaseViewModel)views[0]).AddEventHandlers();
            views[0].ViewAppeared();
            foreach (var vm in views.Skip(1))
            {
                vm.ViewAppeared();
                ((BaseViewModel)vm).AddEventHandlers();
            }
            // MainActivity.OnResume applies the user's dark mode where it differs from the one in force.
            var styling = Mvx.IoCProvider.Resolve<IStylingService>();
            if (viewModel is MainViewModel && styling.DarkModeStyle != AppCore.ActiveUser.Settings.DarkModeStyle)
                styling.DarkModeStyle = AppCore.ActiveUser.Settings.DarkModeStyle;
        }

        // OnPause: the event handlers go again.
        private static void Pause(IMvxViewModel viewModel)
        {
            foreach (var vm in Views(viewModel))
            {
                vm.ViewDisappearing();
                ((BaseViewModel)vm).RemoveEventHandlers();
            }
        }

        // Any change of a shown view model or of its lists counts as activity for Settle.
        private static void Watch(IMvxViewModel viewModel)
        {
            foreach (var vm in Views(viewModel))
            {
                vm.PropertyChanged += (s, e) => Touch();
                foreach (var list in Properties(vm.GetType()).Select(p => Get(vm, p)).OfType<INotifyCollectionChanged>())
                    list.CollectionChanged += (s, e) => Touch();
            }
        }

        #endregion

        #region Console

        /// <summary>Writes a line.</summary>
        public static void Print(string text)
        {
            Touch();
            lock (Out)
                Out.WriteLine(text);
        }

        /// <summary>Prints a dialog and queues it; <paramref name="answer"/> returns false for a line it cannot take.</summary>
        public static void Ask(string text, Func<string, bool> answer)
        {
            lock (_questions)
                _questions.Add((text, answer));
            Print(text);
        }

        /// <summary>Answers the oldest dialog with <paramref name="line"/>; false if none waits.</summary>
        public static bool Answer(string line)
        {
            (string Text, Func<string, bool> Answer) question;
            lock (_questions)
            {
                if (_questions.Count == 0)
                    return false;
                question = _questions[0];
                _questions.RemoveAt(0);
            }
            if (!question.Answer(line.Trim()))
            {
                lock (_questions)
                    _questions.Insert(0, question);
                Print("  (not an answer) " + question.Text);
            }
            return true;
        }

        /// <summary>Marks activity now.</summary>
        public static void Touch() => Interlocked.Exchange(ref _lastActivity, Environment.TickCount64);

        /// <summary>
        /// Waits until nothing has happened for <paramref name="quietMs"/>, a dialog waits, or
        /// <paramref name="maxSeconds"/> pass.
        /// </summary>
        public static void Settle(double maxSeconds, int quietMs = 1000)
        {
            var end = Environment.TickCount64 + (long)(maxSeconds * 1000);
            while (Environment.TickCount64 < end && !IsAsking
                && (Environment.TickCount64 - Interlocked.Read(ref _lastActivity) < quietMs || ThreadPool.PendingWorkItemCount > 0))
                Thread.Sleep(50);
        }

        /// <summary>The screen of <paramref name="viewModel"/> as text: properties, lists, commands and tabs.</summary>
        public string Describe(IMvxViewModel viewModel)
        {
            var text = new System.Text.StringBuilder();
            var views = Views(viewModel);
            text.AppendLine($"=== {viewModel.GetType().Name} ===");
            Describe(views[0], text);
            if (views.Count > 1)
            {
                text.AppendLine("tabs: " + string.Join(" ", Tabs.Select((t, i) => i == Tab ? $"[{t}]" : t)));
                text.AppendLine($"--- {views[Tab + 1].GetType().Name} ---");
                Describe(views[Tab + 1], text);
            }
            return text.ToString().TrimEnd();
        }

        private static void Describe(object viewModel, System.Text.StringBuilder text)
        {
            var commands = new List<string>();
            foreach (var property in Properties(viewModel.GetType()))
            {
                var value = Get(viewModel, property);
                if (typeof(ICommand).IsAssignableFrom(property.PropertyType))
                    commands.Add(property.Name);
                else if (value is IEnumerable list && !(value is string) && !(value is byte[]))
                {
                    var items = list.Cast<object>().ToList();
                    text.AppendLine($"  {property.Name}: {items.Count} item(s)");
                    for (var i = 0; i < items.Count; i++)
                        text.AppendLine($"    [{i}] {Summary(items[i])}");
                }
                else if (!(value is IMvxViewModel))
                    text.AppendLine($"  {property.Name} = {Show(value)}");
            }
            text.AppendLine("  commands: " + string.Join(", ", commands));
        }

        /// <summary>One line for an object: its type, simple properties and commands.</summary>
        public static string Summary(object item)
        {
            if (item == null || IsSimple(item.GetType()))
                return Show(item);
            var properties = Properties(item.GetType()).ToList();
            var values = properties.Where(p => IsSimple(p.PropertyType)).Select(p => $"{p.Name}={Show(Get(item, p))}");
            var commands = properties.Where(p => typeof(ICommand).IsAssignableFrom(p.PropertyType)).Select(p => p.Name).ToList();
            return $"{item.GetType().Name}: {string.Join(", ", values)}" + (commands.Count > 0 ? "; commands: " + string.Join(", ", commands) : "");
        }

        /// <summary>
        /// Public properties a view shows: for view models those their own classes declare (and
        /// Title), not the services BaseViewModel passes on; a hidden member gives way to its hider.
        /// </summary>
        public static IEnumerable<PropertyInfo> Properties(Type type)
            => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.GetIndexParameters().Length == 0 && p.GetMethod != null
                    && (!typeof(IMvxViewModel).IsAssignableFrom(type) || p.Name == "Title"
                        || (typeof(BaseViewModel).IsAssignableFrom(p.DeclaringType) && p.DeclaringType != typeof(BaseViewModel))))
                .GroupBy(p => p.Name)
                .Select(g => g.OrderByDescending(p => Depth(p.DeclaringType)).First());

        /// <summary>The property <paramref name="name"/> of <paramref name="type"/>, the most derived one.</summary>
        public static PropertyInfo Property(Type type, string name) => Properties(type).FirstOrDefault(p => p.Name.Equals(name, StringComparison.OrdinalIgnoreCase));

        /// <summary>Reads a property; a getter that throws gives its exception.</summary>
        public static object Get(object target, PropertyInfo property)
        {
            try
            {
                return property.GetValue(target);
            }
            catch (TargetInvocationException e)
            {
                return e.InnerException;
            }
        }

        private static int Depth(Type type) => type.BaseType == null ? 0 : 1 + Depth(type.BaseType);

        private static bool IsSimple(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(DateTimeOffset) || type == typeof(TimeSpan) || type == typeof(Guid);
        }

        private static string Show(object value) => value switch
        {
            null => "null",
            string s => "\"" + (s.Length > 60 ? s.Substring(0, 60) + "…" : s).Replace("\n", "\\n") + "\"",
            byte[] bytes => $"byte[{bytes.Length}]",
            Exception e => $"<{e.GetType().Name}>",
            _ when IsSimple(value.GetType()) => Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture),
            _ => value.GetType().Name,
        };

        #endregion
    }
}
