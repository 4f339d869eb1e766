/*
 * Generic response wrapper holding a status and two item lists. Both lists start empty and their
 * setters ignore null, so listAdd and listFull can be iterated without null checks even if null is
 * assigned.
 */
using System.Windows;
using System.Collections.Generic;

namespace ECalendarClassLibrary.ViewModel.HttpReponseModel
{
    public class ContentViewModel<T>
    {
        public int status { get; set; }
        private List<T> _listAdd = new List<T>();
        private List<T> _listFull = new List<T>();
        public List<T> listAdd
        {
            get { return _listAdd; }
            set { if (value != null) _listAdd = value; }
        }
        public List<T> listFull
        {
            get { return _listFull; }
            set { if (value != null) _listFull = value; }
        }
    }
}
