using System;
using System.Collections.Generic;

namespace ECalendar.Common
{
    /// <summary>
    /// This collection of People grouped by first name letter is the base grouping
    /// for the phone people hub. You can then use the Linq GroupBy method to split off
    /// this initial list into different subgroups, e.g., favorites.
    /// </summary>
    public class PeopleByFirstName : List<PeopleInGroup> // List of Lists :)
    {
        private const string Groups = "#abcdefghijklmnopqrstuvwxyz";
        private const string GlobeGroupKey = "🌐";
        private Dictionary<int, Person> _personLookup = new Dictionary<int, Person>();

        /// <summary>
        /// Given a flat list of people, this will create the groupings
        /// by first name and put in the globe grouping.
        /// </summary>
        /// <param name="list"></param>
        public PeopleByFirstName(List<Person> list)
            : base()
        {
            // Sorts the caller's list in place. Each group therefore fills in first-name order.
            list.Sort(Person.CompareByFirstName);
            Dictionary<string, PeopleInGroup> peopleGroup = new Dictionary<string, PeopleInGroup>();
            // Create the base grouping
            foreach (char groupKey in Groups)
            {
                PeopleInGroup people = new PeopleInGroup(groupKey.ToString());
                Add(people);
                peopleGroup[groupKey.ToString()] = people;
            }

            // Add the globe grouping
            PeopleInGroup globeGroup= new PeopleInGroup(GlobeGroupKey);
            Add(globeGroup);
            peopleGroup[GlobeGroupKey] = globeGroup;

            // Add each person to its appropriate group depending on first name letter
            foreach(var person in list)
            {
                // GetFirstNameKey must return one of those 28 keys. Any other key throws
                // KeyNotFoundException.
                peopleGroup[Person.GetFirstNameKey(person)].Add(person);
            }
        }

    }
}
