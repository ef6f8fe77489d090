// Stand-in for Silverlight's controls, media and navigation types on the phone: only the types
// and members that the app's code and XAML use. Not the real runtime.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Linq;

namespace System.Windows.Controls
{
    public class Panel : FrameworkElement
    {
        /// <summary>
        /// A plain List&lt;UIElement&gt; here; Silverlight's Panel.Children is a
        /// UIElementCollection.
        /// </summary>
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class ContentControl : FrameworkElement
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        /// <summary>
        /// Silverlight declares Click as a RoutedEventHandler; here it is
        /// EventHandler&lt;RoutedEventArgs&gt;, raised only through OnClick, which the device's tap
        /// calls.
        /// </summary>
        public event EventHandler<RoutedEventArgs> Click;

        internal void OnClick() => Click?.Invoke(this, new RoutedEventArgs());
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class Image : FrameworkElement
    {
        public Media.ImageSource Source { get; set; }
    }

    public class ProgressBar : FrameworkElement
    {
    }

    public class ListBox : FrameworkElement
    {
        public IEnumerable ItemsSource { get; set; }
        public DataTemplate ItemTemplate { get; set; }
    }

    public class DataTemplate
    {
        internal XElement content;
        internal object component;

        /// <summary>
        /// Builds one row, its {Binding} values read from item.
        /// </summary>
        internal object Load(object item) => Xaml.Create(content, component, new Dictionary<string, object>(), item);
    }
}

namespace System.Windows.Media
{
    public class ImageSource
    {
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapImage : ImageSource
    {
        public BitmapImage(Uri uriSource)
        {
            UriSource = uriSource;
        }

        public Uri UriSource { get; set; }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs
    {
    }

    public class NavigationFailedEventArgs : EventArgs
    {
        public Exception Exception { get; internal set; }
    }

    public class NavigationService
    {
        internal Microsoft.Phone.Controls.PhoneApplicationFrame frame;

        public bool Navigate(Uri source) => frame.Navigate(source);
    }
}

// Imported by the app's files without being used.
namespace System.Windows.Ink { internal class Unused { } }
namespace System.Windows.Media.Animation { internal class Unused { } }
namespace System.Windows.Documents { internal class Unused { } }
