/*
 * Main list page that fetches a JSON feed of picture posts and shows each post's image, text and
 * poster name in a list box. A shared flag chooses between two feed queries. Two toggle buttons
 * flip the flag, swap their images and fetch again. Each request shows a progress panel. The
 * completion handler parses the response into PicNode records, maps them to ItemNode view items
 * and binds them, then hides the panel whether or not parsing succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Jiong.Source.HttpClient;
using Jiong.Source.Node;
using Newtonsoft.Json.Linq;

namespace Jiong
{
    public partial class MainPage : PhoneApplicationPage
    {        
        private HttpClient _client = new HttpClient();
        private List<PicNode> _list = new List<PicNode>();
        /// <summary>
        /// True selects the getnews query and false the gethot query; it starts true, so the
        /// constructor's first fetch is the news feed.
        /// </summary>
        private bool isNew = true;

        // 构造函数
        public MainPage()
        {
            InitializeComponent();
            progressPanel.Visibility = System.Windows.Visibility.Collapsed;
            sendHttp();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {

        }
        #region Http 

        private void sendHttp()
        {
            var url = "http://img.jiong.example/api.php?action=getnews";
            if (!isNew)
            {
                url = "http://img.jiong.example/api.php?action=gethot";
            }

            _client.SendStringHttp(url);
            // Removing before adding keeps exactly one subscription on the shared client, so
            // repeated fetches don't run the handler once per earlier fetch. The completion is
            // posted to the UI thread, which is running this method, so subscribing after sending
            // still happens before the handler can fire.
            _client.HttpClientDownloadStringCompleted -= HttpClientDownloadStringCompleted;
            _client.HttpClientDownloadStringCompleted += HttpClientDownloadStringCompleted;
            progressPanel.Visibility = System.Windows.Visibility.Visible;
        }

        private void HttpClientDownloadStringCompleted(string result)
        {
            // Any exception from parsing or binding is swallowed. An empty or malformed response,
            // such as the empty string the client passes on a WebException, leaves the list box
            // showing its previous items, even though _list may already be cleared or partly
            // filled.
            try
            {
                LoadListData(result);
                ShowListData();
            }catch{}

            progressPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void LoadListData(string result)
        {
            _list.Clear();
            
            var jObject = JObject.Parse(result);
            var list = jObject["list"];
            foreach (var data in list)
            {
                var timestamp = data["addtime"];
                // addtime is read as seconds since 1970-01-01; for example, 86400 becomes
                // 1970-01-02 00:00:00, which is then formatted as month-day and hour:minute.
                DateTime dt = DateTime.Parse("1970-01-01 00:00:00").AddSeconds(double.Parse(timestamp.ToString()));
                
                var node = new PicNode();
                // A missing key yields a null token, so ToString throws and the whole load ends in
                // the caller's catch.
                node.id = data["id"].ToString();
                node.url = data["url"].ToString();
                node.content = data["content"].ToString();
                node.up = data["up"].ToString();
                node.down = data["down"].ToString();
                node.comments = data["comments"].ToString();
                node.time = dt.ToString("MM-dd hh:mm");
                node.uid = data["uid"].ToString();
                node.name = data["name"].ToString();
                node.thum = data["thum"].ToString();

                _list.Add(node);
            }
        }

        private void ShowListData()
        {
            var list = new List<ItemNode>();
            
            for (var i = 0; i < _list.Count(); i++)
            {
                var node = _list[i];
                var item = new ItemNode();
                // Each view item's image is loaded from the post's url field; a url that isn't
                // absolute throws and also ends in the caller's catch.
                item.thum = new BitmapImage(new Uri(node.url, UriKind.Absolute));
                item.desc = node.content;
                item.name = node.name;

                list.Add(item);
            }

            // Assigning a new list rather than changing the old one replaces every displayed item
            // at once.
            listBox.ItemsSource = list;
        }
                
        #endregion      
        
        private void New_Click(object sender, RoutedEventArgs e)
        {
            // Clicking the tab that is already active does nothing, so no duplicate fetch is made.
            if (!isNew)
            {
                imgNew.Source = new BitmapImage(new Uri("/Image/btnNew_1.png", UriKind.Relative));
                imgHot.Source = new BitmapImage(new Uri("/Image/btnHot_2.png", UriKind.Relative));
                isNew = true;

                sendHttp();
            }
        }

        private void Hot_Click(object sender, RoutedEventArgs e)
        {
            if (isNew)
            {
                imgNew.Source = new BitmapImage(new Uri("/Image/btnNew_2.png", UriKind.Relative));
                imgHot.Source = new BitmapImage(new Uri("/Image/btnHot_1.png", UriKind.Relative));
                isNew = false;

                sendHttp();
            }
        }

        private void Info_Click(object sender, RoutedEventArgs e)
        {
            NavigationService.Navigate(new Uri("/AboutPage.xaml",UriKind.Relative));
        }

    }
}
