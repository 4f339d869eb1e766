using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using ECalendar.Common;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;

namespace ECalendar.View.Note
{
    public partial class NoteView : PhoneApplicationPage
    {
        /// <summary>
        /// Set by DetailView and EditView when a note changes. On Back the list is reloaded when
        /// this is true or another notebook was picked, and it is cleared first.
        /// </summary>
        public static bool isModified;
        private int categoryId = -1;
        private UserDataContext udContext = InstanceHelper.GetUserDataContext();

        public NoteView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Note.NoteView");
            // CategoryView stores the picked notebook before going back; 0 or none means all notes.
            int catId;
            IsolatedStorageSettings.ApplicationSettings.TryGetValue<int>(ConstBase.APPSETTINGKEY_CATEGORYID, out catId);
            if (isModified || catId != categoryId)
            {
                isModified = false;
                categoryId = catId;
                GetNoteData();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Note.NoteView");
        }

        private void GetNoteData()
        {
            // flag 7 marks rows deleted locally but kept for sync, so they are hidden here. A
            // notebook that is gone shows all notes.
            Dictionary<long, string> labels = udContext.Categories.Where(c => c.flag != (int)ConstBase.SyncFlag.D).ToList().ToDictionary(c => (long)c.id, c => c.labelName);
            if (!labels.ContainsKey(categoryId))
            {
                categoryId = 0;
            }
            tb_Category.Text = categoryId == 0 ? "全部记事" : labels[categoryId];

            var notes = from c in udContext.Contents
                        where c.lineType == (int)ConstBase.ContentType.NOTE && c.flag != (int)ConstBase.SyncFlag.D && (categoryId == 0 || c.catId == categoryId)
                        orderby c.syear descending, c.smonth descending, c.sdate descending, c.shour descending, c.sminute descending
                        select c;

            // Grouped by day, newest first; the key has the converter's form, so it can show
            // 昨天/今天/明天.
            NoteListGroupHeaderConverter converter = new NoteListGroupHeaderConverter();
            var groups = from c in notes.ToList()
                         group new NoteViewModel()
                         {
                             id = c.id,
                             note = c.note,
                             title = c.title,
                             catId = c.catId,
                             labelName = labels.ContainsKey(c.catId) ? labels[c.catId] : "",
                             syear = c.syear,
                             smonth = c.smonth,
                             sdate = c.sdate,
                             shour = c.shour,
                             sminute = c.sminute,
                             data = c.data
                         } by converter.GetTimeStr(new DateTime(c.syear, c.smonth, c.sdate)) into g
                         select new GroupingLayer<string, NoteViewModel>(g);
            lls_Notes.ItemsSource = groups.ToList();
        }

        private void Note_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            int id = (int)(sender as Grid).Tag;
            NavigationService.Navigate(new Uri("/View/Note/DetailView.xaml?id=" + id, UriKind.Relative));
        }

        private void AppBarAddNote_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Note/EditView.xaml", UriKind.Relative));
        }

        private void AppBarCategory_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/View/Note/CategoryView.xaml", UriKind.Relative));
        }
    }
}
