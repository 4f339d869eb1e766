/*
 * Holds a city, weather text, two temperature strings and an image name, each kept as a string
 * that starts empty.
 */
using System.Xml.Serialization;

namespace ECalendarClassLibrary.Model
{
    public class NoteData
    {
        private string _city = "";

        public string city
        {
            get { return _city; }
            // Every setter here ignores null, so assigning null keeps the earlier value instead of
            // clearing it, and no getter returns null.
            set { if (value != null) { _city = value; } }
        }
        private string _weather = "";

        public string weather
        {
            get { return _weather; }
            set { if (value != null) { _weather = value; } }
        }
        private string _templ = "";

        public string templ
        {
            get { return _templ; }
            set { if (value != null) { _templ = value; } }
        }
        private string _temph = "";

        public string temph
        {
            get { return _temph; }
            set { if (value != null) { _temph = value; } }
        }
        private string _image = "";

        public string image
        {
            get { return _image; }
            set { if (value != null) { _image = value; } }
        }
    }
}
