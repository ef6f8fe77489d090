/*
 * ServiceFixture starts the ApiServer stub in this process on a free loopback port, waits until it
 * accepts connections and sets the process-wide default web proxy so the app's requests reach it;
 * xUnit builds it once and shares it across AppTests. Each test launches a fresh App on the device
 * stub, pumps the UI thread until the progress panel collapses, then reads the list rows and tab
 * images through FindName. Expected rows follow the server's ordering of entries.json: newest by
 * addtime, hot by up. The last test points the proxy at an unused port and restores it in finally.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Jiong.Source.Node;
using Microsoft.Phone.Shell;
using Xunit;

namespace Jiong.Tests
{
    /// <summary>
    /// Runs stubs/ApiServer on a free loopback port and points the app's requests at it.
    /// </summary>
    public class ServiceFixture
    {
        public readonly IWebProxy Proxy;

        public ServiceFixture()
        {
            var port = FreePort();
            var server = Assembly.Load("ApiServer").EntryPoint;
            // app.Run blocks, so the server's entry point runs on a pool thread and the
            // constructor can go on polling.
            Task.Run(() => server.Invoke(null, new object[] { new[] { "--urls", "http://127.0.0.1:" + port } }));
            // Polls at most 100 times, 100 ms apart, about ten seconds; if the port never opens,
            // the loop simply ends.
            for (var i = 0; i < 100 && !Listening(port); i++)
                Thread.Sleep(100);
            // The default proxy applies to every WebRequest in the process; it is kept in Proxy so
            // a test that changes it can put it back.
            WebRequest.DefaultWebProxy = Proxy = new WebProxy("http://127.0.0.1:" + port);
        }

        public static int FreePort()
        {
            // Port 0 lets the OS pick an unused port, which is read back and released for the
            // caller.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static bool Listening(int port)
        {
            try
            {
                // A connection that opens means the server listens; a refused one throws
                // SocketException.
                new TcpClient("127.0.0.1", port).Dispose();
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }

    public class AppTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Rows as "name thumbnail-uri desc", in the order the server returns for getnews.
        /// </summary>
        static readonly string[] Newest =
        {
            "bob http://img.jiong.example/pic/2.jpg Second picture",
            "alice http://img.jiong.example/pic/1.jpg First picture",
            "carol http://img.jiong.example/pic/3.jpg Third picture",
        };
        /// <summary>
        /// The same rows reordered for gethot: alice, carol, bob.
        /// </summary>
        static readonly string[] Hot = { Newest[1], Newest[2], Newest[0] };

        readonly ServiceFixture service;
        App app;

        public AppTests(ServiceFixture service)
        {
            this.service = service;
        }

        MainPage Start()
        {
            app = Device.Launch<App>();
            var page = (MainPage)app.RootFrame.Content;
            Settle(page);
            return page;
        }

        /// <summary>
        /// Pumps the UI thread until the progress panel is gone.
        /// </summary>
        static void Settle(MainPage page)
        {
            // Each Pump waits up to 10 s for one queued piece of work; none arriving fails the
            // test, and the loop ends once the panel is collapsed.
            while (Find<UIElement>(page, "progressPanel").Visibility == Visibility.Visible)
                Assert.True(Device.Pump(10000), "no answer");
        }

        static T Find<T>(MainPage page, string name) => (T)page.FindName(name);

        static string[] Rows(MainPage page) =>
            ((IEnumerable<ItemNode>)Find<ListBox>(page, "listBox").ItemsSource)
                .Select(r => r.name + " " + ((BitmapImage)r.thum).UriSource + " " + r.desc).ToArray();

        /// <summary>
        /// The two tab images' sources; in these tests the selected tab's image ends in _1 and the
        /// other's in _2.
        /// </summary>
        static string[] Buttons(MainPage page) =>
            new[] { "imgNew", "imgHot" }.Select(n => ((BitmapImage)Find<Image>(page, n).Source).UriSource.ToString()).ToArray();

        [Fact]
        public void LaunchShowsMainPageInTheRootFrame()
        {
            app = Device.Launch<App>();

            Assert.IsType<MainPage>(app.RootFrame.Content);
            Assert.Same(app.RootFrame, app.RootVisual);
        }

        [Fact]
        public void StartListsTheNewestFirst()
        {
            var page = Start();

            Assert.Equal(Newest, Rows(page));
            Assert.Equal(new[] { "/Image/btnNew_1.png", "/Image/btnHot_2.png" }, Buttons(page));
        }

        [Fact]
        public void HotListsTheMostUpFirstOnce()
        {
            var page = Start();

            Device.Tap("btnHot");
            // Before any pumping, the tap has already shown the panel and swapped the tab images;
            // only the list waits for queued work.
            Assert.Equal(Visibility.Visible, Find<UIElement>(page, "progressPanel").Visibility);
            Assert.Equal(new[] { "/Image/btnNew_2.png", "/Image/btnHot_1.png" }, Buttons(page));
            Settle(page);
            Assert.Equal(Hot, Rows(page));

            Device.Tap("btnHot");
            // Tapping the tab already selected starts no reload, so the panel stays collapsed.
            Assert.Equal(Visibility.Collapsed, Find<UIElement>(page, "progressPanel").Visibility);
        }

        [Fact]
        public void NewAfterHotListsTheNewestAgain()
        {
            var page = Start();
            Device.Tap("btnHot");
            Settle(page);

            Device.Tap("btnNew");
            Assert.Equal(new[] { "/Image/btnNew_1.png", "/Image/btnHot_2.png" }, Buttons(page));
            Settle(page);
            Assert.Equal(Newest, Rows(page));

            Device.Tap("btnHot");
            Settle(page);
            // Reads MainPage's private _client and its event's backing field by reflection; after
            // three tab switches a single handler shows it was subscribed once, not on every tap.
            var client = typeof(MainPage).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(page);
            var handlers = (System.Delegate)client.GetType().GetField("HttpClientDownloadStringCompleted", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(client);
            Assert.Single(handlers.GetInvocationList());
        }

        [Fact]
        public void AboutAndBackKeepTheListAndBackOnMainPageCloses()
        {
            var page = Start();
            var closed = false;
            PhoneApplicationService.Current.Closing += (s, e) => closed = true;

            // Tap matches a button by Name or by string Content, so the About button is found by
            // its text.
            Assert.True(Device.Tap("关于"));
            Assert.IsType<AboutPage>(app.RootFrame.Content);

            Assert.True(Device.Back());
            // Back shows the same page instance; with the panel collapsed and the rows unchanged,
            // the list was not reloaded.
            Assert.Same(page, app.RootFrame.Content);
            Assert.Equal(Visibility.Collapsed, Find<UIElement>(page, "progressPanel").Visibility);
            Assert.Equal(Newest, Rows(page));

            // Back on the first page returns false and raises Closing.
            Assert.False(Device.Back());
            Assert.True(closed);
        }

        [Fact]
        public void UnreachableServiceKeepsTheListAndTheApp()
        {
            var page = Start();
            // A freshly freed port has nothing listening, so requests through this proxy fail;
            // Settle still ends and the list keeps its newest rows.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ServiceFixture.FreePort());
            try
            {
                Device.Tap("btnHot");
                Settle(page);
                Assert.Equal(Newest, Rows(page));

                Device.Tap("btnNew");
                Settle(page);
                Assert.Equal(Newest, Rows(page));
            }
            finally
            {
                // The fixture is shared with the other tests, so its proxy is restored even when
                // an assertion fails.
                WebRequest.DefaultWebProxy = service.Proxy;
            }
        }
    }
}
