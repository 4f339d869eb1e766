/*
 * Shows a picture full screen, with double-tap zoom, drag and pinch. A "source" query loads a file
 * from isolated storage with the app bar hidden. A "from" query shows EditView's static picture
 * with the app bar visible, and its button clears that picture and goes back. Each gesture updates
 * the transform directly and also sets the matching storyboard targets.
 */
using ECalendarClassLibrary.Helper;
using System;
using System.Windows.Media.Imaging;
using Microsoft.Phone.Controls;

namespace ECalendar.View.Note
{
    public partial class ImageView : PhoneApplicationPage
    {
        public ImageView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Note.ImageView");

            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                // Only a fresh navigation loads the picture. Returning to the page keeps what is
                // shown.
                if (NavigationContext.QueryString.Keys.Contains("source"))
                {
                    ApplicationBar.IsVisible = false;
                    string path = NavigationContext.QueryString["source"];
                    BitmapImage bitMapImage = ISHelper.GetBitmapImage(path);
                    if (bitMapImage != null)
                    {
                        img.Source = bitMapImage;
                    }
                }
                else if (NavigationContext.QueryString.Keys.Contains("from"))
                {
                    img.Source = EditView.bitmapImage;
                    ApplicationBar.IsVisible = true;
                }
            }
        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Note.ImageView");
        }

        #region 页面单击双击放大缩小
        /// <summary>
        /// Scale at the start of a pinch. Each delta multiplies it by the distance ratio, so 1.5
        /// with a ratio of 2 gives 3.
        /// </summary>
        private double initialScale;

        /// <summary>
        /// Toggles between 1x and 2x. At 2x about the centre origin, p lands at 2*p - width/2, so
        /// a tapped point p is moved to the centre by translating width - 2*p; e.g. width 400, tap
        /// at x=300 gives 400 - 600 = -200.
        /// </summary>
        private void OnDoubleTap(object sender, GestureEventArgs e)
        {
            // Any zoom of 2x or more returns to 1x with no offset. Below 2x, including a
            // pinch-zoomed state, the tap zooms to exactly 2x.
            if (transform.ScaleY >= 2 || transform.ScaleX >= 2)
            {
                ZoomOutStoryboard.Begin();
                transform.ScaleX = transform.ScaleY = 1;
                transform.TranslateX = transform.TranslateY = 0;
            }
            else
            {
                System.Windows.Point p = e.GetPosition(img);
                zoomout_translateX.To = img.ActualWidth - 2 * p.X;
                zoomout_translateY.To = img.ActualHeight - 2 * p.Y;
                ZoomInStoryboard.Begin();
                transform.ScaleX = transform.ScaleY = 2;
                transform.TranslateX = img.ActualWidth - 2 * p.X;
                transform.TranslateY = img.ActualHeight - 2 * p.Y;
            }
        }

        private void OnDragDelta(object sender, DragDeltaGestureEventArgs e)
        {
            // Drag offsets accumulate on the current translation at every zoom level.
            transform.TranslateX += e.HorizontalChange;
            transform.TranslateY += e.VerticalChange;
            drag_translateX.To = transform.TranslateX;
            drag_translateY.To = transform.TranslateY;
            DragStoryboard.Begin();
        }

        private void OnPinchStarted(object sender, PinchStartedGestureEventArgs e)
        {
            initialScale = transform.ScaleX;
        }

        private void OnPinchDelta(object sender, PinchGestureEventArgs e)
        {
            transform.ScaleX = transform.ScaleY = initialScale * e.DistanceRatio;
            pinch_scaleX.To = transform.ScaleX;
            pinch_scaleY.To = transform.ScaleY;
            PinchStoryboard.Begin();

        }

        private void ApplicationBarIconButton_Click_1(object sender, EventArgs e)
        {
            // EditView sees the null on return. It clears its shown picture, and Save, finding a
            // reference different from the original, deletes the stored picture files.
            EditView.bitmapImage = null;
            NavigationService.GoBack();
        }

        #endregion
    }

}
