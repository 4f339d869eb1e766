/*
 * Lets the user pick, download, add and delete background themes, and set how opaque the content
 * background is. On first navigation the saved theme list is read from userTheme.txt, or six
 * built-in themes are used if the file is missing or unreadable. That list is copied into the
 * collection bound to lb_Skins. Taps apply a theme by replacing the ImageSource of the app-wide
 * AppThemeBackground brush and recording the choice under AppTheme. Network themes come from
 * MarketingService a page at a time, and each is downloaded over WebClient only after the user
 * confirms. The list is written back to userTheme.txt when the page is left.
 */
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;
using ECalendarClassLibrary.Model;
using System.Collections.ObjectModel;
using ECalendarClassLibrary.ViewModel;
using System.IO.IsolatedStorage;
using ECalendarClassLibrary.Helper;
using System.Collections.Generic;
using Microsoft.Phone.Tasks;
using System.Windows.Media.Imaging;
using System;
using ECalendarClassLibrary.Service;
using System.Windows.Media;

namespace ECalendar.View.More
{
    public partial class ThemesView : PhoneApplicationPage
    {
        /// <summary>
        /// Items bound to lb_Skins; besides the saved list it can hold network themes that have
        /// been listed but not downloaded.
        /// </summary>
        private ObservableCollection<ThemeViewModel> listSkin_source;
        /// <summary>
        /// Themes written to userTheme.txt on leaving the page; network themes join it only once
        /// their download completes.
        /// </summary>
        private List<ThemeViewModel> listSkin_store;
        /// <summary>
        /// Theme and list item from the latest tap or hold; download and delete dialogs act on
        /// these.
        /// </summary>
        private ThemeViewModel currentSkin;
        private ListBoxItem currentListBoxItem;
        /// <summary>
        /// Created on first toast and reused afterwards.
        /// </summary>
        private Common.NotificationHelper nh;
        /// <summary>
        /// Set while a theme query is in flight, so repeated button taps don't start overlapping
        /// requests.
        /// </summary>
        private bool isReaquetNetTheme = false;
        /// <summary>
        /// Next result page to ask MarketingService for; it advances only after a successful reply.
        /// </summary>
        private int page = 1;
        //获取数据上下文
        UserDataContext udContext = InstanceHelper.GetUserDataContext();


        public ThemesView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.More.ThemesView");
            // Only a fresh navigation rebuilds the list, so returning from the photo chooser or
            // another page keeps the items already shown.
            if (e.NavigationMode == System.
                Windows.Navigation.NavigationMode.New)
            {
                using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (isf.FileExists("userTheme.txt"))
                    {
                        using (IsolatedStorageFileStream userStream = isf.OpenFile("userTheme.txt", System.IO.FileMode.Open))
                        {
                            System.IO.StreamReader reader = new System.IO.StreamReader(userStream);
                            // Leaves listSkin_store null if no file exists, which the check below
                            // turns into the default list.
                            listSkin_store = Tools.JsonToObject<List<ThemeViewModel>>(reader.ReadToEnd());
                            reader.Dispose();
                        }
                    }
                }
                if (listSkin_store == null)
                {
                    InitDefaultSkin();                
                }
                // A separate collection, so theme query results can be shown without being added
                // to the saved list.
                listSkin_source = new ObservableCollection<ThemeViewModel>(listSkin_store);
                lb_Skins.ItemsSource = listSkin_source;
                InitThemeOpacity();
            }
            // Runs on every navigation so the app bar matches the selected pivot item.
            HandleAppbar();
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            // Flushes settings changed on this page, such as AppThemeOpacity written while
            // dragging the slider.
            IsolatedStorageSettings.ApplicationSettings.Save();
            using (IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (isf.FileExists("userTheme.txt"))
                {
                    // The old file is deleted first, so an empty list leaves no file, and the next
                    // visit starts again from the defaults.
                    isf.DeleteFile("userTheme.txt");
                }

                if (listSkin_store.Count > 0)
                {
                    using (IsolatedStorageFileStream userStream = isf.CreateFile("userTheme.txt"))
                    {
                        using (System.IO.StreamWriter writer = new System.IO.StreamWriter(userStream))
                        {
                            writer.Write(Tools.ObjectToJson(listSkin_store));
                        }
                    }
                }

            }
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.More.ThemesView");
        }

        private void ToastNotification(string message)
        {
            if (nh == null)
            {
                nh = new Common.NotificationHelper();
            }
            nh.CreateToast(message, "");
        }

        private void InitDefaultSkin()
        {
            // Built-in themes; the first is marked current and shown checked.
            this.listSkin_store = new List<ThemeViewModel>() { 
                new ThemeViewModel(){themid=1,isCurrent=true,checkVisible=Visibility.Visible.ToString(),title="默认主题",icon=Tools.GetThemeImageUri(1,0)},
                new ThemeViewModel(){themid=2,title="春暖花开",icon=Tools.GetThemeImageUri(2,0)},
                new ThemeViewModel(){themid=3,title="草尖水滴",icon=Tools.GetThemeImageUri(3,0)},
                new ThemeViewModel(){themid=4,title="晚霞如锦",icon=Tools.GetThemeImageUri(4,0)},
                new ThemeViewModel(){themid=5,title="静夜暮空",icon=Tools.GetThemeImageUri(5,0)},
                new ThemeViewModel(){themid=6,title="月色",icon=Tools.GetThemeImageUri(6,0)}
            };
        }

        /// <summary>
        /// Positions the slider from the saved opacity without changing the brush. Opacity maps
        /// onto 0 to 500 pixels of fill, and the thumb offset is centred on zero. For the default
        /// 0.3: fill 150, TranslateY 150 − 250 = −100.
        /// </summary>
        private void InitThemeOpacity()
        {
            double opacity;
            //获取当前主题的不透明度
            if (IsolatedStorageSettings.ApplicationSettings.Contains("AppThemeOpacity"))
            {
                opacity = Convert.ToDouble(IsolatedStorageSettings.ApplicationSettings["AppThemeOpacity"]);
                // A stored value outside 0 to 1 falls back to 0.3, the same value used when no
                // value is stored.
                if (opacity < 0 || opacity > 1)
                {
                    opacity = 0.3;
                }
            }
            else
            {
                opacity = 0.3;
            }
            double sliderMove = opacity * 500;
            this.transform.TranslateY = sliderMove - 250;
            this.slide_fore.Height = sliderMove;
        }

        private void InitDefaultThemeOpacity()
        {
            double opacity = 0.3;
            (((base.Resources["AppContentBackColor"]) as SolidColorBrush)).Opacity = opacity;
            IsolatedStorageSettings.ApplicationSettings["AppThemeOpacity"] = 0.3;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>
        /// Finds the first theme flagged current and clears its flag and check mark; if none is
        /// flagged nothing changes. lb_Skins.Items is read at the same index because its
        /// ItemsSource is listSkin_source.
        /// </summary>
        private void CleanCurrentCheck()
        {
            int cIndex = 0;
            for (; cIndex < this.listSkin_source.Count; cIndex++)
            {
                if (this.listSkin_source[cIndex].isCurrent)
                {
                    break;
                }
            }
            if (cIndex < this.listSkin_source.Count)
            {
                ThemeViewModel oldTheme = this.lb_Skins.Items[cIndex] as ThemeViewModel;
                oldTheme.isCurrent = false;
                oldTheme.checkVisible = Visibility.Collapsed.ToString();
            }
        }

        private void DownloadSkinTheme()
        {
            // Assumes currentSkin and currentListBoxItem were just set by Skin_Tap.
            if (MessageBox.Show("是否要下载该主题？", "下载提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                if (!string.IsNullOrEmpty(currentSkin.background))
                {
                    // −1 marks a download in progress; Skin_Tap neither applies nor downloads
                    // again while a theme is in that state.
                    currentSkin.download = -1;
                    currentSkin.message = "正在下载..";
                    currentSkin.messBack = "Gray";
                    currentListBoxItem.DataContext = currentSkin;
                    WebClient client = new WebClient();
                    // The theme goes along as the user state, so the completion writes into this
                    // theme even if another one is tapped meanwhile.
                    client.OpenReadAsync(new Uri(currentSkin.background, UriKind.Absolute), currentSkin);
                    client.OpenReadCompleted += new OpenReadCompletedEventHandler(WebClient_OpenReadCompleted);
                }
                else
                {
                    this.ToastNotification("下载地址为空！");
                }
            }
        }

        /// <summary>
        /// Runs when the theme query for the current page returns; it hides the spinner and clears
        /// the request flag whatever the outcome.
        /// </summary>
        private void RequestThemeCallBack(HttpService.HttpCallBackEventArgs e)
        {
            this.progress.Visibility = Visibility.Collapsed;
            if (e.IsSuccess)
            {
                // Advances the page so the next button press fetches the following results.
                page++;
                List<ThemeViewModel> result = e.CustomParameter as List<ThemeViewModel>;
                int count = 0;
                foreach (ThemeViewModel item in result)
                {
                    // A result already saved as a network theme with the same themid is skipped.
                    // Only new ones are shown and counted, and they are not added to the saved
                    // list yet.
                    var t = this.listSkin_store.Where(w => w.type == 1 && w.themid == item.themid).FirstOrDefault();
                    if (t== null)
                    {
                        this.listSkin_source.Add(item);
                        count++;
                    }
                }
                this.ToastNotification("找到" + count + "个未下载的网络主题");
            }
            else
            {
                this.ToastNotification(e.Message);
            }
            this.isReaquetNetTheme = false;
        }

        /// <summary>
        /// The theme comes from UserState rather than currentSkin, so the result goes to the item
        /// that started the download.
        /// </summary>
        private void WebClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
        {
            ThemeViewModel skin = e.UserState as ThemeViewModel;
            if (e.Error == null)
            {
                // List and binding updates are made on the UI thread through the Dispatcher.
                Dispatcher.BeginInvoke(() =>
                {
                    if (!e.Result.Equals(null))
                    {
                        // Downloaded images are stored by themid, so theme 7 is saved as
                        // Shared/ShellContent/skins/download/7.jpg. The icon now points into
                        // isolated storage, where Skin_Tap loads it from when download is 1.
                        skin.icon = "Shared/ShellContent/skins/download/" + skin.themid + ".jpg";
                        skin.message = "已下载";
                        skin.messBack = "Gray";
                        skin.download = 1;
                        // Adding to the saved list means the theme survives the next save in
                        // OnNavigatedFrom.
                        this.listSkin_store.Add(skin);
                        BitmapImage image = new BitmapImage();
                        image.SetSource(e.Result);
                        ISHelper.StorageImageToIS("Shared/ShellContent/skins/download", skin.icon, image,"Large");
                        e.Result.Dispose();
                    }
                });
            }
            else
            {
                // Resets the theme to "not downloaded" so a later tap offers the download again.
                skin.download = 0;
                skin.message = "下载";
                skin.messBack = "Green";
                this.ToastNotification("下载图片失败...");
            }
        }

        /// <summary>
        /// 点击应用皮肤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Skin_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // A built-in theme (type 0) loads from a relative app Uri, a network theme (type 1) by
            // download state, and any other type from isolated storage. Tapping the theme that is
            // already current does nothing.
            this.currentListBoxItem = sender as ListBoxItem;
            this.currentSkin = this.currentListBoxItem.DataContext as ThemeViewModel;
            if (this.currentSkin.isCurrent)
            {
                return;
            }
            bool isNotApplied = false;
            //应用当前主题
            if (this.currentSkin.type == 0)
            {
                (Application.Current.Resources["AppThemeBackground"] as ImageBrush).ImageSource
                    = new BitmapImage(new Uri(this.currentSkin.icon, UriKind.Relative));
            }
            else if (this.currentSkin.type == 1)
            {
                if (this.currentSkin.download == 0)
                {
                    //询问是否要下载该主题  
                    isNotApplied = true;
                    // Downloading does not apply the theme; once it finishes the user taps it
                    // again to use it.
                    DownloadSkinTheme();
                }
                else if (this.currentSkin.download == 1)
                {
                    (Application.Current.Resources["AppThemeBackground"] as ImageBrush).ImageSource
                          = ISHelper.GetBitmapImage(this.currentSkin.icon);
                }
                else
                {
                    //正在下载  
                    isNotApplied = true;
                }
            }
            else
            {
                (Application.Current.Resources["AppThemeBackground"] as ImageBrush).ImageSource
                                 = ISHelper.GetBitmapImage(this.currentSkin.icon);
            }
            // The choice is stored as themid, "Z", type; for example theme 3 of type 0 gives
            // "3Z0". Only then does the check move, so a pending or running download keeps the old
            // mark.
            if (!isNotApplied)
            {
                IsolatedStorageSettings.ApplicationSettings["AppTheme"] = this.currentSkin.themid + "Z" + this.currentSkin.type;
                this.CleanCurrentCheck();
                this.currentSkin.isCurrent = true;
                this.currentSkin.checkVisible = Visibility.Visible.ToString();
            }
        }

        /// <summary>
        /// 添加皮肤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="args"></param>
        private void AppBarAddSkin_Click(object sender, EventArgs args)
        {
            // The photo comes back as 480×800 through PhotoChooser_Completed, and the camera may
            // be used instead of a saved picture.
            PhotoChooserTask photoTask = new PhotoChooserTask();
            photoTask.Completed += new EventHandler<PhotoResult>(PhotoChooser_Completed);
            photoTask.ShowCamera = true;
            photoTask.PixelHeight = 800;
            photoTask.PixelWidth = 480;
            photoTask.Show();
        }

        /// <summary>
        /// Asks the server for network themes on the current page, unless a request is already
        /// running.
        /// </summary>
        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            if (!this.isReaquetNetTheme)
            {
                this.isReaquetNetTheme = true;
                this.progress.Visibility = Visibility.Visible;
                MarketingService service = new MarketingService();
                service.QueryThemes(this.RequestThemeCallBack, page);
            }
        }

        /// <summary>
        /// 添加自定义皮肤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhotoChooser_Completed(object sender, PhotoResult e)
        {
            // A cancelled or failed choice changes nothing.
            if (e.TaskResult == TaskResult.OK)
            {
                //显示主题
                BitmapImage bitmap = new BitmapImage();
                bitmap.SetSource(e.ChosenPhoto);
                (Application.Current.Resources["AppThemeBackground"] as ImageBrush).ImageSource = bitmap;
                // The new custom theme takes the highest custom themid plus one: with customs 1
                // and 3 it becomes 4, with none it becomes 1. Its image file is named after that
                // id.
                int themid = 0;
                var list = this.listSkin_store.Where(w => w.type == 2).ToList();
                if (list.Count > 0)
                {
                    themid = list.Max(m => m.themid);
                }
                themid = themid + 1;
                ThemeViewModel theme = new ThemeViewModel()
                {
                    icon = "Shared/ShellContent/skins/custom/" + themid + ".jpg",
                    isCurrent = true,
                    checkVisible = Visibility.Visible.ToString(),
                    themid = themid,
                    title = "自定义" + themid,
                    type = 2
                };
                ISHelper.StorageImageToIS("Shared/ShellContent/skins/custom", theme.icon, bitmap, "Large");
                e.ChosenPhoto.Dispose();
                // A new custom theme is applied at once; "4Z2" would record custom theme 4.
                IsolatedStorageSettings.ApplicationSettings["AppTheme"] = theme.themid + "Z2";
                // Clears the old mark before the new theme is added, so the new theme, already
                // flagged current, keeps its check.
                this.CleanCurrentCheck();
                this.listSkin_source.Add(theme);
                this.listSkin_store.Add(theme);
            }
        }

        /// <summary>
        /// 删除皮肤
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ListBoxItem_Hold_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Holding a custom theme or a downloaded network theme offers to delete its image and
            // remove it from both lists.
            this.currentListBoxItem = sender as ListBoxItem;
            this.currentSkin = this.currentListBoxItem.DataContext as ThemeViewModel;
            // Built-in themes and network themes not yet downloaded have no local file, so they
            // cannot be deleted; nor can a theme whose download still runs (-1), which its
            // completion would add back to the store.
            if (this.currentSkin.type == 0 || (this.currentSkin.type == 1 && this.currentSkin.download != 1))
            {
                return;
            }
            if (MessageBox.Show("是否要删除主题" + this.currentSkin.title + "?", "提示", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                using (IsolatedStorageFile isfile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // The icon of such a theme is its isolated-storage path, so deleting it
                    // removes the stored image.
                    if (isfile.FileExists(this.currentSkin.icon))
                    {
                        isfile.DeleteFile(this.currentSkin.icon);
                    }
                }
                this.listSkin_store.Remove(this.currentSkin);
                this.listSkin_source.Remove(this.currentSkin);
                // When the deleted theme was in use, the app falls back to built-in theme 1 and
                // saves that choice at once. It marks the first saved entry as current, which is
                // the default theme when the list began from InitDefaultSkin.
                if (this.currentSkin.isCurrent)
                {
                    (Application.Current.Resources["AppThemeBackground"] as ImageBrush).ImageSource
                       = new BitmapImage(new Uri(Tools.GetThemeImageUri(1, 0), UriKind.Relative));
                    IsolatedStorageSettings.ApplicationSettings["AppTheme"] = "1Z0";
                    IsolatedStorageSettings.ApplicationSettings.Save();
                    this.listSkin_store[0].isCurrent = true;
                    this.listSkin_store[0].checkVisible = Visibility.Visible.ToString();
                }
            }
        }

        /// <summary>
        /// 滑块事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void GestureListener_DragDelta_1(object sender,
           Microsoft.Phone.Controls.DragDeltaGestureEventArgs e)
        {
            // The thumb may move 250 pixels either side of centre; a drag step that would pass
            // that limit is ignored as a whole.
            double move = transform.TranslateY + e.VerticalChange;
            if (Math.Abs(move) > 250)
            {
                return;
            }
            this.transform.TranslateY = move;
            // Converts the offset back to fill height and opacity: offset −100 dragged down 50
            // gives −50, fill 200, opacity 200 / 500 = 0.4.
            double foreHeight = 250 + move;
            this.slide_fore.Height = foreHeight;
            double opacity = foreHeight / 500;
            (((Application.Current.Resources["AppContentBackColor"]) as SolidColorBrush)).Opacity = opacity;
            // Written only to the in-memory settings here; OnNavigatedFrom saves them.
            IsolatedStorageSettings.ApplicationSettings["AppThemeOpacity"] = opacity;
        }

        /// <summary>
        /// 切换时控制Appbar
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HandleAppbar();
        }

        /// <summary>
        /// The add and network buttons act on the theme list, so the bar shows only on that item
        /// and hides on the opacity item.
        /// </summary>
        private void HandleAppbar()
        {
            // SelectionChanged can fire while InitializeComponent is still building the XAML,
            // before the named pivot is assigned.
            if (pivot == null)
            {
                return;
            }
            // Index 0 is the theme list; every other pivot item hides the bar.
            ApplicationBar.IsVisible = pivot.SelectedIndex == 0;
        }
    }
}
