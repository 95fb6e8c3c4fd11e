/*
 * Pairs a name with an image location and, when a location is given, a bitmap loaded from that
 * location.
 */
using System.Windows.Media.Imaging;

namespace HexLib
{
    public class TagBmp
    {
        public string IdName { get; set; }
        public string Uri { get; set; }
        public BitmapImage Bmp { get; set; }

        public TagBmp()
        {
            IdName = ""; Uri = ""; Bmp = null;
        }

        public TagBmp(string aTag, string aUri)
        {
            IdName = aTag;
            Uri = aUri;
            // A null aUri leaves Bmp null; an empty or malformed string makes the System.Uri
            // constructor throw a UriFormatException.
            Bmp = (aUri != null) ? new BitmapImage(new System.Uri(Uri)) : null; 
        }

        public override string ToString()
        {
            return "Tag='" + IdName  +"', Uri=,"+ Uri + "', Bmp=" + ((Bmp!=null)?"set":"null");
        }

    }
}
