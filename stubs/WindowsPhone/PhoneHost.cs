// The phone that runs the app, as the console emulator (stubs/Emulator) and the tests use it: starts the app from its
// manifest, pumps its UI thread, prints the screen and carries out the user's commands. Part of the phone's stand-in.
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone
{
    public class PhoneHost
    {
        public const string Commands = "tap N|TEXT, hold N|TEXT, type NAME TEXT, pick NAME ITEM, drag DX DY, back, gps LAT LON, heading DEGREES, rotate";
        readonly Assembly app;
        readonly GeoCoordinate position;
        readonly List<(object Element, string Label)> entries = new List<(object, string)>();
        PhoneApplicationFrame frame;

        public PhoneHost(Assembly app, GeoCoordinate position)
        {
            this.app = app;
            this.position = position;
        }

        public bool Closed { get; private set; }

        public PhoneApplicationPage Page => frame?.Content as PhoneApplicationPage;

        // The emulator: starts the app with the GPS at [LAT LON] (none: no fix), then takes commands from standard input.
        public static int Run(Assembly app, string[] args)
        {
            var position = args.Length >= 2 ? new GeoCoordinate(Number(args[0]), Number(args[1])) : null;
            var host = new PhoneHost(app, position);
            try
            {
                host.Start();
                Console.Write(host.Screen());
                string line;
                while (!host.Closed && (line = Console.In.ReadLine()) != null)
                {
                    if (line.Trim().Length > 0)
                    {
                        Console.WriteLine("> " + line.Trim());
                        host.Execute(line);
                        Console.Write(host.Screen());
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.WriteLine("The app stopped: " + e);
                return 1;
            }
        }

        // Reads NavigationPage from the manifest, creates the app's start class, raises Launching and navigates there.
        public void Start()
        {
            Dispatcher.Reset();
            IsolatedStorageSettings.Reload();
            GeoCoordinateWatcher.SetDevicePosition(position, true);
            Compass.Reset();
            ContextMenu.Open = null;
            using (var manifest = app.GetManifestResourceStream("Properties/WMAppManifest.xml"))
            {
                string page = (string)XDocument.Load(manifest).Descendants("DefaultTask").First().Attribute("NavigationPage");
                Run(() =>
                {
                    var application = Activator.CreateInstance(app.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                    PhoneApplicationService.Current?.RaiseLaunching();
                    frame = (PhoneApplicationFrame)application.GetType().GetProperty("RootFrame").GetValue(application);
                    frame.Navigate(new Uri("/" + page, UriKind.Relative));
                });
            }
        }

        // Carries out one command, then lets the app settle.
        public void Execute(string command)
        {
            try
            {
                Carry(command);
            }
            catch (FormatException) when (!Closed)
            {
                Console.WriteLine("Numbers are written as 47.6097 or -122.3331.");
            }
        }

        void Carry(string command)
        {
            Screen();
            string[] words = command.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string rest = command.Trim().Substring(words[0].Length).Trim();
            switch (words[0] + "/" + words.Length)
            {
                case "tap/2":
                case "tap/3":
                    Act(rest, Tap);
                    break;
                case "hold/2":
                case "hold/3":
                    Act(rest, Hold);
                    break;
                case "type/3" when Page.FindName(words[1]) is TextBox box:
                    Run(() => box.Text = words[2]);
                    break;
                case "pick/3" when Page.FindName(words[1]) is ListPicker picker:
                    Run(() => Pick(picker, words[2]));
                    break;
                case "drag/3" when entries.Select(e => e.Element).OfType<Map>().FirstOrDefault() is Map map:
                    var centre = map.ViewportPointToLocation(new Point(240 - Number(words[1]), 400 - Number(words[2])));
                    Run(() => map.SetView(centre, map.ZoomLevel));
                    break;
                case "back/1":
                    Run(() =>
                    {
                        ContextMenu.Open = null;
                        if (frame.CanGoBack)
                        {
                            frame.GoBack();
                        }
                        else
                        {
                            PhoneApplicationService.Current?.RaiseClosing();
                            Closed = true;
                        }
                    });
                    break;
                case "gps/3":
                    var device = new GeoCoordinate(Number(words[1]), Number(words[2]));
                    Run(() => GeoCoordinateWatcher.SetDevicePosition(device, false));
                    break;
                case "heading/2":
                    double heading = Number(words[1]);
                    Run(() => Compass.SetHeading(heading));
                    break;
                case "rotate/1":
                    Run(Page.Rotate);
                    break;
                default:
                    Console.WriteLine("Can't do \"" + command.Trim() + "\" here. Commands: " + Commands);
                    break;
            }
        }

        // The page's visible elements that show text or take a tap, numbered, then an open context menu and the app bar.
        public string Screen()
        {
            entries.Clear();
            var screen = new StringBuilder();
            if (Closed || Page == null)
            {
                return "(the app is closed)" + Environment.NewLine;
            }
            screen.AppendLine("==== " + Page.GetType().Name + " (" + Page.Orientation + ") ====");
            Walk(Page.Content, screen);
            if (ContextMenu.Open is ContextMenu menu)
            {
                screen.AppendLine("-- menu --");
                foreach (var item in menu.Items.OfType<MenuItem>().Where(i => i.Visibility == Visibility.Visible))
                {
                    Add(screen, item, item.Header?.ToString(), item.Header?.ToString());
                }
            }
            if (Page.ApplicationBar is IApplicationBar bar && bar.IsVisible)
            {
                screen.AppendLine("-- app bar" + (bar.Mode == ApplicationBarMode.Minimized ? " (minimized)" : "") + " --");
                foreach (ApplicationBarIconButton button in bar.Buttons)
                {
                    Add(screen, button, button.Text, "[" + button.Text + "] " + button.IconUri);
                }
                foreach (ApplicationBarMenuItem item in bar.MenuItems)
                {
                    Add(screen, item, item.Text, "menu: " + item.Text);
                }
            }
            return screen.ToString();
        }

        void Walk(object element, StringBuilder screen)
        {
            if (element is UIElement shown && (shown.Visibility == Visibility.Collapsed || shown.Opacity <= 0))
            {
                return;
            }
            string disabled = element is Control control && !control.IsEnabled ? " (disabled)" : "";
            switch (element)
            {
                case TextBlock text:
                    if (!string.IsNullOrEmpty(text.Text))
                    {
                        Add(screen, text, text.Text, text.Text + disabled);
                    }
                    break;
                case TextBox box:
                    Add(screen, box, box.Name, "[" + box.Name + ": " + box.Text + "_]");
                    break;
                case RadioButton radio:
                    Add(screen, radio, Show(radio.Content), (radio.IsChecked == true ? "(o) " : "( ) ") + Show(radio.Content) + disabled);
                    break;
                case Pushpin pin:
                    Add(screen, pin, Show(pin.Content), "pin " + (pin.Name == null ? "" : pin.Name + " ") + Show(pin.Content) + " at " + Show(pin.Location));
                    break;
                case ButtonBase button:
                    Add(screen, button, Show(button.Content), "[" + Show(button.Content) + "]" + disabled);
                    break;
                case ToggleSwitch toggle:
                    Add(screen, toggle, Show(toggle.Header), Show(toggle.Header) + ": " + (toggle.IsChecked == true ? "On" : "Off"));
                    break;
                case ListPicker picker:
                    Add(screen, picker, Show(picker.Header), Show(picker.Header) + ": " + Show(picker.SelectedItem));
                    break;
                case Image image:
                    string rotation = image.RenderTransform is CompositeTransform turn ? " rotated " + turn.Rotation + "°" : "";
                    Add(screen, image, image.Name, "image " + image.Name + " " + (image.Source as BitmapImage)?.UriSource + " " + image.Width + "x" + image.Height
                        + " " + image.HorizontalAlignment + "/" + image.VerticalAlignment + rotation);
                    break;
                case MapPolyline line:
                    Add(screen, line, "line", "line through " + string.Join("  ", line.Locations.Select(Show)));
                    break;
                case Map map:
                    Add(screen, map, "map", "map centre " + Show(map.Center) + " zoom " + map.ZoomLevel.ToString("0.##", CultureInfo.InvariantCulture) + " " + (map.Mode is AerialMode ? "aerial" : "road"));
                    map.Children.ToList().ForEach(child => Walk(child, screen));
                    break;
                case Panel panel:
                    panel.Children.ToList().ForEach(child => Walk(child, screen));
                    break;
                case ItemsControl items:
                    items.Containers.ForEach(child => Walk(child, screen));
                    break;
                case ContentControl content:
                    Walk(content.Content, screen);
                    break;
            }
        }

        void Add(StringBuilder screen, object element, string label, string line)
        {
            entries.Add((element, label ?? ""));
            screen.AppendLine(string.Format("{0,3}. {1}", entries.Count, line));
        }

        static string Show(object value)
        {
            switch (value)
            {
                case null:
                    return "";
                case GeoCoordinate location:
                    return location.IsUnknown ? "unknown" : location.Latitude.ToString("0.000000", CultureInfo.InvariantCulture) + "," + location.Longitude.ToString("0.000000", CultureInfo.InvariantCulture);
                case UIElement element:
                    return "(" + element.GetType().Name + ")";
                default:
                    return value.ToString().Replace(Environment.NewLine, " / ");
            }
        }

        static double Number(string text) => double.Parse(text, CultureInfo.InvariantCulture);

        // Finds the element by its number on the screen or by its text (whole, else a part of it), then acts on the UI thread.
        void Act(string target, Action<object> action)
        {
            var found = (int.TryParse(target, out int n) && n >= 1 && n <= entries.Count ? entries[n - 1].Element
                : entries.Where(e => e.Label.Equals(target, StringComparison.OrdinalIgnoreCase)).Select(e => e.Element).FirstOrDefault()
                ?? entries.Where(e => e.Label.IndexOf(target, StringComparison.OrdinalIgnoreCase) >= 0).Select(e => e.Element).FirstOrDefault());
            if (found == null)
            {
                Console.WriteLine("Nothing on the screen is \"" + target + "\".");
                return;
            }
            Run(() => action(found));
        }

        // A touch: MouseLeftButtonDown, Tap, Click; checks a RadioButton, flips a ToggleSwitch. Closes an open menu.
        void Tap(object element)
        {
            if ((element as Control)?.IsEnabled == false || (element as ApplicationBarMenuItem)?.IsEnabled == false)
            {
                Console.WriteLine("That is disabled.");
                return;
            }
            if (!(element is MenuItem))
            {
                ContextMenu.Open = null;
            }
            if (element is ApplicationBarMenuItem item)
            {
                item.RaiseClick();
            }
            else
            {
                ((UIElement)element).Touch();
            }
        }

        void Hold(object element)
        {
            for (var e = element as FrameworkElement; e != null; e = e.Parent as FrameworkElement)
            {
                if (ContextMenuService.GetContextMenu(e) is ContextMenu menu)
                {
                    menu.IsOpen = true;
                    return;
                }
            }
            Console.WriteLine("That has no menu.");
        }

        static void Pick(ListPicker picker, string item)
        {
            int index = picker.ItemsSource.Cast<object>().Select(i => i.ToString()).ToList().FindIndex(i => i.Equals(item, StringComparison.OrdinalIgnoreCase));
            if (index < 0)
            {
                Console.WriteLine(Show(picker.Header) + " has no \"" + item + "\".");
                return;
            }
            picker.SelectedIndex = index;
        }

        // Posts the action to the UI thread and pumps until the app is idle; an exception the app does not handle ends it.
        void Run(Action action)
        {
            Dispatcher.UI.BeginInvoke(action);
            try
            {
                Dispatcher.UI.RunUntilIdle();
            }
            catch
            {
                Closed = true;
                throw;
            }
        }
    }
}
