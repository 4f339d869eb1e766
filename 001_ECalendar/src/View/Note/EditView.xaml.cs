/*
 * Edits one note, either an existing content row picked by the "id" query value or a new one, with
 * title, content, date and time, category, city, weather and an optional picture. InitPage fills
 * the controls from the row and keeps a copy of the old values. Save writes the controls back,
 * skips the write when nothing changed, and stores the picture under the note's id. The static
 * bitmapImage is shared with ImageView, which can clear it. isSaved and isChoosePic decide whether
 * leaving the page saves automatically.
 */
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendar.Common;
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ECalendarClassLibrary.ViewModel;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace ECalendar.View.Note
{
    public partial class EditView : PhoneApplicationPage
    {
        private UserDataContext udContext = InstanceHelper.GetUserDataContext();
        private List<CategoryItem> categoryList = new List<CategoryItem>();
        private ContentItem editNote;
        /// <summary>
        /// Copy of the loaded note's fields. Save compares against it and skips the database write
        /// when nothing changed. It stays null for a new note.
        /// </summary>
        private ContentItem noteOld;
        private NoteData noteData;
        private int currentId;
        private BitmapImage bitmapImage_old; //原bitmapImage
        /// <summary>
        /// Public and static so ImageView can show it and set it to null. Each new page instance
        /// resets it in the constructor.
        /// </summary>
        public static BitmapImage bitmapImage;
        private NotificationHelper notification;
        private bool isSaved; // 防止退出页面时重复保存
        private bool isChoosePic; //防止退出页面时再次保存数据
        private string dateStr; //传送过来的日期
        public EditView()
        {
            InitializeComponent();
            bitmapImage = null;
        }



        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Note.EditView");
            // Only a fresh navigation reads "date". It must hold three dash-separated integers:
            // year, month and day. The hour and minute come from the current clock.
            if ((e.NavigationMode == System.Windows.Navigation.NavigationMode.New) && NavigationContext.QueryString.TryGetValue("date", out dateStr))
            {
                string[] day = dateStr.Split('-');
                dateTimePicker.CalendarDate.DateTime = new DateTime(Convert.ToInt32(day[0]), Convert.ToInt32(day[1]), Convert.ToInt32(day[2]),
                    DateTime.Now.Hour, DateTime.Now.Minute, 0);
                dateTimePicker.Content = dateTimePicker.CalendarDate.ValueString;
            }
            isSaved = false;
            isChoosePic = false;
            // After ImageView's button has set bitmapImage to null, returning here also clears the
            // shown picture.
            if (bitmapImage == null)
            {
                img.Source = null;
            }
            // editNote is set only on the first arrival. Returning from the photo chooser or
            // ImageView keeps the edits already in the controls.
            if (editNote == null)
            {
                string str;
                if (NavigationContext.QueryString.TryGetValue("id", out str))
                {
                    currentId = Convert.ToInt32(str);
                }
                InitPage();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // The photo chooser takes the page away. This skips the autosave once and clears the
            // flag for the next departure.
            if (isChoosePic)
            {
                isChoosePic = false;
                return;
            }
            // Leaving by any route other than the save or cancel buttons saves automatically if a
            // title, content or picture exists.
            if (!isSaved && (!string.IsNullOrEmpty(ptxt_Title.Text) || !string.IsNullOrEmpty(ptxt_Content.Text) || bitmapImage != null))
            {
                Save();
            }
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Note.EditView");
        }
        private void InitPage()
        {
            // An id of 0, also the value when no "id" query is given, means a new note.
            if (currentId != 0)
            {
                // A note that is gone leaves editNote null, and the page starts a new note below.
                editNote = udContext.Contents.FirstOrDefault(c => c.id == currentId);
            }
            if (editNote != null)
            {
                noteOld = new ContentItem()
                {
                    note = editNote.note,
                    title = editNote.title,
                    syear = editNote.syear,
                    smonth = editNote.smonth,
                    sdate = editNote.sdate,
                    shour = editNote.shour,
                    sminute = editNote.sminute,
                    catId = editNote.catId,
                    data = editNote.data
                };
            }
            // Covers both a new note and an id that matched no row. New notes take the current
            // time and empty data.
            if (currentId == 0 || editNote == null)
            {
                editNote = new ContentItem()
                {
                    lineType = (int)ConstBase.ContentType.NOTE,
                    flag = (int)ConstBase.SyncFlag.A,
                    isNormal = 1,
                    isRing = 0,
                    syear = DateTime.Now.Year,
                    smonth = DateTime.Now.Month,
                    sdate = DateTime.Now.Day,
                    shour = DateTime.Now.Hour,
                    sminute = DateTime.Now.Minute,
                    data = ""
                };
            }
            // The title box shows the note field and the content box shows the title field. Save
            // writes them back the same way.
            ptxt_Title.Text = editNote.note;
            ptxt_Content.Text = editNote.title;
            txt_contentHint.Visibility = string.IsNullOrEmpty(ptxt_Content.Text) ? Visibility.Visible : Visibility.Collapsed;
            // Excludes categories flagged D. The first Select runs in the query, and the trimming
            // runs in memory after ToList. A 14-character label keeps its first 10 characters, and
            // carriage returns become spaces.
            var category = udContext.Categories.Where(cate => cate.flag != (int)ConstBase.SyncFlag.D)
                    .Select(cate => new { id = cate.id, labelName = cate.labelName })
                    .ToList()
                    .Select(cate => new CategoryItem()
                    {
                        id = cate.id,
                        labelName = (cate.labelName.Length > 10 ? cate.labelName.Substring(0, 10) : cate.labelName).Replace('\r', ' ')
                    })
                    .ToList();
            categoryList = category;
            lp_Category.ItemsSource = category;
            // Selects the entry whose id equals catId. If none matches, the picker keeps its
            // default selection.
            for (int i = 0; i < category.Count; i++)
            {
                if (category[i].id == editNote.catId)
                {
                    lp_Category.SelectedIndex = i;
                    break;
                }
            }
            // A date passed in the query takes precedence over the note's stored date.
            if (string.IsNullOrEmpty(dateStr))
            {
                dateTimePicker.CalendarDate.DateTime = new DateTime(editNote.syear, editNote.smonth,
                    editNote.sdate, editNote.shour, editNote.sminute, 0);
                dateTimePicker.Content = dateTimePicker.CalendarDate.ValueString;
            }

            // When the data parses to null, the defaults apply. They are replaced by the cached
            // weather for the "CurrentCity" setting, but only if that setting is a two-element
            // array whose first element matches a CityKey.
            noteData = editNote.data.JsonToObject<NoteData>();
            if (noteData == null)
            {
                noteData = new NoteData() { city = "北京", weather = "晴" };
                //添加天气和城市
                if (IsolatedStorageSettings.ApplicationSettings.Contains("CurrentCity"))
                {

                    string[] currentCity = IsolatedStorageSettings.ApplicationSettings["CurrentCity"] as string[];
                    if (currentCity != null && currentCity.Length == 2)
                    {
                        var cityitem = udContext.CityWeathers.Where(w => w.CityKey == currentCity[0]).FirstOrDefault();
                        if (cityitem != null)
                        {
                            noteData.city = cityitem.CityName;
                            noteData.weather = cityitem.Type;
                        }
                    }
                }
            }
            txt_City.Text = noteData.city;
            txt_Weather.Text = noteData.weather;
            if (!string.IsNullOrEmpty(noteData.image))
            {
                string imgPath = "";
                // A path starting with "Shared" is used as is. An http URL maps to a local file
                // named by its last segment. For note 7, ".../a/b.jpg" becomes
                // "Shared/ShellContent/notes/img/7/b.jpg". Any other prefix leaves the path empty.
                if (noteData.image.StartsWith("Shared"))
                {
                    imgPath = noteData.image;
                }
                else if (noteData.image.StartsWith("http"))
                {
                    imgPath = "Shared/ShellContent/notes/img/" + editNote.id+"/" + noteData.image.Substring(noteData.image.LastIndexOf('/') + 1);
                }
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isoStore.FileExists(imgPath))
                    {
                        // Both fields hold the same object, so Save's reference comparison sees no
                        // picture change unless a new photo is chosen or ImageView clears it.
                        bitmapImage_old = bitmapImage = ISHelper.GetBitmapImage(imgPath);
                        img.Source = bitmapImage;
                    }
                }
            }
        }
        private void Save()
        {
            editNote.note = ptxt_Title.Text;
            editNote.title = ptxt_Content.Text;
            editNote.syear = dateTimePicker.CalendarDate.DateTime.Year;
            editNote.smonth = dateTimePicker.CalendarDate.DateTime.Month;
            editNote.sdate = dateTimePicker.CalendarDate.DateTime.Day;
            editNote.shour = dateTimePicker.CalendarDate.DateTime.Hour;
            editNote.sminute = dateTimePicker.CalendarDate.DateTime.Minute;
            editNote.catId = (lp_Category.SelectedItem as CategoryItem).id;
            noteData.city = txt_City.Text;
            noteData.weather = txt_Weather.Text;
            editNote.data = noteData.ObjectToJson();
            // For an existing note, an unchanged form returns before isSaved is set. The later
            // call from OnNavigatedFrom repeats the comparison and returns again. If the old data
            // parses to null, the check always proceeds to save.
            if (noteOld != null)
            {
                NoteData dataOld = noteOld.data.JsonToObject<NoteData>();
                if (editNote.note == noteOld.note &&
                    editNote.title == noteOld.title &&
                    editNote.syear == noteOld.syear &&
                    editNote.smonth == noteOld.smonth &&
                    editNote.sdate == noteOld.sdate &&
                    editNote.shour == noteOld.shour &&
                    editNote.sminute == noteOld.sminute &&
                    editNote.catId == noteOld.catId &&
                    dataOld != null &&
                    noteData.city == dataOld.city &&
                    noteData.weather == dataOld.weather &&
                    bitmapImage == bitmapImage_old)
                {
                    return;
                }
            }
            NoteView.isModified = true;
            // An id of 0 marks a new row. Its time is set in Java-style milliseconds from now
            // before it is queued for insert.
            if (editNote.id == 0)
            {
                editNote.time = EtouchFun.EtouchTools.ConverDateTimeToJavaMilliSecond(System.DateTime.Now);
                udContext.Contents.InsertOnSubmit(editNote);
            }
            else
            {
                // Only rows with a nonzero sid get flag E and isSyn 0. New rows keep flag A from
                // InitPage.
                if (editNote.sid != 0)
                {
                    editNote.flag = (int)ConstBase.SyncFlag.E;
                    editNote.isSyn = 0;
                }
                // A pinned detail tile is found by the id at the end of its URI. It is refreshed
                // through the dispatcher with a snapshot of the new values.
                ShellTile tempTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString.EndsWith("View/Note/DetailView.xaml?id=" + editNote.id));
                if (tempTile != null)
                {
                    NoteViewModel viewModel = new NoteViewModel
                    {
                        id = editNote.id,
                        syear = editNote.syear,
                        smonth = editNote.smonth,
                        sdate = editNote.sdate,
                        note = editNote.note,
                        title = editNote.title,
                        shour = editNote.shour,
                        sminute = editNote.sminute
                    };
                    Dispatcher.BeginInvoke(() =>
                        {
                            TileHelper tHelper = new TileHelper();
                            tHelper.UpdateNoteTile(tempTile, viewModel);
                        });

                }
            }
            // This runs before the picture block, which builds its folder from editNote.id and
            // then submits the updated data a second time.
            udContext.SubmitChanges();
            // Stops OnNavigatedFrom from saving again after this write.
            isSaved = true;

            #region 向手机存贮画图
            // The folder is emptied first, so a replaced or removed picture leaves no old file
            // behind. For id 12 the picture is stored as Shared/ShellContent/notes/img/12/12.jpg.
            if (bitmapImage != bitmapImage_old)
            {
                string picFolderPath = "Shared/ShellContent/notes/img/" + editNote.id;
                string picPath = picFolderPath + "/" + editNote.id + ".jpg";
                using (IsolatedStorageFile isoStore = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    ISHelper.DeleteFilesInDirectory(picFolderPath);
                    if (bitmapImage != null)
                    {
                        ISHelper.StorageImageToIS(picFolderPath, picPath, bitmapImage, "Large");
                        noteData.image = picPath;
                    }
                    else
                    {
                        noteData.image = "";
                    }
                }
                editNote.data = noteData.ObjectToJson();
                udContext.SubmitChanges();
            }

            #endregion
        }

        private void AppBarSave_Click(object sender, EventArgs e)
        {
            // Nothing is saved when all three are empty. GoBack then triggers OnNavigatedFrom,
            // which also skips saving, either because isSaved is set or because the same emptiness
            // check fails.
            if (!string.IsNullOrEmpty(ptxt_Title.Text) || !string.IsNullOrEmpty(ptxt_Content.Text) || bitmapImage != null)
            {
                Save();
            }
            NavigationService.GoBack();
        }

        private void AppBarCancel_Click(object sender, EventArgs e)
        {
            // Setting isSaved suppresses the autosave in OnNavigatedFrom, so edits are discarded.
            isSaved = true;
            NavigationService.GoBack();
        }

        private void AppBarPicture_Click(object sender, EventArgs e)
        {
            // Consumed by the next OnNavigatedFrom, which the chooser's own navigation triggers.
            isChoosePic = true;
            PhotoChooserTask task = new PhotoChooserTask();
            task.Completed += new EventHandler<PhotoResult>(task_Completed);
            task.ShowCamera = true;
            task.Show();
        }

        private void task_Completed(object sender, PhotoResult e)
        {
            // A cancelled chooser leaves the current picture unchanged.
            if (e.TaskResult == TaskResult.OK)
            {
                try
                {
                    // A new object, so Save sees it differs from bitmapImage_old. It is taken only
                    // once SetSource succeeds, so a photo that fails to load keeps the previous one.
                    BitmapImage chosenImage = new BitmapImage();
                    chosenImage.SetSource(e.ChosenPhoto);
                    bitmapImage = chosenImage;
                    img.Source = bitmapImage;
                }
                catch
                {
                    notification = new NotificationHelper();
                    notification.CreateToast("未知错误，请另选图片！", "");
                }
            }
        }


        private void ptxt_Title_GotFocus(object sender, RoutedEventArgs e)
        {
            ptxt_Title.Background = new SolidColorBrush(Colors.Transparent);           
        }

        private void ptxt_Content_GotFocus(object sender, RoutedEventArgs e)
        {
            ptxt_Content.Background = new SolidColorBrush(Colors.Transparent);
            // The hint is hidden while typing. LostFocus shows it again only if the content is
            // still empty.
            txt_contentHint.Visibility = Visibility.Collapsed;
        }

        private void ptxt_Content_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(ptxt_Content.Text))
            {
                txt_contentHint.Visibility = Visibility.Visible;
            }
        }

        private void img_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // from=edit makes ImageView show the static bitmapImage with its app bar visible, so
            // the picture can be removed there.
            if (bitmapImage != null)
            {
                NavigationService.Navigate(new Uri("/View/Note/ImageView.xaml?from=edit", UriKind.Relative));
            }

        }

    }
}
