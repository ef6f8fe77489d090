/*
 * One parsed feed record; every field, including the already formatted time, is held as a string.
 */
namespace Jiong.Source.Node
{
    public class PicNode
    {
        public string id;
        public string url;
        public string content;
        public string up;
        public string down;
        public string comments;
        public string time;
        public string uid;
        public string name;
        public string thum;
    }
}
