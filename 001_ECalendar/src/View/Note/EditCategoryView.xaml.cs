/*
 * Lets the user create a notebook category or edit an existing one, giving it a name and an
 * optional picture. On the first navigation the page loads the category whose id is in the query
 * string, or starts a blank one, and shows its name and stored image. A non-empty name is saved by
 * the save button, the back key or leaving the page, unless cancel or an earlier save set isSaved.
 * The isChoosePic flag stops that save while the photo chooser covers the page. Save writes the
 * row first, then stores any new picture in a folder named after the row id.
 */
using ECalendarClassLibrary.Model;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using ECalendarClassLibrary.Helper;
using ECalendar.Common;
using System.Windows.Resources;
using ECalendar.View.Schedule;
using EtouchFun;

namespace ECalendar.View.Note
{
    public partial class EditCategoryView : PhoneApplicationPage
    {
        private UserDataContext udContext = InstanceHelper.GetUserDataContext();
        private CategoryItem categoryEdit;
        /// <summary>
        /// Copy of the loaded values, used by Save to tell whether anything changed; it stays null
        /// for a new category.
        /// </summary>
        private CategoryItem categoryOld;
        /// <summary>
        /// Zero means a new category is being created.
        /// </summary>
        private int currentId;

        private PhotoChooserTask choosePhoto;
        private BitmapImage bitmapImage;
        private NotificationHelper notification;
        private Boolean isSaved = false;
        private Boolean isChoosePic = false;

        public EditCategoryView()
        {
            InitializeComponent();
        }
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            UmengSDK.UmengAnalytics.onPageStart(this.GetType().ToString());

            // The page instance survives the photo chooser, so it is loaded only once and edits
            // made before choosing a photo are kept.
            if (categoryEdit == null)
            {
                String id;
                if (NavigationContext.QueryString.TryGetValue("id", out id))
                {
                    currentId = Convert.ToInt32(id);
                    topTitle.ContentTitle = "编辑记事本";
                }
                InitPage();
            }
        }
        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            // An empty name is discarded without saving or warning.
            if (!String.IsNullOrEmpty(ptb_CategoryName.Text))
            {
                Save();
            }
            if (bitmapImage != null) { bitmapImage = null; }
            base.OnBackKeyPress(e);
        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            if (isChoosePic)
            {
                isChoosePic = false;
                // Leaving for the photo chooser skips both saving and the page-end analytics call.
                return;
            }
            if (!isSaved && !String.IsNullOrEmpty(ptb_CategoryName.Text))
            {
                Save();
            }
            if (bitmapImage != null) { bitmapImage = null; }

            base.OnNavigatedFrom(e);

            UmengSDK.UmengAnalytics.onPageEnd(this.GetType().ToString());

        }

        private void InitPage()
        {
            if (currentId != 0)
            {
                categoryEdit = (from c in udContext.Categories
                                where c.id == currentId
                                select c).FirstOrDefault<CategoryItem>();
                if (categoryEdit != null)
                {
                    categoryOld = new CategoryItem()
                    {
                        flag = categoryEdit.flag,
                        image = categoryEdit.image,
                        isSyn = categoryEdit.isSyn,
                        labelName = categoryEdit.labelName,
                        sid = categoryEdit.sid,
                        time = categoryEdit.time
                    };
                }
            }
            // Also covers an id that matches no row, which then becomes a new category.
            if (currentId == 0 || categoryEdit == null)
            {
                categoryEdit = new CategoryItem()
                {
                    flag = (int)ConstBase.SyncFlag.A,
                    image = "",
                    isSyn = 0,
                    labelName = "",
                    sid = 0,
                    time = 0
                };
            }

            ptb_CategoryName.Text = categoryEdit.labelName;
            if (!String.IsNullOrEmpty(categoryEdit.image))
            {
                // A local path is loaded directly. For a downloaded image the file is read from
                // the category's own folder, e.g. id 5 with an image ending in "/pic.jpg" loads
                // "Shared/ShellContent/notebooks/img/5/pic.jpg".
                if (categoryEdit.image.StartsWith("Shared"))
                {
                    img_Category.Source = ISHelper.GetBitmapImage(categoryEdit.image);
                }
                else if (categoryEdit.image.StartsWith("http"))
                {
                    img_Category.Source = ISHelper.GetBitmapImage(
                        "Shared/ShellContent/notebooks/img/" + categoryEdit.id + "/" +
                        categoryEdit.image.Substring(categoryEdit.image.LastIndexOf('/') + 1));
                }
            }
        }
        private void Save()
        {
            UmengSDK.UmengAnalytics.onEvent("Note","category_add");
            categoryEdit.labelName = ptb_CategoryName.Text;
            if (categoryOld != null)
            {
                // For an existing category with the same name and no new picture, nothing is
                // written and isSaved stays false.
                if (categoryEdit.labelName == categoryOld.labelName && bitmapImage == null)
                    return;
            }
            // An id of 0 means the row has not been inserted yet.
            if (categoryEdit.id == 0)
            {
                categoryEdit.time = EtouchTools.ConverDateTimeToJavaMilliSecond(DateTime.Now);
                udContext.Categories.InsertOnSubmit(categoryEdit);
            }
            else
            {
                // The sync flag and isSyn are reset only for rows that already have a nonzero sid.
                if (categoryEdit.sid != 0)
                {
                    categoryEdit.flag = (int)ConstBase.SyncFlag.E;
                    categoryEdit.isSyn = 0;
                }
            }
            // This submit must come before the picture is stored, because the folder and file
            // names use the row id, which a new row gets here.
            udContext.SubmitChanges();
            if (bitmapImage != null)
            {
                string fileFolder = "Shared/ShellContent/notebooks/img/" + categoryEdit.id;
                // Clearing the folder leaves a single image per category, e.g. id 7 is stored as
                // ".../img/7/7.jpg".
                ISHelper.DeleteFilesInDirectory(fileFolder);
                string filePath = fileFolder + "/" + categoryEdit.id + ".jpg";
                ISHelper.StorageImageToIS(fileFolder, filePath, bitmapImage, "Large");
                categoryEdit.image = filePath;
                udContext.SubmitChanges();
            }
            // Static flag that tells the category list page its data changed.
            CategoryView.isModified = true;
            isSaved = true;
        }

        private void AppBarSave_Click(object sender, EventArgs e)
        {
            if (String.IsNullOrEmpty(ptb_CategoryName.Text))
            {
                // Shows a toast that the name is required, and the page stays open.
                notification = new NotificationHelper();
                notification.CreateToast("记事本名称不能为空！", "");
                return;
            }
            Save();
            this.NavigationService.GoBack();
        }

        private void AppBarCancel_Click(object sender, EventArgs e)
        {
            // Marks the page as saved so OnNavigatedFrom does not write the pending edits.
            isSaved = true;
            this.NavigationService.GoBack();
        }

        private void ButtonImgChoose_Click(object sender, RoutedEventArgs e)
        {
            // Set before Show so the navigation away to the chooser does not trigger a save.
            isChoosePic = true;
            choosePhoto = new PhotoChooserTask();
            choosePhoto.Completed += new EventHandler<PhotoResult>(PhotoChooser_Completed);
            choosePhoto.PixelHeight = 230;
            choosePhoto.PixelWidth = 194;
            choosePhoto.ShowCamera = true;
            choosePhoto.Show();
        }

        private void CategoryImg_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Drops only the unsaved picture and clears the preview. The stored image path of the
            // category is left unchanged.
            this.bitmapImage = null;
            img_Category.Source = bitmapImage;
        }

        private void PhotoChooser_Completed(object sender, PhotoResult e)
        {
            // A cancelled chooser keeps whatever picture was chosen before.
            if (e.TaskResult == TaskResult.OK)
            {
                this.bitmapImage = new BitmapImage();
                bitmapImage.SetSource(e.ChosenPhoto);
                img_Category.Source = bitmapImage;
            }
        }
    }
}
