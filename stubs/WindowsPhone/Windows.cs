// Stand-in for Silverlight's System.Windows (Windows Phone 7.1 SDK): the element tree, the application, resources,
// dialogs, input, navigation arguments and the UI thread's dispatcher, as the phone runs them. Plain, no drawing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X { get; set; }
        public double Y { get; set; }
    }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.UI;
    }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public sealed class RoutedEvent
    {
    }

    public class UIElement : DependencyObject
    {
        public static readonly RoutedEvent MouseLeftButtonDownEvent = new RoutedEvent();
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1;
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event EventHandler<GestureEventArgs> Tap;

        /// <summary>
        /// The routed event and handledEventsToo are ignored here: every handler joins
        /// MouseLeftButtonDown and runs only when that event is raised. Silverlight honors the
        /// given event and, with handledEventsToo, also calls the handler for events already marked
        /// Handled.
        /// </summary>
        public void AddHandler(RoutedEvent routedEvent, Delegate handler, bool handledEventsToo)
        {
            MouseLeftButtonDown += (MouseButtonEventHandler)handler;
        }

        // A touch of the element: what the phone raises for a finger's tap.
        internal virtual void Touch()
        {
            // Both events fire on this element alone, and Handled is never read. In Silverlight
            // they bubble up through the element's ancestors until a handler sets Handled.
            MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
            Tap?.Invoke(this, new GestureEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        object dataContext;
        internal Dictionary<string, object> NameScope;
        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        public HorizontalAlignment HorizontalAlignment { get; set; } = HorizontalAlignment.Stretch;
        public VerticalAlignment VerticalAlignment { get; set; } = VerticalAlignment.Stretch;
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public DependencyObject Parent { get; internal set; }
        public event RoutedEventHandler Loaded;

        public object DataContext
        {
            get { return dataContext ?? (Parent as FrameworkElement)?.DataContext; }
            set { dataContext = value; }
        }

        public object FindName(string name)
        {
            for (var e = this; e != null; e = e.Parent as FrameworkElement)
            {
                if (e.NameScope != null)
                {
                    return e.NameScope.TryGetValue(name, out var found) ? found : null;
                }
            }
            return null;
        }

        internal void RaiseLoaded() => Loaded?.Invoke(this, new RoutedEventArgs());
    }

    // A lookup that misses falls back to the app's resources, then to the phone's (dark) theme.
    public class ResourceDictionary : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                if (TryGetValue(key, out var value))
                {
                    return value;
                }
                var app = Application.Current?.Resources;
                return app != null && app != this ? app[key] : Theme.TryGetValue(key, out value) ? value : null;
            }
            set { base[key] = value; }
        }

        public bool Contains(object key) => ContainsKey(key);

        /// <summary>
        /// The theme is fixed to dark with a blue accent, and each text style key resolves to its
        /// own name as a string. The phone gives the user's chosen theme and accent, and Style
        /// objects for these keys.
        /// </summary>
        static readonly Dictionary<object, object> Theme = new Dictionary<object, object>
        {
            { "PhoneLightThemeVisibility", Visibility.Collapsed }, { "PhoneDarkThemeVisibility", Visibility.Visible },
            { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) }, { "PhoneBackgroundBrush", new SolidColorBrush(Colors.Black) },
            { "PhoneAccentBrush", new SolidColorBrush(Colors.Blue) }, { "PhoneFontFamilyNormal", "Segoe WP" },
            { "PhoneFontFamilyLight", "Segoe WP Light" }, { "PhoneFontSizeNormal", 20.0 },
            { "PhoneTextNormalStyle", "PhoneTextNormalStyle" }, { "PhoneTextTitle1Style", "PhoneTextTitle1Style" },
            { "PhoneTextLargeStyle", "PhoneTextLargeStyle" }, { "PhoneTextSubtleStyle", "PhoneTextSubtleStyle" },
            { "PhoneTextExtraLargeStyle", "PhoneTextExtraLargeStyle" },
        };
    }

    public class DataTemplate : FrameworkTemplate
    {
    }

    // A template keeps its XAML and builds it when used, its events hooked to the page that holds it.
    public class FrameworkTemplate : DependencyObject
    {
        internal System.Xml.Linq.XElement Xaml;
        internal object Owner;

        internal FrameworkElement Build(object dataContext) => (FrameworkElement)XamlReader.Build(this, dataContext);
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application() { Current = this; }
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public UIElement RootVisual { get; set; }
        public SilverlightHost Host { get; } = new SilverlightHost();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator) => XamlReader.Load(component, resourceLocator);

        internal bool RaiseUnhandledException(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e, false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class Deployment : DependencyObject
    {
        public static Deployment Current { get; } = new Deployment();
    }

    // The phone's dialog: prints its caption and text and takes the next input line as the user's answer.
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.WriteLine("[" + caption + "] " + messageBoxText + (button == MessageBoxButton.OKCancel ? "  (ok / cancel)" : "  (ok)"));
            string answer = Console.In.ReadLine();
            Console.WriteLine("> " + answer);
            // Any answer other than "cancel" counts as OK, and an OK-only box returns OK whatever
            // is typed, an empty or missing line included, where the phone shows a modal dialog.
            return button == MessageBoxButton.OKCancel && answer?.Trim().ToLowerInvariant() == "cancel" ? MessageBoxResult.Cancel : MessageBoxResult.OK;
        }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Input
{
    public class MouseButtonEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }

    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public class GestureEventArgs : RoutedEventArgs
    {
        public bool Handled { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; }
        public Uri Uri { get; }
    }

    public class NavigationFailedEventArgs : EventArgs
    {
    }

    public sealed class NavigationService
    {
        readonly Microsoft.Phone.Controls.PhoneApplicationFrame frame;
        internal NavigationService(Microsoft.Phone.Controls.PhoneApplicationFrame frame) { this.frame = frame; }
        public bool Navigate(Uri source) => frame.Navigate(source);
        public void GoBack() => frame.GoBack();
    }

    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> query) { QueryString = query; }
        public IDictionary<string, string> QueryString { get; }
    }
}

namespace System.Windows.Threading
{
    // The UI thread's one queue, and its SynchronizationContext: posts, WebClient replies and timers all run here.
    public class Dispatcher : SynchronizationContext
    {
        static Dispatcher ui;
        readonly Queue<Action> queue = new Queue<Action>();
        internal readonly List<DispatcherTimer> Timers = new List<DispatcherTimer>();
        int operations;

        internal static Dispatcher UI => ui ?? (ui = new Dispatcher());

        internal static void Reset() => ui = new Dispatcher();

        public void BeginInvoke(Action a) => Post(_ => a(), null);

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (queue)
            {
                queue.Enqueue(() => d(state));
                Monitor.PulseAll(queue);
            }
        }

        public override void Send(SendOrPostCallback d, object state) => d(state);

        public override SynchronizationContext CreateCopy() => this;

        public override void OperationStarted()
        {
            lock (queue)
            {
                operations++;
            }
        }

        public override void OperationCompleted()
        {
            lock (queue)
            {
                operations--;
                Monitor.PulseAll(queue);
            }
        }

        // The host's pump: runs the queue, the due timers and the replies of outstanding operations until none is left.
        // An exception out of a handler goes to Application.UnhandledException; unhandled, it ends the app.
        public void RunUntilIdle()
        {
            SynchronizationContext.SetSynchronizationContext(this);
            while (true)
            {
                Action next;
                lock (queue)
                {
                    while (queue.Count == 0)
                    {
                        var timer = Timers.Where(t => t.IsEnabled).OrderBy(t => t.Due).FirstOrDefault();
                        if (timer == null && operations <= 0)
                        {
                            return;
                        }
                        var wait = timer == null ? Timeout.InfiniteTimeSpan : timer.Due - DateTime.UtcNow;
                        if (timer != null && wait <= TimeSpan.Zero)
                        {
                            timer.Due = DateTime.UtcNow + timer.Interval;
                            queue.Enqueue(timer.RaiseTick);
                        }
                        else
                        {
                            Monitor.Wait(queue, wait);
                        }
                    }
                    next = queue.Dequeue();
                }
                try
                {
                    next();
                }
                catch (Exception e) when (Application.Current != null && Application.Current.RaiseUnhandledException(e))
                {
                }
            }
        }
    }

    public class DispatcherTimer
    {
        readonly Dispatcher dispatcher = Dispatcher.UI;
        TimeSpan interval;
        internal DateTime Due;

        public TimeSpan Interval
        {
            get { return interval; }
            set { interval = value; Due = DateTime.UtcNow + value; }
        }

        public bool IsEnabled { get; private set; }
        public event EventHandler Tick;

        public void Start()
        {
            Due = DateTime.UtcNow + interval;
            IsEnabled = true;
            if (!dispatcher.Timers.Contains(this))
            {
                dispatcher.Timers.Add(this);
            }
        }

        public void Stop() => IsEnabled = false;

        internal void RaiseTick()
        {
            if (IsEnabled)
            {
                Tick?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
