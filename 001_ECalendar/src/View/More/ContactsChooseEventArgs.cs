using System;
using System.Collections.Generic;
using ECalendar.Common;

namespace ECalendar.View.More
{
    /// <summary>
    /// Raised through ContactsChooseView.DataBack: the contacts picked, one in single mode, the
    /// ticked ones in multiple mode. The list starts empty, so the page only adds to it.
    /// </summary>
    public class ContactsChooseEventArgs : EventArgs
    {
        public List<Person> list = new List<Person>();
    }
}
