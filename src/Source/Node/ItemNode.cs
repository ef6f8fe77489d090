/*
 * View item bound by the main page's list box: an image source plus description and poster-name
 * strings, each a plain property over a private field.
 */
using System.Windows.Media;

namespace Jiong.Source.Node
{
    public class ItemNode
    {
        private ImageSource image;
        private string _desc;
        private string _name;

        public ImageSource thum
        {
            get { return image; }
            set { image = value; }
        }

        public string desc
        {
            get { return _desc; }
            set { _desc = value;  }
        }

        public string name
        {
            get { return _name; }
            set { _name = value; }
        }
    }
}
