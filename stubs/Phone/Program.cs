// The phone stand-in: hosts the app as a phone's Xamarin.Forms head would, with a text screen instead of a
// display and typed commands instead of touches. No Xamarin.Forms platform that runs on these machines is
// served, so this one does what a head does and no more: platform services (PhonePlatform.cs), new App(),
// OnStart, Appearing and Disappearing on every push and pop, the back button, alerts, toasts and OpenUri.
//
// Settings: --backend URL (App.BackendUrl, default the server stand-in's http://127.0.0.1:5080/api/),
// --offline (airplane mode before the app opens). The app's data folder is the user's local data folder
// (XDG_DATA_HOME). Commands, one a line: tap NAME, type NAME TEXT, pick NAME INDEX, back, accept, cancel,
// show, offline, online, quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom.Compiler;
using FormsVideoLibrary;
using ImageCircle.Forms.Plugin.Abstractions;
using TouchEffect;
using TVCompetition;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Phone
{
    public static class Program
    {
        static UiThread _ui;
        static App _app;
        static readonly List<AlertArguments> _alerts = new List<AlertArguments>();

        public static void Main(string[] args)
        {
            var backend = "http://127.0.0.1:5080/api/";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--backend" && i + 1 < args.Length)
                {
                    backend = args[++i];
                }
                else if (args[i] == "--offline")
                {
                    Connectivity.NetworkAccess = NetworkAccess.None;
                }
            }

            _ui = new UiThread();
            _ui.Invoke(() => Start(backend));

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var command = line.Trim();
                if (command == "quit")
                {
                    break;
                }
                if (command.Length > 0)
                {
                    _ui.Invoke(() => Run(command));
                }
            }
            Environment.Exit(0);
        }

        static void Start(string backend)
        {
            PhonePlatform.Init(_ui);
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create));
            App.BackendUrl = backend;
            VersionTracking.CurrentVersion = typeof(App).Assembly.GetName().Version.ToString(3);

            MessagingCenter.Subscribe<Page, AlertArguments>(_ui, Page.AlertSignalName, (page, alert) =>
            {
                _alerts.Add(alert);
                Console.WriteLine("alert: " + Describe(alert));
            });
            MessagingCenter.Subscribe<VideoPlayer>(_ui, VideoPlayer.PlayRequestedSignalName, player =>
            {
                ((IVideoPlayerController)player).Status = VideoStatus.Playing;
                Console.WriteLine("video plays: " + VideoFile(player));
            });

            _app = new App();
            var navigation = (NavigationPage)_app.MainPage;
            var controller = (INavigationPageController)navigation;
            controller.PushRequested += (sender, e) =>
            {
                // The pushed page is already the current one: the page under it disappears.
                var stack = navigation.Navigation.NavigationStack;
                ((IPageController)stack[stack.Count - 2]).SendDisappearing();
                _ui.Invoke(() => Appear(navigation.CurrentPage));
            };
            controller.PopRequested += (sender, e) =>
            {
                ((IPageController)e.Page).SendDisappearing();
                _ui.Invoke(() => Appear(navigation.CurrentPage));
            };

            _app.SendStart();
            navigation.CurrentPage.IsPlatformEnabled = true;
            Appear(navigation);
        }

        static void Appear(Page page)
        {
            // What a page's renderer does when it is made: alerts asked for before now are shown.
            page.IsPlatformEnabled = true;
            var shown = page is NavigationPage navigation ? navigation.CurrentPage : page;
            ((IPageController)page).SendAppearing();
            Show(shown);
        }

        static Page CurrentPage => ((NavigationPage)_app.MainPage).CurrentPage;

        static void Run(string command)
        {
            var parts = command.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
            var arg = parts.Length > 1 ? command.Substring(command.IndexOf(' ') + 1).Trim() : "";
            switch (parts[0])
            {
                case "tap":
                    Tap(arg);
                    break;
                case "type":
                    if (parts.Length > 1 && Find(parts[1]) is InputView input && Usable(input))
                    {
                        // The text is set in one step, so unlike typing on a phone the field is
                        // never focused and raises no Focused or Unfocused event.
                        input.Text = parts.Length > 2 ? parts[2] : "";
                    }
                    break;
                case "pick":
                    if (parts.Length > 2 && Find(parts[1]) is Picker picker && Usable(picker))
                    {
                        picker.SelectedIndex = int.Parse(parts[2]);
                    }
                    break;
                case "back":
                    if (!_app.MainPage.SendBackButtonPressed())
                    {
                        Console.WriteLine("back: the app closes");
                        Environment.Exit(0);
                    }
                    break;
                case "accept":
                case "cancel":
                    if (_alerts.Count > 0)
                    {
                        var alert = _alerts[0];
                        _alerts.RemoveAt(0);
                        alert.SetResult(parts[0] == "accept" && alert.Accept != null);
                    }
                    break;
                case "offline":
                    Connectivity.NetworkAccess = NetworkAccess.None;
                    break;
                case "online":
                    Connectivity.NetworkAccess = NetworkAccess.Internet;
                    break;
                case "show":
                    Show(CurrentPage);
                    break;
                default:
                    Console.WriteLine("unknown command: " + command);
                    break;
            }
        }

        static Element Find(string name) => CurrentPage.FindByName(name) as Element;

        // Whether a person could touch it: enabled, and it and every parent visible.
        static bool Usable(VisualElement view)
        {
            // InputTransparent is not checked, so a view that Xamarin.Forms would let touches pass
            // through can still be tapped or typed into here.
            if (!view.IsEnabled)
            {
                return false;
            }
            for (Element e = view; e != null; e = e.Parent)
            {
                if (e is VisualElement v && !v.IsVisible)
                {
                    return false;
                }
            }
            return true;
        }

        static void Tap(string name)
        {
            // A button without a name is tapped by its text.
            var target = Find(name) ?? Elements(CurrentPage).OfType<Button>().FirstOrDefault(b => b.Text == name);
            if (!(target is VisualElement view) || !Usable(view))
            {
                return;
            }
            if (view is IButtonController button)
            {
                // Only Clicked is raised; the Android renderers for buttons also send Pressed and
                // Released when a finger goes down and up.
                button.SendClicked();
            }
            else if (view is View gestures)
            {
                foreach (var tap in gestures.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                {
                    // Each tap recognizer fires whatever its NumberOfTapsRequired, where on a
                    // phone a single tap fires only those that need one tap.
                    tap.SendTapped(gestures);
                }
            }
        }

        static IEnumerable<Element> Elements(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
            {
                foreach (var e in Elements(child))
                {
                    yield return e;
                }
            }
        }

        static void Show(Page page)
        {
            var names = page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.GetCustomAttribute<GeneratedCodeAttribute>() != null && f.GetValue(page) is Element)
                .ToDictionary(f => (Element)f.GetValue(page), f => f.Name);
            var lines = new List<string> { "== " + page.GetType().Name };
            Render(page, names, lines);
            lines.AddRange(_alerts.Select(a => "alert: " + Describe(a)));
            lines.Add("==");
            Console.WriteLine(string.Join(Environment.NewLine, lines));
        }

        static void Render(Element element, Dictionary<Element, string> names, List<string> lines)
        {
            if (element is VisualElement visual && !visual.IsVisible)
            {
                return;
            }
            names.TryGetValue(element, out var name);
            var state = element is VisualElement v && !v.IsEnabled ? " [disabled]" : "";
            switch (element)
            {
                case Label label when !string.IsNullOrEmpty(label.Text):
                    lines.Add("label: " + label.Text);
                    break;
                case Entry entry when name != null:
                    lines.Add($"entry {name}: " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.Text));
                    break;
                case Button button:
                    lines.Add($"button {name ?? "-"}: {button.Text}{state}");
                    break;
                case ImageButton imageButton when name != null:
                    lines.Add($"imagebutton {name}: {Source(imageButton.Source)}{state}");
                    break;
                case Picker picker when name != null:
                    lines.Add($"picker {name}: " + (picker.SelectedIndex >= 0 ? picker.Items[picker.SelectedIndex] : "-"));
                    lines.AddRange(picker.Items.Select((item, i) => $"  {i} {item}"));
                    break;
                case TouchView touch when name != null:
                    var border = touch.Content is CircleImage circle ? circle.BorderColor.ToHex() : "-";
                    lines.Add($"touch {name}: border {border}{state}");
                    break;
                case Image image when image.Source != null:
                    lines.Add((name == null ? "image" : "image " + name) + ": " + Source(image.Source));
                    break;
                case VideoPlayer player:
                    lines.Add($"video: {VideoFile(player)} {player.Status}");
                    break;
                case ActivityIndicator activity when activity.IsRunning:
                    lines.Add("activity running");
                    break;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Render(child, names, lines);
            }
        }

        static string Source(ImageSource source)
        {
            switch (source)
            {
                case FileImageSource file: return file.File;
                case UriImageSource uri: return uri.Uri?.ToString();
                default: return source?.ToString() ?? "-";
            }
        }

        static string VideoFile(VideoPlayer player) => (player.Source as FileVideoSource)?.File ?? "-";

        static string Describe(AlertArguments alert) =>
            $"{alert.Title} | {alert.Message} | accept: {alert.Accept ?? "-"} | cancel: {alert.Cancel ?? "-"}";
    }
}
