// Stand-in for the Android phone and MvvmCross's Android layer: the console loop that takes the user's taps as typed lines.
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Input;
using LorroTro.App.Core.ViewModels;
using LorroTro.App.Data.Schema;
using MvvmCross.ViewModels;

namespace LorroTro.ConsoleHost
{
    /// <summary>Starts the phone in a data folder (first argument, default the current folder) and runs typed lines.</summary>
    public static class Program
    {
        private const string Help = @"lines:  show [PATH]            print the screen, or one object (e.g. show Data[0])
        set PATH VALUE        set a property (VALUE may be a list item, e.g. Services[1])
        run COMMAND [ITEM]    run a command, with a list item (N or LIST[N]) where it takes one
        pick [LIST] N         tap item N of a list (default Data)
        scroll                scroll the list to its end (loads its next page)
        tab devices|groups|analytics   switch MainViewModel's tab
        back                  close the screen (the back key)
        wait [SECONDS]        wait for background work to settle (or SECONDS), then show
        plug phoenix|legacy|glass   add a simulated plug in pairing mode
        outbox                list the cloud's mail (codes, magic links)
        link [N]              open magic link N of the outbox (default the last)
        join SSID             join a Wi-Fi network in range by hand (as an iOS user does)
        help | quit
{code} in a line stands for the code in the cloud's latest mail that has one.
A dialog ([alert], [action sheet], [prompt], [picture]) takes the next line as its answer.";

        // A screen's main button is disabled while its CriteriaMet is false, as the layouts bind it.
        private static readonly string[] MainButtons = { "NextButtonClickCommand", "MainButtonClickCommand", "SubmitButtonClickCommand", "SaveClickCommand", "ChangePasswordButtonClickCommand" };

        /// <summary>Entry point: [DATA_FOLDER] [--ios].</summary>
        public static int Main(string[] args)
        {
            var folder = Path.GetFullPath(args.FirstOrDefault(a => a != "--ios") ?? ".");
            Directory.CreateDirectory(folder);
            var world = new World(folder);
            var phone = Phone.Setup(folder, world.Network, world.Onboarding, args.Contains("--ios") ? RuntimePlatform.iOS : RuntimePlatform.Android);
            Phone.Print(Help);
            phone.StartAsync().GetAwaiter().GetResult();
            Phone.Settle(10, 300);
            string line;
            while (!phone.Finished && (line = Console.ReadLine()) != null)
            {
                if (Console.IsInputRedirected)
                    Phone.Print("> " + line);
                line = line.Replace("{code}", world.LastCode());
                if (line.Trim() == "quit")
                    break;
                // Unlike the phone, where an unhandled exception ends the app, a failing line here
                // is only printed and the loop goes on. Reflection's GetValue and SetValue wrap an
                // exception thrown inside a property in a TargetInvocationException, so the inner
                // exception is the one shown.
                try
                {
                    if (!Phone.Answer(line) && line.Trim().Length > 0)
                        Run(phone, world, line.Trim());
                }
                catch (Exception e)
                {
                    e = e is TargetInvocationException t ? t.InnerException : e;
                    Phone.Print($"! {e.GetType().Name}: {e.Message}");
                }
                Phone.Settle(5, 300);
            }
            if (phone.Finished)
                Phone.Print("(app closed)");
            world.Dispose();
            return 0;
        }

        /// <summary>Runs one typed line against the screen on top.</summary>
        public static void Run(Phone phone, World world, string line)
        {
            var words = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            string Arg(int i) => words.Length > i ? words[i] : null;
            var top = phone.Top;
            switch (words[0].ToLowerInvariant())
            {
                case "help":
                    Phone.Print(Help);
                    break;
                case "show":
                    Phone.Print(Arg(1) == null ? phone.Describe(top) : Phone.Summary(Find(top, phone, Arg(1))));
                    break;
                case "set":
                    Set(top, phone, Arg(1), Arg(2) ?? string.Empty);
                    break;
                case "run":
                    if (MainButtons.Contains(Arg(1)) && Phone.Property(top.GetType(), "CriteriaMet")?.GetValue(top) is false)
                        throw new ArgumentException($"the {Arg(1)} button is disabled (CriteriaMet = False)");
                    var command = (ICommand)Find(top, phone, Arg(1));
                    command.Execute(Arg(2) == null ? null : TryFind(top, phone, Item(top, phone, Arg(2))) ?? Arg(2));
                    break;
                case "pick":
                    var list = Arg(2) == null ? "Data" : Arg(1);
                    var item = Find(top, phone, $"{list}[{Arg(2) ?? Arg(1)}]");
                    // A list's taps go to its <Item>ClickCommand (Features: FeatureClickCommand), else ItemClickCommand.
                    var click = TryFind(top, phone, list.TrimEnd('s') + "ClickCommand") ?? Find(top, phone, "ItemClickCommand");
                    ((ICommand)click).Execute(item);
                    break;
                case "tab":
                    phone.SwitchTab(Array.IndexOf(Phone.Tabs, Arg(1)) is var index && index >= 0 ? index : throw new ArgumentException("no such tab"));
                    break;
                case "scroll":
                    ((App.Core.Base.ListViewModel)Roots(top, phone).First()).LoadNextPage();
                    break;
                case "back":
                    phone.Back();
                    break;
                case "wait":
                    // WAIT alone: until quiet for a second; WAIT N: N seconds. Either ends at a dialog.
                    if (Arg(1) == null)
                        Phone.Settle(30);
                    else
                        Phone.Settle(double.Parse(Arg(1), System.Globalization.CultureInfo.InvariantCulture), int.MaxValue);
                    if (!Phone.IsAsking && phone.Top != null)
                        Phone.Print(phone.Describe(phone.Top));
                    break;
                case "plug":
                    world.AddPlug(Arg(1));
                    break;
                case "outbox":
                    world.PrintOutbox();
                    break;
                case "link":
                    world.OpenLink(Arg(1));
                    break;
                case "join":
                    if (!world.Join(line.Substring(4).Trim()))
                        throw new ArgumentException("no such network in range");
                    break;
                default:
                    throw new ArgumentException("unknown line; type help");
            }
        }

        // A bare number N stands for item N of the screen's Data (or first) list.
        private static string Item(IMvxViewModel top, Phone phone, string text)
        {
            if (!int.TryParse(text, out _))
                return text;
            var root = Roots(top, phone).First();
            var list = Phone.Property(root.GetType(), "Data") ?? Phone.Properties(root.GetType()).First(p => p.GetValue(root) is IList);
            return $"{list.Name}[{text}]";
        }

        private static void Set(IMvxViewModel top, Phone phone, string path, string text)
        {
            var dot = path.LastIndexOf('.');
            var owner = dot < 0 ? Roots(top, phone).FirstOrDefault(r => Phone.Property(r.GetType(), path) != null) : Find(top, phone, path.Substring(0, dot));
            var property = (owner == null ? null : Phone.Property(owner.GetType(), path.Substring(dot + 1))) ?? throw new ArgumentException($"no property {path}");
            var type = property.PropertyType;
            var value = type == typeof(string) ? text
                : TryFind(top, phone, text) is var found && found != null && type.IsInstanceOfType(found) ? found
                : TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
            property.SetValue(owner, value);
        }

        private static object Find(IMvxViewModel top, Phone phone, string path)
            => TryFind(top, phone, path) ?? throw new ArgumentException($"nothing at {path}");

        /// <summary>
        /// Follows PATH (Name, Name[N], dotted) from the screen; on MainViewModel from the shown tab
        /// first, then from MainViewModel itself.
        /// </summary>
        private static object TryFind(IMvxViewModel top, Phone phone, string path)
        {
            foreach (var root in Roots(top, phone))
            {
                object current = root;
                foreach (var part in path.Split('.'))
                {
                    var bracket = part.IndexOf('[');
                    var property = current == null ? null : Phone.Property(current.GetType(), bracket < 0 ? part : part.Substring(0, bracket));
                    current = property?.GetValue(current);
                    if (current != null && bracket >= 0)
                    {
                        var index = int.Parse(part.Substring(bracket + 1).TrimEnd(']'));
                        var items = ((IEnumerable)current).Cast<object>().ToList();
                        current = index < items.Count ? items[index] : null;
                    }
                }
                if (current != null)
                    return current;
            }
            return null;
        }

        private static object[] Roots(IMvxViewModel top, Phone phone)
            => top is MainViewModel main ? new[] { Phone.Views(main)[phone.Tab + 1], main } : new object[] { top };
    }
}
