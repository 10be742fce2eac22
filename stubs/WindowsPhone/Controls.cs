// Stand-in for Silverlight's controls, shapes, brushes, images and storyboards (System.Windows.Controls, .Shapes,
// .Media, .Media.Imaging, .Media.Animation in the Windows Phone 7.1 SDK): the properties and events the app's jobs use.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls
{
    /// <summary>
    /// Panels, content controls and item containers set an element's Parent as they take it in,
    /// RadioButton grouping follows that link, and the internal Touch acts as a tap, raising Click
    /// after the control's own change.
    /// </summary>
    public class UIElementCollection : Collection<UIElement>
    {
        readonly DependencyObject owner;
        internal UIElementCollection(DependencyObject owner) { this.owner = owner; }

        protected override void InsertItem(int index, UIElement item)
        {
            if (item is FrameworkElement element)
            {
                element.Parent = owner;
            }
            base.InsertItem(index, item);
        }
    }

    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
        public Brush Background { get; set; }
        public ControlTemplate Template { get; set; }
        /// <summary>
        /// Focus always reports success here, while Silverlight returns false when the control
        /// cannot take focus.
        /// </summary>
        public bool Focus() => true;
    }

    public class ContentControl : Control
    {
        object content;

        public object Content
        {
            get { return content; }
            set
            {
                content = value;
                if (value is FrameworkElement element)
                {
                    element.Parent = this;
                }
            }
        }
    }

    public class UserControl : ContentControl
    {
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class Panel : FrameworkElement
    {
        public Panel() { Children = new UIElementCollection(this); }
        public UIElementCollection Children { get; }
        public Brush Background { get; set; }
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public Brush Foreground { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;

        internal override void Touch()
        {
            base.Touch();
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class Button : ButtonBase
    {
    }

    // Radio buttons in one panel are one group: checking one unchecks the others.
    public class RadioButton : ButtonBase
    {
        bool? isChecked = false;

        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                // Grouping here is by shared parent Panel alone, and the buttons it unchecks raise
                // nothing, unlike Silverlight's RadioButton, which raises Unchecked on them.
                if (value == true && Parent is Panel panel)
                {
                    foreach (var other in panel.Children.OfType<RadioButton>().Where(r => r != this))
                    {
                        other.isChecked = false;
                    }
                }
            }
        }

        internal override void Touch()
        {
            IsChecked = true;
            base.Touch();
        }
    }

    public class ControlTemplate : FrameworkTemplate
    {
    }

    // Items that are elements stand as they are; other items are built from the item template, the item as DataContext.
    public class ItemsControl : Control
    {
        List<FrameworkElement> containers;

        public ItemsControl()
        {
            Items.CollectionChanged += (s, e) => containers = null;
        }

        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// Containers come from Items alone and ItemsSource is never read, while Silverlight builds
        /// its items from ItemsSource once that is set.
        /// </summary>
        internal List<FrameworkElement> Containers => containers ?? (containers = Items.Select(Container).ToList());

        FrameworkElement Container(object item)
        {
            var element = item as FrameworkElement ?? ItemTemplate?.Build(item) ?? new TextBlock { Text = item?.ToString() };
            element.Parent = this;
            if (!(item is FrameworkElement))
            {
                element.DataContext = item;
            }
            return element;
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    public class ListBox : ItemsControl
    {
        /// <summary>
        /// SelectionChanged is never raised in this stub, unlike Silverlight, where a change of
        /// selection raises it.
        /// </summary>
        public event SelectionChangedEventHandler SelectionChanged;
    }
}

namespace System.Windows.Shapes
{
    public class Ellipse : FrameworkElement
    {
    }
}

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }

    public static class Colors
    {
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Red => Color.FromArgb(255, 255, 0, 0);
        public static Color Blue => Color.FromArgb(255, 0, 0, 255);
        public static Color Transparent => Color.FromArgb(0, 255, 255, 255);
    }

    public class Brush : DependencyObject
    {
    }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public class Transform : DependencyObject
    {
    }

    public class CompositeTransform : Transform
    {
        public double CenterX { get; set; }
        public double CenterY { get; set; }
        public double Rotation { get; set; }
    }

    public class ImageSource : DependencyObject
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        internal string TargetName, TargetProperty;
        public bool AutoReverse { get; set; }
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    // Begin() sets each animation's target property to its end value at once: To, or From where it auto-reverses.
    public class Storyboard : Timeline
    {
        internal FrameworkElement Scope;
        public List<Timeline> Children { get; } = new List<Timeline>();

        public static void SetTargetName(Timeline element, string name) => element.TargetName = name;

        public static void SetTargetProperty(Timeline element, string path) => element.TargetProperty = path;

        public void Begin()
        {
            foreach (var animation in Children.OfType<DoubleAnimation>())
            {
                var target = Scope.FindName(animation.TargetName);
                // The path is cut to its last segment and looked up on the named element itself,
                // so "(UIElement.RenderTransform).(CompositeTransform.Rotation)" becomes
                // "Rotation" on that element, while Silverlight follows the whole path.
                var property = target.GetType().GetProperty(animation.TargetProperty.Trim('(', ')').Split('.').Last());
                var end = animation.AutoReverse ? animation.From : animation.To;
                if (end != null)
                {
                    property.SetValue(target, end.Value);
                }
            }
        }
    }
}
