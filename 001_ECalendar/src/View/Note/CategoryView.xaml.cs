/*
 * Lists the user's notebooks from the local data context, leaving out rows flagged as deleted, and
 * lets the user pick one, edit it, delete it or add a new one. Covers stored as web addresses are
 * first looked up in an isolated-storage cache. Missing covers get a packaged placeholder and are
 * queued, then fetched one at a time by a chain in which each response callback stores the image
 * and starts the next request. The fields currentCatVMId, directory and path describe only the
 * request in flight, and categoryIndex is the position in the queue, so the queue outlives reloads
 * and only grows. Before going back, the chosen notebook id is saved in application settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using System.IO.IsolatedStorage;
using System.IO;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;
using ECalendarClassLibrary.Helper;
using ECalendar.Common;

namespace ECalendar.View.Note
{
    public partial class CategoryView : PhoneApplicationPage
    {
        #region ViewModel
        /// <summary>
        /// Bound to lb_category once loaded; GetCategoryData replaces it with a fresh collection
        /// each time it runs.
        /// </summary>
        ObservableCollection<NoteCatViewModel> categoryViewModelList = new ObservableCollection<NoteCatViewModel>();
        #endregion

        /// <summary>
        /// Download queue: the entries at the same index in httpViewModelList and catUriArray
        /// belong to one notebook. Both lists are created on first need and never cleared, so later
        /// loads append to them.
        /// </summary>
        List<NoteCatViewModel> httpViewModelList;
        List<string> catUriArray;
        /// <summary>
        /// Position of the next queue entry to fetch; it only increases, and a chain ends when it
        /// equals the queue length.
        /// </summary>
        int categoryIndex;
        int currentCatVMId;
        NotificationHelper notification;
        string directory;
        string path;
        /// <summary>
        /// Static so it can be set without a page instance; a Back navigation reloads the list only
        /// while it is true, clearing it first.
        /// </summary>
        public static bool isModified;
        UserDataContext udContext = InstanceHelper.GetUserDataContext();

        public CategoryView()
        {
            InitializeComponent();
        }

        #region Lifetimes
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Note.CategoryView");
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.Back)
            {
                if (isModified)
                {
                    isModified = false;
                    GetCategoryData();
                }
            }
            else
            {
                GetCategoryData();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Note.CategoryView");
        }
        #endregion

        #region Processing
        private void GetCategoryData()
        {
            var categories = from cat in udContext.Categories
                             where cat.flag != (int)ConstBase.SyncFlag.D //排除掉已经被删除的记事
                             select new {cat.id, cat.image, cat.labelName};

            // Only Id, LabelName and ImageUri are set here; the query projects just id, image and
            // labelName.
            categoryViewModelList = new ObservableCollection<NoteCatViewModel>(
                categories.ToList().Select(
                    cat => new NoteCatViewModel()
                    {
                        Id = cat.id,
                        LabelName = cat.labelName,
                        ImageUri = cat.image
                    }).ToList());

            // Binding and cover handling run only when at least one notebook remains.
            if (categoryViewModelList.Count > 0)
            {
                lb_category.ItemsSource = categoryViewModelList;
                InitCategoryList();
            }
        }

        private void InitCategoryList()
        {
            // A chain still running from an earlier load goes on to the covers queued below, so a
            // second one is not started beside it.
            bool isDownloading = httpViewModelList != null && categoryIndex < httpViewModelList.Count;
            for (int i = 0; i < categoryViewModelList.Count; i++)
            {
                // Only covers stored as web addresses are cached or downloaded; other values reach
                // CategoryImageConverter unchanged.
                if (categoryViewModelList[i].ImageUri.StartsWith("http"))
                {
                    // Example: notebook 7 whose address ends in "/b.jpg" maps to
                    // Shared/ShellContent/notebooks/img/7/b.jpg, the same path
                    // DownloadCategoryImages builds, so a stored download is found here on the
                    // next load.
                    string fileName = categoryViewModelList[i].ImageUri.Substring(categoryViewModelList[i].ImageUri.LastIndexOf('/') + 1);
                    // Locals, as the fields still describe the download in flight.
                    string directory = "Shared/ShellContent/notebooks/img/" + categoryViewModelList[i].Id;
                    string path = directory + "/" + fileName;
                    using (IsolatedStorageFile userStore = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        if (userStore.FileExists(path))
                        {
                            // A path under Shared makes the converter read the cached file instead
                            // of the web address.
                            categoryViewModelList[i].ImageUri = path;
                        }
                        else
                        {
                            //为异步下载记事本封面做准备
                            //存储viewmodel
                            if (httpViewModelList == null)
                            {
                                httpViewModelList = new List<NoteCatViewModel>();
                                catUriArray = new List<string>();
                            }
                            // Files left in the notebook's folder are removed before the fresh
                            // download is queued.
                            ISHelper.DeleteFilesInDirectory(directory);

                            httpViewModelList.Add(categoryViewModelList[i]);
                            catUriArray.Add(categoryViewModelList[i].ImageUri); //把图片的网址单独提出来存储，有了对应记事本的id，就不愁找不到图片位置了
                            // The placeholder shows until the callback swaps in the downloaded
                            // path; the address itself is kept only in catUriArray.
                            categoryViewModelList[i].ImageUri = "/ECalendar;component/Assets/img/note/category_cover.png";
                        }
                    }
                }
            }

            if (httpViewModelList != null && !isDownloading)
            {
                DownloadCategoryImages();
            }
        }

        private void DownloadCategoryImages()
        {
            // The fields are set before the request starts because the callback reads them to know
            // where to save and which notebook to update. Only one request is outstanding at a
            // time, so they are not overwritten mid-download.
            if (categoryIndex < httpViewModelList.Count)
            {
                currentCatVMId = httpViewModelList[categoryIndex].Id;
                string fileName = catUriArray[categoryIndex].Substring(catUriArray[categoryIndex].LastIndexOf('/') + 1);
                directory = "Shared/ShellContent/notebooks/img/" + currentCatVMId;
                path = directory + "/" + fileName;
                // The address is parsed as absolute; the response is handled off the UI thread in
                // HttpWebRequest_CallBack.
                HttpWebRequest request = WebRequest.Create(new Uri(catUriArray[categoryIndex], UriKind.Absolute)) as HttpWebRequest;
                request.BeginGetResponse(new AsyncCallback(HttpWebRequest_CallBack), request);
            }
        }

        /// <summary>
        /// Records the chosen notebook under "CategoryId" (AppBarAllNotes writes 0); Save persists
        /// it at once.
        /// </summary>
        private void StorageCategoryIdToIS(int id)
        {
            IsolatedStorageSettings.ApplicationSettings["CategoryId"] = id;
            IsolatedStorageSettings.ApplicationSettings.Save();
        }
        #endregion

        #region Event Handle
        private void EditCategory_Click(object sender, RoutedEventArgs args)
        {
            // The menu item's Tag carries the notebook id, which EditCategoryView receives as the
            // id query parameter.
            int id = (int)(sender as MenuItem).Tag;
            NavigationService.Navigate(new Uri("/View/Note/EditCategoryView.xaml?id=" + id, UriKind.Relative));
        }

        private void DeleteCategory_Click(object sender, RoutedEventArgs e)
        {
            int id = (int)(sender as MenuItem).Tag;
            NoteCatViewModel cat = categoryViewModelList.Where(c => c.Id == id).FirstOrDefault();
            // Notebooks that still hold notes are refused with a toast, before any confirmation is
            // asked.
            if (cat.NoteNum > 0)
            {
                this.notification = new NotificationHelper();
                this.notification.CreateToast("该记事本下还有记事，不能删除哦...", "");
                return;
            }
            if (MessageBox.Show("确定要删除该记事本吗？", "", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                CategoryItem category = udContext.Categories.Where(c => c.id == id).First();

                // Rows with a nonzero sid are kept but marked D with isSyn 0, which hides them
                // from GetCategoryData; rows with sid 0 are removed outright.
                if(category.sid != 0)
                {
                    category.flag = (int)ConstBase.SyncFlag.D;
                    category.isSyn = 0;
                }
                else
                {
                    udContext.Categories.DeleteOnSubmit(category);
                }
                udContext.SubmitChanges();

                // Files at the stored image value are removed after the database change is
                // submitted, and the view model is removed so the list updates at once.
                ISHelper.DeleteFilesAndDirectory(category.image);
                categoryViewModelList.Remove(cat);

                category = null;
            }
        }

        private void AppBarAddCategory_Click(object sender, EventArgs args)
        {
            NavigationService.Navigate(new Uri("/View/Note/EditCategoryView.xaml", UriKind.Relative));
        }

        private void AppBarAllNotes_Click(object sender, EventArgs e)
        {
            StorageCategoryIdToIS(0);
            NavigationService.GoBack();
        }

        private void StackPanel_Hold(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Grid grid = sender as Grid;
            int id = (int)grid.Tag;
            // The notebook with id 1 loses its context menu on hold, so it cannot be edited or
            // deleted from here.
            if (id == 1)
            {
                ContextMenuService.SetContextMenu(grid, null);
            }
        }

        #endregion

        #region Callback
        /// <summary>
        /// Runs on a background thread. It ends the request there and moves all further work onto
        /// the Dispatcher, including decoding the image (BitmapImage needs the UI thread) and
        /// advancing the chain.
        /// </summary>
        private void HttpWebRequest_CallBack(IAsyncResult ar)
        {
            HttpWebRequest request;
            try
            {
                request = ar.AsyncState as HttpWebRequest;
                WebResponse response = request.EndGetResponse(ar);
                Dispatcher.BeginInvoke(() =>
                {
                    using (Stream stream = response.GetResponseStream())
                    {
                        if (!stream.Equals(null))
                        {
                            try
                            {
                                BitmapImage bitmap = new BitmapImage();
                                bitmap.SetSource(stream);
                                // Saved to the directory and path of the request in flight, so the
                                // next request may only start after this.
                                ISHelper.StorageImageToIS(directory, path, bitmap, "Large");

                                // The notebook is found by the id saved when the request started,
                                // because the view list may hold it at a different index than the
                                // queue; it is gone if deleted during the download.
                                NoteCatViewModel catViewModel = categoryViewModelList.FirstOrDefault(v => v.Id == currentCatVMId);
                                if (catViewModel != null)
                                    catViewModel.ImageUri = path;
                            }
                            catch
                            {
                                // A body that is not an image keeps the placeholder; the chain goes on.
                            }
                        }

                        //根据callback的顺序多次下载异步图片
                        categoryIndex++; //出问题了这句还要加上去
                        // Starting the next download only from here keeps requests strictly
                        // sequential; once categoryIndex reaches the queue length the chain stops.
                        DownloadCategoryImages();
                    }
                });
            }
            catch
            {
                // A failed request, such as a network error or error status thrown by
                // EndGetResponse, still advances the index, so one bad address does not stall the
                // queue.
                Dispatcher.BeginInvoke(() =>
                {
                    categoryIndex++;
                    DownloadCategoryImages();
                });
            }
        }

        private void StackPanel_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Grid grid = sender as Grid;
            // Saves the tapped notebook's id, taken from the Grid's Tag, and returns to the
            // previous page.
            int catId = (int)grid.Tag;
            StorageCategoryIdToIS(catId);
            NavigationService.GoBack();
        }
        #endregion
    }

    /// <summary>
    /// Turns a notebook's ImageUri into the cover: a path under "Shared" is read from isolated
    /// storage, any other value (the packaged placeholder) is loaded by its uri.
    /// </summary>
    public class CategoryImageConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string uri = value as string;
            if (String.IsNullOrEmpty(uri))
                return null;
            if (uri.StartsWith("Shared"))
                return ISHelper.GetBitmapImage(uri);
            // Any other value is handed to BitmapImage as a relative or absolute uri.
            return new BitmapImage(new Uri(uri, UriKind.RelativeOrAbsolute));
        }

        /// <summary>
        /// Binding is one-way; nothing is converted back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
