/*
 * Two plain data holders with only string fields: a contact's name, icon and phone, and a place's
 * x, y, address and map picture path.
 */
namespace ECalendarClassLibrary.Model
{
    public class People
    {
        public string name { get; set; }

        public string icon { get; set; }

        public string phone { get; set; }
    }

    public class Place
    {
        public string x { get; set; }

        public string y { get; set; }

        public string address { get; set; }

        public string mapPicPath { get; set; }
    }
}
