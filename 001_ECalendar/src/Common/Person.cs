using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace ECalendar.Common
{
    /// <summary>
    /// A contact on the choose page: the name, the first birthday, the pinyin of the name (for the
    /// first-letter groups) and the picture. Contacts rebuilt from stored names carry only the name.
    /// </summary>
    public class Person
    {
        private string _pinyin;

        public Person(string displayName, DateTime birthday, string pinyin, BitmapImage picture = null)
        {
            DisplayName = displayName;
            Birthday = birthday;
            _pinyin = pinyin;
            Picture = picture;
        }

        public string DisplayName { get; private set; }

        public DateTime Birthday { get; private set; }

        public BitmapImage Picture { get; private set; }

        /// <summary>
        /// Bound two-way to the check box of the multiple-choice list, which hands over "True" or "False".
        /// </summary>
        public string IsChecked { get; set; }

        public static int CompareByFirstName(Person x, Person y)
        {
            int result = String.Compare(x.SortName, y.SortName, StringComparison.OrdinalIgnoreCase);
            return result != 0 ? result : String.CompareOrdinal(x.DisplayName, y.DisplayName);
        }

        /// <summary>
        /// "a"–"z" for a name whose pinyin starts with that letter, "#" for one starting with a digit or a
        /// sign, and the globe key for a name in another script.
        /// </summary>
        public static string GetFirstNameKey(Person person)
        {
            string name = person.SortName;
            char key = String.IsNullOrEmpty(name) ? '#' : Char.ToLowerInvariant(name[0]);
            if (key >= 'a' && key <= 'z')
            {
                return key.ToString();
            }
            return key < 128 ? "#" : "🌐";
        }

        private string SortName
        {
            get { return String.IsNullOrEmpty(_pinyin) ? DisplayName : _pinyin; }
        }
    }

    /// <summary>
    /// One first-letter group of contacts; Key is its header.
    /// </summary>
    public class PeopleInGroup : List<Person>
    {
        public PeopleInGroup(string key)
        {
            Key = key;
        }

        public string Key { get; private set; }
    }
}
