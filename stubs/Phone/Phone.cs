// Stand-in for the phone itself: its page frame, application service and the device (launch,
// UI thread, taps, back key, screen as text). Not the real host.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using Microsoft.Phone.Controls;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public NavigationService NavigationService { get; internal set; }

        protected virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        internal void RaiseNavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
    }

    public class PhoneApplicationFrame : ContentControl
    {
        internal static PhoneApplicationFrame Root;
        readonly Stack<PhoneApplicationPage> backStack = new Stack<PhoneApplicationPage>();

        public event EventHandler<NavigationEventArgs> Navigated;
        public event EventHandler<NavigationFailedEventArgs> NavigationFailed;

        public PhoneApplicationFrame()
        {
            Root = this;
        }

        /// <summary>
        /// Shows a new instance of the class that "/X.xaml" names in x:Class.
        /// </summary>
        public bool Navigate(Uri source)
        {
            PhoneApplicationPage page;
            try
            {
                var assembly = Application.Current.GetType().Assembly;
                var root = XDocument.Load(assembly.GetManifestResourceStream(source.OriginalString.TrimStart('/'))).Root;
                page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(root.Attribute(Xaml.X + "Class").Value));
            }
            catch (Exception e)
            {
                NavigationFailed?.Invoke(this, new NavigationFailedEventArgs { Exception = e });
                return false;
            }
            if (Content is PhoneApplicationPage current)
                backStack.Push(current);
            Show(page);
            return true;
        }

        /// <summary>
        /// Returns to the page before, the same instance; false when there is none.
        /// </summary>
        internal bool GoBack()
        {
            if (backStack.Count == 0)
                return false;
            Show(backStack.Pop());
            return true;
        }

        void Show(PhoneApplicationPage page)
        {
            page.NavigationService = new NavigationService { frame = this };
            Content = page;
            var e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.RaiseNavigatedTo(e);
        }
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public PhoneApplicationService()
        {
            Current = this;
        }

        internal void RaiseLaunching() => Launching?.Invoke(this, new LaunchingEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    /// <summary>
    /// The phone's side: what a person does with it and what it shows. The calling thread is the
    /// UI thread.
    /// </summary>
    public static class Device
    {
        /// <summary>
        /// Creates the app, raises Launching and navigates to the manifest's default task page.
        /// </summary>
        public static T Launch<T>() where T : Application, new()
        {
            Deployment.Current = new Deployment();
            var app = new T();
            PhoneApplicationService.Current.RaiseLaunching();
            var manifest = Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml");
            var task = XDocument.Load(manifest).Descendants().First(e => e.Name.LocalName == "DefaultTask");
            PhoneApplicationFrame.Root.Navigate(new Uri("/" + task.Attribute("NavigationPage").Value, UriKind.Relative));
            return app;
        }

        /// <summary>
        /// Runs one queued piece of UI work, waiting for it up to timeout; false when none came.
        /// A throw raises Application.UnhandledException and, unless handled, ends the app.
        /// </summary>
        public static bool Pump(int timeoutMilliseconds)
        {
            if (!Deployment.Current.Dispatcher.queue.TryTake(out var work, timeoutMilliseconds))
                return false;
            try
            {
                work();
            }
            catch (Exception e)
            {
                var args = new ApplicationUnhandledExceptionEventArgs { ExceptionObject = e };
                Application.Current.RaiseUnhandledException(args);
                if (!args.Handled)
                    throw;
            }
            return true;
        }

        /// <summary>
        /// Taps the current page's button with that x:Name or text; false when there is none.
        /// </summary>
        public static bool Tap(string nameOrText)
        {
            var button = Elements(PhoneApplicationFrame.Root.Content).OfType<Button>()
                .FirstOrDefault(b => b.Name == nameOrText || b.Content as string == nameOrText);
            button?.OnClick();
            return button != null;
        }

        /// <summary>
        /// The back key: the page before, or, on the first page, the end of the app (Closing).
        /// </summary>
        public static bool Back()
        {
            if (PhoneApplicationFrame.Root.GoBack())
                return true;
            PhoneApplicationService.Current.RaiseClosing();
            return false;
        }

        /// <summary>
        /// Each visible element of the current page, a line each; an image missing from the app's
        /// output is marked.
        /// </summary>
        public static string Screen()
        {
            var text = new StringBuilder();
            Draw(PhoneApplicationFrame.Root.Content, "", text);
            return text.ToString();
        }

        static IEnumerable<object> Elements(object element)
        {
            yield return element;
            IEnumerable<object> children = element is Panel panel ? panel.Children : element is ContentControl control ? new[] { control.Content } : new object[0];
            foreach (var child in children.Where(c => c != null).SelectMany(Elements))
                yield return child;
        }

        static void Draw(object element, string indent, StringBuilder text)
        {
            if (element is UIElement ui && ui.Visibility == Visibility.Collapsed)
                return;
            var inner = indent + "  ";
            switch (element)
            {
                case PhoneApplicationPage page:
                    text.AppendLine(indent + "[" + page.GetType().Name + "]");
                    Draw(page.Content, indent, text);
                    break;
                case Panel panel:
                    panel.Children.ForEach(c => Draw(c, indent, text));
                    break;
                case Button button:
                    text.AppendLine(indent + "button " + (button.Name ?? button.Content));
                    if (!(button.Content is string))
                        Draw(button.Content, inner, text);
                    break;
                case TextBlock block:
                    text.AppendLine(indent + block.Text);
                    break;
                case Image image:
                    var source = (image.Source as BitmapImage)?.UriSource;
                    var missing = source != null && !source.IsAbsoluteUri && !File.Exists(Path.Combine(AppContext.BaseDirectory, source.OriginalString.TrimStart('/')));
                    text.AppendLine(indent + "image " + source + (missing ? " (missing)" : ""));
                    break;
                case ProgressBar _:
                    text.AppendLine(indent + "(progress bar)");
                    break;
                case ListBox list:
                    foreach (var item in list.ItemsSource ?? new object[0])
                    {
                        text.AppendLine(indent + "-");
                        Draw(list.ItemTemplate.Load(item), inner, text);
                    }
                    break;
            }
        }
    }
}
