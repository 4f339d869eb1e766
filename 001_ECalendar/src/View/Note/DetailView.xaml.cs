/*
 * Shows one note, chosen by the id query parameter, from the shared user data context. The page
 * fills in its two text fields, a formatted date with weekday, its notebook's label, city and
 * weather from the note's JSON data, and a picture if one is cached in isolated storage. The
 * application bar pins or refreshes a start tile for the note, opens the editor, deletes the note
 * and its picture, or shares it. The path field links display, delete, share and the image viewer,
 * so all of them use the same stored picture location.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;

namespace ECalendar.View.Note
{
    public partial class DetailView : PhoneApplicationPage
    {
        /// <summary>
        /// Taken from the query string; InitPage and the edit link both use it.
        /// </summary>
        int currentId;
        ContentItem currentNote;
        NoteViewModel noteViewModel;
        string path;
        UserDataContext udContext = InstanceHelper.GetUserDataContext();

        public DetailView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Note.DetailView");
            string modifiedId; //通过PIN动态图块访问此页面时，返回前无法获取id，所有重新赋id值
            // Runs on every arrival that carries an id, including Back from the editor, so edits
            // reappear.
            if (NavigationContext.QueryString.TryGetValue("id", out modifiedId))
            {
                currentId = Convert.ToInt32(modifiedId);
                InitPage();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Note.DetailView");
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // With no page to return to, as when opened from a pinned tile, Back is cancelled and
            // the calendar opens instead of leaving the app.
            if (!NavigationService.CanGoBack)
            {
                e.Cancel = true;
                NavigationService.Navigate(new Uri("/View/Home/CalendarView.xaml", UriKind.Relative));
            }
        }

        private void InitPage()
        {
            // A tile may outlive its note, so a missing id leaves the page empty.
            currentNote = udContext.Contents.FirstOrDefault(c => c.id == currentId);
            if (currentNote == null)
                return;
            // Built for pinning; it copies the note's id, texts and start time.
            noteViewModel = new NoteViewModel()
            {
                id = currentNote.id,
                note = currentNote.note,
                syear = currentNote.syear,
                smonth = currentNote.smonth,
                sdate = currentNote.sdate,
                shour = currentNote.shour,
                sminute = currentNote.sminute,
                title = currentNote.title
            };

            ApplicationBarIconButton appBarBtnPin = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
            // The first button (pin) is enabled only while no tile is pinned for the note
            // (IsNotStart).
            appBarBtnPin.IsEnabled = Convert.ToBoolean(noteViewModel.IsNotStart);

            // The title box shows the note field and the content box shows the title field.
            tb_Title.Text = currentNote.note;
            tb_Content.Text = currentNote.title;

            // Used only for the weekday: DayOfWeek, with Sunday as 0, indexes WEEKDAYSINCH.
            // Example: month 3, day 5, hour 9, minute 7 gives "...-03-05 <weekday> 09:07" through
            // the D2 padding.
            DateTime date = new DateTime(currentNote.syear, currentNote.smonth, currentNote.sdate);
            tb_Date.Text = String.Format("{0}-{1:D2}-{2:D2} {3} {4:D2}:{5:D2}", currentNote.syear, currentNote.smonth, currentNote.sdate,
                                                                    ConstBase.WEEKDAYSINCH[(int)date.DayOfWeek], currentNote.shour, currentNote.sminute);

            CategoryItem note_category_item = udContext.Categories.First(c => c.id == currentNote.catId);
            // Notebook 0 gets the fixed unfiled label. Other labels longer than 10 characters are
            // cut to their first 10, and carriage returns become spaces, so a 14-character label
            // shows 10.
            tb_NoteCategory.Text = note_category_item.id == 0 ? "未归档记事" : note_category_item.labelName.Length > 10 ? note_category_item.labelName.Substring(0, 10).Replace('\r', ' ') : note_category_item.labelName.Replace('\r', ' ');
            // The data column holds JSON; a null result leaves city, weather and picture as they
            // were.
            NoteData noteData = currentNote.data.JsonToObject<NoteData>();
            if (noteData != null)
            {
                tb_City.Text = noteData.city + " " + noteData.weather;

                if(!String.IsNullOrEmpty(noteData.image))
                {
                    // A Shared path is already local. A web address maps to the cache file
                    // Shared/ShellContent/notes/img/{id}/{name after the last '/'}; for example,
                    // note 12 with an address ending in "/p.png" gives .../img/12/p.png.
                    if (noteData.image.StartsWith("Shared"))
                    {
                        path = noteData.image;
                    }
                    else if (noteData.image.StartsWith("http"))
                    {
                        path = "Shared/ShellContent/notes/img/" + currentNote.id + "/" + noteData.image.Substring(noteData.image.LastIndexOf('/') + 1);
                    }

                    using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // The picture is shown only if it already exists locally; this page does
                        // not download it.
                        if (userStore.FileExists(path))
                            img.Source = ISHelper.GetBitmapImage(path);
                        else
                            img.Source = null;
                    }
                }
                else
                {
                    img.Source = null;
                }
            }
        }

        private void AppBarPin_Click(object sender, EventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("Note", "pin_from_list");
            if (noteViewModel != null)
            {
                TileHelper tileHelper = new TileHelper();
                //判断是否已经创建Pin
                var curTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString.EndsWith("View/Note/DetailView.xaml?id=" + noteViewModel.id));

                Dispatcher.BeginInvoke(() =>
                {
                    if (curTile == null)
                    {
                        // A new tile is created when none exists; otherwise the existing one is
                        // refreshed with the current data.
                        ShellTile.Create(new Uri("/View/Note/DetailView.xaml?id=" + noteViewModel.id, UriKind.Relative), tileHelper.GetNoteTileData(noteViewModel));
                    }
                    else
                    {
                        tileHelper.UpdateNoteTile(curTile, noteViewModel);
                    }
                });
            }
        }

        private void AppBarEdit_Click(object sender, EventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("Note", "edit_from_detail");
            NavigationService.Navigate(new Uri("/View/Note/EditView.xaml?id=" + currentId, UriKind.Relative));
        }

        private void AppBarDelete_Click(object sender, EventArgs e)
        {
            // The page stays empty when the note is gone (see InitPage).
            if (currentNote == null)
                return;
            if (MessageBox.Show("确定要删除这条记事吗？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                // The note's pinned tile, if any, is removed so it no longer opens a deleted note.
                var deleteTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString.EndsWith("View/Note/DetailView.xaml?id=" + currentNote.id));
                if (deleteTile != null)
                {
                    Dispatcher.BeginInvoke(() =>
                    {
                        deleteTile.Delete(); //删除以前的pin
                    });
                }

                // Notes with a nonzero sid are kept but marked D with isSyn 0; notes with sid 0
                // are removed from the table.
                if(currentNote.sid != 0)
                {
                    currentNote.flag = (int)ConstBase.SyncFlag.D;
                    currentNote.isSyn = 0;
                }
                else
                {
                    udContext.Contents.DeleteOnSubmit(currentNote);
                }
                udContext.SubmitChanges();

                // The cached picture is deleted through the same path used for display; a note
                // without one has no path.
                if (path != null)
                    ISHelper.DeleteFilesAndDirectory(path);

                // Sets NoteView's static flag so that page reloads its list when it is shown
                // again.
                NoteView.isModified = true;
                if (NavigationService.CanGoBack)
                    NavigationService.GoBack();
                else
                    NavigationService.Navigate(new Uri("/View/Home/CalendarView.xaml", UriKind.Relative));
            }
        }

        private void AppBarShare_Click(object sender, EventArgs e)
        {
            UmengSDK.UmengAnalytics.onEvent("Note", "share");
            if (currentNote == null)
                return;
            // The title is wrapped in 《》 ahead of the body and the whole text is escaped; the
            // picture path is passed unescaped and is empty when the note has none.
            string url = string.Format("/View/Share/ShareView.xaml?content={0}&img={1}&from=记事", Uri.EscapeDataString("《" + currentNote.note + "》" + currentNote.title), path);
            NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void img_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            if (img.Source != null)
            {
                // The viewer gets the same isolated-storage path as its source parameter.
                NavigationService.Navigate(new Uri("/View/Note/ImageView.xaml?source=" + path, UriKind.Relative));
            }
        }
    }
}
