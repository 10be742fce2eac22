// Stand-in for Silverlight's XAML loader behind Application.LoadComponent: reads an embedded XAML file and builds its
// tree under the given root object (names, events hooked to the root's methods, the properties the stand-ins have,
// StaticResource, Binding, attached properties, property elements, content; templates kept to be built when used).
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Xml.Linq;

namespace System.Windows
{
    internal class XamlReader
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";
        const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        static readonly string[] PresentationNamespaces = { "System.Windows", "System.Windows.Controls", "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation" };
        static readonly string[] ContentProperties = { "Children", "Items", "Buttons", "Content", "Child" };
        static readonly ConcurrentDictionary<XName, Type> Types = new ConcurrentDictionary<XName, Type>();
        static readonly object Skip = new object();

        readonly object root;
        readonly object dataContext;
        readonly bool inTemplate;
        readonly List<object> ancestors = new List<object>();

        XamlReader(object root, object dataContext, bool inTemplate)
        {
            this.root = root;
            this.dataContext = dataContext;
            this.inTemplate = inTemplate;
        }

        // "/Assembly;component/Path.xaml", or "/Path.xaml" in the app's assembly.
        internal static XElement Read(Uri uri)
        {
            string path = uri.OriginalString.TrimStart('/');
            var assembly = Application.Current.GetType().Assembly;
            int component = path.IndexOf(";component/", StringComparison.Ordinal);
            if (component >= 0)
            {
                string name = path.Substring(0, component);
                assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == name);
                path = path.Substring(component + 11);
            }
            using (var stream = assembly.GetManifestResourceStream(path) ?? throw new InvalidOperationException("No XAML resource " + uri))
            {
                return XDocument.Load(stream).Root;
            }
        }

        internal static void Load(object component, Uri uri) => new XamlReader(component, null, false).Fill(Read(uri), component);

        internal static object Build(FrameworkTemplate template, object dataContext)
        {
            var reader = new XamlReader(template.Owner, dataContext, true);
            reader.ancestors.Add(template.Owner);
            return reader.Create(template.Xaml);
        }

        object Create(XElement element)
        {
            var type = Resolve(element.Name) ?? throw new InvalidOperationException("Unknown XAML element " + element.Name);
            var obj = Activator.CreateInstance(type);
            Fill(element, obj);
            return obj;
        }

        void Fill(XElement element, object obj)
        {
            if (obj is FrameworkTemplate template)
            {
                template.Xaml = element.Elements().FirstOrDefault();
                template.Owner = root;
            }
            if (obj is Storyboard storyboard)
            {
                storyboard.Scope = (FrameworkElement)root;
            }
            foreach (var attribute in element.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                // Of the x: attributes only Name has an effect here; x:Key is read only for items
                // of a dictionary property element.
                if (attribute.Name.Namespace == X)
                {
                    if (name == "Name")
                    {
                        Register(attribute.Value, obj);
                    }
                }
                else if (name.Contains('.'))
                {
                    var owner = Resolve((attribute.Name.Namespace == XNamespace.None ? element.Name.Namespace : attribute.Name.Namespace) + name.Split('.')[0]);
                    SetAttached(owner, name.Split('.')[1], obj, Value(attribute.Value, null));
                }
                else if (obj.GetType().GetEvent(name) is EventInfo e)
                {
                    var handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    e.AddEventHandler(obj, Delegate.CreateDelegate(e.EventHandlerType, root, handler));
                }
                else if (obj.GetType().GetProperty(name) is PropertyInfo property && property.CanWrite)
                {
                    var value = Value(attribute.Value, property.PropertyType);
                    // An attribute is dropped without error when it names no event, attached
                    // property or writable property, or when its value fits no conversion.
                    // Silverlight's parser throws a XamlParseException instead.
                    if (value != Skip)
                    {
                        property.SetValue(obj, value);
                    }
                }
            }
            if (obj is FrameworkTemplate)
            {
                return;
            }
            ancestors.Add(obj);
            foreach (var child in element.Elements())
            {
                string name = child.Name.LocalName;
                int dot = name.IndexOf('.');
                if (dot < 0)
                {
                    AddContent(obj, Create(child));
                    continue;
                }
                var owner = Resolve(child.Name.Namespace + name.Substring(0, dot));
                var property = obj.GetType().GetProperty(name.Substring(dot + 1));
                // An unknown property element is skipped in the same way, where Silverlight fails
                // the load.
                if (owner == null || (property == null && owner.GetMethod("Set" + name.Substring(dot + 1)) == null))
                {
                    continue;
                }
                foreach (var item in child.Elements())
                {
                    var value = Create(item);
                    if (!owner.IsInstanceOfType(obj))
                    {
                        SetAttached(owner, name.Substring(dot + 1), obj, value);
                    }
                    else if (property.GetValue(obj) is IDictionary dictionary)
                    {
                        dictionary[(string)item.Attribute(X + "Key") ?? (string)item.Attribute(X + "Name")] = value;
                    }
                    else if (property.GetValue(obj) is IList list)
                    {
                        list.Add(value);
                    }
                    else
                    {
                        property.SetValue(obj, value);
                    }
                }
            }
            ancestors.RemoveAt(ancestors.Count - 1);
        }

        void Register(string name, object obj)
        {
            if (obj is FrameworkElement element)
            {
                element.Name = name;
            }
            if (!inTemplate && root is FrameworkElement scope)
            {
                (scope.NameScope ?? (scope.NameScope = new Dictionary<string, object>()))[name] = obj;
            }
        }

        void SetAttached(Type owner, string property, object obj, object value)
        {
            var setter = owner?.GetMethod("Set" + property, BindingFlags.Public | BindingFlags.Static);
            if (setter != null && value != Skip)
            {
                setter.Invoke(null, new[] { obj, value is string text ? Value(text, setter.GetParameters()[1].ParameterType) : value });
            }
        }

        static void AddContent(object obj, object child)
        {
            var property = ContentProperties.Select(p => obj.GetType().GetProperty(p)).FirstOrDefault(p => p != null)
                ?? throw new InvalidOperationException(obj.GetType().Name + " takes no content");
            if (property.Name != "Content" && property.GetValue(obj) is IList list)
            {
                list.Add(child);
            }
            else
            {
                property.SetValue(obj, child);
            }
            if (child is FrameworkElement element && element.Parent == null)
            {
                element.Parent = obj as DependencyObject;
            }
        }

        // The value of an attribute for a property of the given type (null: as the text is); Skip where none fits.
        object Value(string text, Type type)
        {
            // A Binding is read once, when a template is built, from the data item given to it,
            // and only its path is used. Settings after a comma, such as a converter, are dropped,
            // later changes never reach the target, and outside templates bindings are skipped.
            // Silverlight's bindings are live.
            var extension = Regex.Match(text, @"^\{(\w+)\s*(?:Path=)?([^,}\s]*)");
            if (extension.Success)
            {
                string argument = extension.Groups[2].Value;
                object value = Skip;
                if (extension.Groups[1].Value == "StaticResource")
                {
                    // A key found nowhere gives null here, and the property is set to null, where
                    // Silverlight fails with a parse error.
                    value = ancestors.OfType<FrameworkElement>().Reverse().Where(a => a.Resources.ContainsKey(argument)).Select(a => a.Resources[argument]).FirstOrDefault()
                        ?? (Application.Current?.Resources ?? new ResourceDictionary())[argument];
                }
                else if (extension.Groups[1].Value == "Binding" && dataContext != null)
                {
                    value = argument == "" ? dataContext : dataContext.GetType().GetProperty(argument)?.GetValue(dataContext);
                    value = type == typeof(string) ? value?.ToString() : value;
                }
                return type == null || value == null || type.IsInstanceOfType(value) ? value : Skip;
            }
            return type == null ? text : Convert(text, Nullable.GetUnderlyingType(type) ?? type);
        }

        static object Convert(string text, Type type)
        {
            if (type == typeof(string) || type == typeof(object))
            {
                return text;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type.IsPrimitive)
            {
                return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out _) || type == typeof(bool)
                    ? System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture) : Skip;
            }
            if (type == typeof(Uri))
            {
                return new Uri(text, UriKind.RelativeOrAbsolute);
            }
            if (type == typeof(ImageSource))
            {
                return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            }
            if (type == typeof(Brush) && typeof(Colors).GetProperty(text) is PropertyInfo color)
            {
                return new SolidColorBrush((Color)color.GetValue(null));
            }
            // Types outside those above are skipped, such as Thickness, GridLength or a hex colour
            // for a brush, where Silverlight converts them from text.
            return Skip;
        }

        // The presentation namespace names System.Windows and its controls, shapes, media and animation namespaces;
        // "clr-namespace:NS;assembly=..." names NS.
        static Type Resolve(XName name)
        {
            return Types.GetOrAdd(name, n =>
            {
                string ns = n.NamespaceName;
                var namespaces = ns == Presentation ? PresentationNamespaces
                    : ns.StartsWith("clr-namespace:", StringComparison.Ordinal) ? new[] { ns.Substring(14).Split(';')[0] } : new string[0];
                return namespaces.SelectMany(prefix => AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(prefix + "." + n.LocalName)))
                    .FirstOrDefault(t => t != null);
            });
        }
    }
}
