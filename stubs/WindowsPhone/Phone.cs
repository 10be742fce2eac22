// Stand-in for the phone's own controls (Microsoft.Phone.Controls and .Shell in the Windows Phone 7.1 SDK, the
// Silverlight Toolkit's controls in Microsoft.Phone.Controls) and for the Bing Maps control
// (Microsoft.Phone.Controls.Maps): pages, the frame and its navigation, the app bar, context menus, pickers and a
// Web Mercator map on a 480 x 800 viewport. Plain, no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// Frame navigation runs in queued steps. Navigate builds a page from the XAML's x:Class and
    /// query string, calls NavigatedFrom on the shown page and pushes it onto the back stack. Show
    /// then sets the content, calls OnNavigatedTo, raises Navigated and queues Loaded, and GoBack
    /// pops the earlier page and shows it the same way.
    /// </summary>
    public enum PageOrientation { None, Portrait, Landscape, PortraitUp, PortraitDown, LandscapeLeft, LandscapeRight }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    public class PhoneApplicationPage : UserControl
    {
        internal Uri Source;
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; }
        public IApplicationBar ApplicationBar { get; set; }
        public PageOrientation Orientation { get; set; }
        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }

        internal void NavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);

        internal void NavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);

        internal void Rotate()
        {
            Orientation = Orientation == PageOrientation.LandscapeLeft ? PageOrientation.Portrait : PageOrientation.LandscapeLeft;
            OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(Orientation));
        }
    }

    // Navigation is queued, as on the phone: /Page.xaml?k=v makes a new page of that XAML's x:Class; GoBack returns to
    // the same earlier page object.
    public class PhoneApplicationFrame : ContentControl
    {
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();
        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;
        public bool CanGoBack => backStack.Count > 0;

        public bool Navigate(Uri source)
        {
            // Any failure throws later, inside the queued step, and NavigationFailed is never
            // raised, while Navigate still returns true; the phone raises NavigationFailed
            // instead.
            Dispatcher.BeginInvoke(() =>
            {
                string[] parts = source.OriginalString.Split('?');
                string className = (string)XamlReader.Read(new Uri(parts[0], UriKind.Relative)).Attribute(XamlReader.X + "Class");
                var page = (PhoneApplicationPage)Activator.CreateInstance(Application.Current.GetType().Assembly.GetType(className));
                page.Source = source;
                page.NavigationContext = new NavigationContext((parts.Length > 1 ? parts[1] : "").Split('&', StringSplitOptions.RemoveEmptyEntries)
                    .Select(pair => pair.Split('=', 2)).ToDictionary(pair => Uri.UnescapeDataString(pair[0]), pair => Uri.UnescapeDataString(pair.Length > 1 ? pair[1] : "")));
                if (Content is PhoneApplicationPage current)
                {
                    current.NavigatedFrom(new NavigationEventArgs(page, source));
                    backStack.Push(current);
                }
                Show(page);
            });
            return true;
        }

        public void GoBack()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // An empty back stack throws only when this queued step runs, while the phone's
                // GoBack throws InvalidOperationException at the call when CanGoBack is false.
                var page = backStack.Pop();
                ((PhoneApplicationPage)Content).NavigatedFrom(new NavigationEventArgs(page, page.Source));
                Show(page);
            });
        }

        void Show(PhoneApplicationPage page)
        {
            var e = new NavigationEventArgs(page, page.Source);
            page.NavigationService = new NavigationService(this);
            Content = page;
            page.NavigatedTo(e);
            Navigated?.Invoke(this, e);
            Dispatcher.BeginInvoke(page.RaiseLoaded);
        }
    }

    // Silverlight Toolkit: the context menu of an element, opened by a hold (or by the app), its items' DataContext
    // that of the element.
    public class ContextMenu : ItemsControl
    {
        internal static ContextMenu Open;

        public bool IsOpen
        {
            get { return Open == this; }
            set { Open = value ? this : Open == this ? null : Open; }
        }
    }

    public class MenuItem : ButtonBase
    {
        public object Header { get; set; }

        internal override void Touch()
        {
            base.Touch();
            ((ContextMenu)Parent).IsOpen = false;
        }
    }

    public static class ContextMenuService
    {
        static readonly ConditionalWeakTable<DependencyObject, ContextMenu> Menus = new ConditionalWeakTable<DependencyObject, ContextMenu>();

        public static ContextMenu GetContextMenu(DependencyObject element) => Menus.TryGetValue(element, out var menu) ? menu : null;

        public static void SetContextMenu(DependencyObject element, ContextMenu value)
        {
            Menus.AddOrUpdate(element, value);
            value.Parent = element;
        }
    }

    public class ListPicker : ItemsControl
    {
        public object Header { get; set; }
        public string FullModeHeader { get; set; }
        public int SelectedIndex { get; set; }
        /// <summary>
        /// SelectedItem reads only ItemsSource and cannot be set, so a picker filled through Items
        /// gives null here.
        /// </summary>
        public object SelectedItem => ItemsSource?.Cast<object>().ElementAtOrDefault(SelectedIndex);
    }

    // A ToggleSwitch raises Checked/Unchecked when IsChecked changes; a touch flips it.
    public class ToggleSwitch : ContentControl
    {
        bool? isChecked = false;
        public object Header { get; set; }
        public event EventHandler<RoutedEventArgs> Checked;
        public event EventHandler<RoutedEventArgs> Unchecked;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                bool changed = isChecked != value;
                isChecked = value;
                // Setting null raises Unchecked here, where the Toolkit's ToggleSwitch raises
                // Indeterminate.
                if (changed)
                {
                    (value == true ? Checked : Unchecked)?.Invoke(this, new RoutedEventArgs());
                }
            }
        }

        internal override void Touch()
        {
            IsChecked = IsChecked != true;
            base.Touch();
        }
    }

    public class PerformanceProgressBar : Control
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public enum ApplicationBarMode { Default, Minimized }
    public enum IdleDetectionMode { Enabled, Disabled }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        ApplicationBarMode Mode { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; } = true;
        public ApplicationBarMode Mode { get; set; }
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void RaiseClick() => Click?.Invoke(this, EventArgs.Empty);
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        /// <summary>
        /// No member raises Activated or Deactivated, so handlers for them never run in this stub.
        /// </summary>
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());

        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    public struct PositionOrigin
    {
        public PositionOrigin(double x, double y) { X = x; Y = y; }
        public double X { get; }
        public double Y { get; }
        public static PositionOrigin Center => new PositionOrigin(0.5, 0.5);
        public static PositionOrigin BottomCenter => new PositionOrigin(0.5, 1);
    }

    public class MapMode
    {
    }

    public class RoadMode : MapMode
    {
    }

    public class AerialMode : MapMode
    {
    }

    public class LocationCollection : Collection<GeoCoordinate>
    {
    }

    public class MapPolyline : FrameworkElement
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public LocationCollection Locations { get; set; }
    }

    public class Pushpin : ContentControl
    {
        public GeoCoordinate Location { get; set; }
        public PositionOrigin PositionOrigin { get; set; }
    }

    // Web Mercator on a 480 x 800 portrait viewport, 256-pixel tiles at zoom z.
    public class Map : Control
    {
        /// <summary>
        /// The viewport is fixed at 480 x 800 whatever the map's own size. At ZoomLevel 1 the world
        /// is 512 pixels wide, so with Center (0,0) the point (240,400) maps back to latitude 0,
        /// longitude 0.
        /// </summary>
        const double ViewportWidth = 480, ViewportHeight = 800;

        public Map() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public GeoCoordinate Center { get; set; } = new GeoCoordinate(0, 0);
        public double ZoomLevel { get; set; } = 1;
        public MapMode Mode { get; set; } = new RoadMode();
        public Visibility ZoomBarVisibility { get; set; }

        public void SetView(GeoCoordinate center, double zoomLevel)
        {
            if (center != null && !center.IsUnknown)
            {
                Center = center;
            }
            ZoomLevel = zoomLevel;
        }

        public GeoCoordinate ViewportPointToLocation(Point viewportPoint)
        {
            double size = 256 * Math.Pow(2, ZoomLevel);
            double x = X(Center) + viewportPoint.X - ViewportWidth / 2, y = Y(Center) + viewportPoint.Y - ViewportHeight / 2;
            return new GeoCoordinate(90 - 360 * Math.Atan(Math.Exp((y / size - 0.5) * 2 * Math.PI)) / Math.PI, x / size * 360 - 180);
        }

        public Point LocationToViewportPoint(GeoCoordinate location)
        {
            return new Point(X(location) - X(Center) + ViewportWidth / 2, Y(location) - Y(Center) + ViewportHeight / 2);
        }

        double X(GeoCoordinate location) => (location.Longitude + 180) / 360 * 256 * Math.Pow(2, ZoomLevel);

        double Y(GeoCoordinate location)
        {
            double sin = Math.Sin(location.Latitude * Math.PI / 180);
            return (0.5 - Math.Log((1 + sin) / (1 - sin)) / (4 * Math.PI)) * 256 * Math.Pow(2, ZoomLevel);
        }
    }
}
