// Stand-in for Silverlight's System.Windows on the phone: only what the app uses, plus the XAML
// reader behind Application.LoadComponent. Not the real runtime.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows
{
    public enum Visibility { Visible, Collapsed }

    public class RoutedEventArgs : EventArgs
    {
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public Exception ExceptionObject { get; internal set; }
        public bool Handled { get; set; }
    }

    public class UIElement
    {
        public Visibility Visibility { get; set; }
    }

    public class FrameworkElement : UIElement
    {
        internal readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public string Name { get; set; }

        public object FindName(string name) => names.TryGetValue(name, out var found) ? found : null;
    }

    public class Application
    {
        public static Application Current { get; private set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
        }

        internal void RaiseUnhandledException(ApplicationUnhandledExceptionEventArgs e) => UnhandledException?.Invoke(this, e);

        /// <summary>
        /// Builds the tree of "/Assembly;component/File.xaml", embedded in that assembly, onto component.
        /// </summary>
        public static void LoadComponent(object component, Uri resourceLocator)
        {
            // Silverlight reads the file from the assembly's XAML resources; here it must be a
            // manifest resource named by the text after ";component/".
            var parts = resourceLocator.OriginalString.TrimStart('/').Split(";component/");
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            var root = XDocument.Load(assembly.GetManifestResourceStream(parts[1])).Root;
            Xaml.Fill(component, root, component, (component as FrameworkElement)?.names ?? new Dictionary<string, object>(), null);
        }
    }

    public class Deployment
    {
        /// <summary>
        /// Settable here, unlike Silverlight, where it is read-only; Device.Launch replaces it, so
        /// each launch gets a new dispatcher with an empty queue.
        /// </summary>
        public static Deployment Current { get; internal set; } = new Deployment();
        public Dispatcher Dispatcher { get; } = new Dispatcher();
    }

    /// <summary>
    /// The UI thread's queue; the device pumps it.
    /// </summary>
    public class Dispatcher
    {
        internal readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();

        /// <summary>
        /// Silverlight returns a DispatcherOperation and runs the work itself; here nothing is
        /// returned and the action runs only when Device.Pump takes it.
        /// </summary>
        public void BeginInvoke(Action a) => queue.Add(a);
    }

    /// <summary>
    /// The markup reader: default XML namespace is System.Windows.Controls, clr-namespace:X is X.
    /// Markup extensions, attached properties and properties the stand-in lacks are passed over,
    /// except {Binding} inside an item template.
    /// </summary>
    internal static class Xaml
    {
        internal static readonly XNamespace X = "http://schemas.microsoft.com/winfx/2006/xaml";

        internal static object Create(XElement e, object component, Dictionary<string, object> names, object item)
        {
            var ns = e.Name.NamespaceName;
            var clr = ns.StartsWith("clr-namespace:") ? ns.Substring(14).Split(';')[0] : "System.Windows.Controls";
            var type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(clr + "." + e.Name.LocalName)).First(t => t != null);
            var created = Activator.CreateInstance(type);
            Fill(created, e, component, names, item);
            return created;
        }

        internal static void Fill(object target, XElement e, object component, Dictionary<string, object> names, object item)
        {
            var type = target.GetType();
            foreach (var a in e.Attributes())
            {
                var name = a.Name.LocalName;
                if (a.Name == X + "Name")
                {
                    names[a.Value] = target;
                    ((FrameworkElement)target).Name = a.Value;
                }
                else if (a.IsNamespaceDeclaration || a.Name.Namespace != XNamespace.None || name.Contains('.'))
                {
                }
                else if (type.GetEvent(name) is EventInfo ev)
                {
                    ev.AddEventHandler(target, Delegate.CreateDelegate(ev.EventHandlerType, component, a.Value));
                }
                else if (type.GetProperty(name) is PropertyInfo p)
                {
                    var value = !a.Value.StartsWith("{") ? Convert(a.Value, p.PropertyType)
                        : a.Value.StartsWith("{Binding ") && item != null ? item.GetType().GetProperty(a.Value[9..^1].Trim()).GetValue(item)
                        : null;
                    if (value != null)
                        p.SetValue(target, value);
                }
            }
            if (target is DataTemplate template)
            {
                template.content = e.Elements().First();
                template.component = component;
                return;
            }
            foreach (var c in e.Elements())
            {
                var dot = c.Name.LocalName.IndexOf('.');
                var property = dot < 0 ? null : type.GetProperty(c.Name.LocalName.Substring(dot + 1));
                if (property?.GetValue(target) is IList list)
                    foreach (var child in c.Elements())
                        list.Add(Create(child, component, names, item));
                else if (property != null)
                    property.SetValue(target, Create(c.Elements().First(), component, names, item));
                else if (dot < 0 && target is Panel panel)
                    panel.Children.Add((UIElement)Create(c, component, names, item));
                else if (dot < 0 && target is ContentControl control)
                    control.Content = Create(c, component, names, item);
            }
        }

        /// <summary>
        /// Only strings and ImageSource are converted; an enum such as Visibility or a number gives
        /// null, so the attribute is dropped, whereas Silverlight's XAML parser would convert it.
        /// </summary>
        static object Convert(string value, Type type) =>
            type.IsAssignableFrom(typeof(string)) ? value
            : type == typeof(ImageSource) ? new BitmapImage(new Uri(value, UriKind.RelativeOrAbsolute))
            : null;
    }
}
