/*
 * Fills three chained lists of dream entries from the data service: choosing an item in one list
 * reloads the next list with entries looked up by that item's id. The isInit flag is true from
 * construction until the page's Loaded event, so selection changes raised while the lists are
 * first filled leave the preset lists in place.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using ECalendarClassLibrary.Service;
using ECalendarClassLibrary.Model;

namespace ECalendar.View.More
{
    public partial class JiemengView : PhoneApplicationPage
    {

        FenbedorDataService eds = new FenbedorDataService();
        bool isInit = true;
        public JiemengView()
        {

            InitializeComponent();
            Init();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.More.JiemengView");
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.More.JiemengView");
        }

        private void Init()
        {
            // Starting lists use fixed second arguments 0, 1 and 2. In the selection handlers the
            // second argument is the id of the entry chosen one level up.
            lp_step1.ItemsSource = eds.GetDreamList(1, 0);
            lp_step2.ItemsSource = eds.GetDreamList(2, 1);
            lb.ItemsSource = eds.GetDreamList(3, 2);
        }

        private void lp_step1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInit)
                return;
            if (lp_step1.SelectedItem != null)
            {
                FenbedorDream item = lp_step1.SelectedItem as FenbedorDream;
                // Replacing the second list's items can change its selection. That in turn runs
                // lp_step2_SelectionChanged and reloads the third list.
                lp_step2.ItemsSource = eds.GetDreamList(2, item.id);
            }
        }

        private void lp_step2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (isInit)
                return;
            if (lp_step2.SelectedItem != null)
            {
                // The as-cast gives null if the item is not a FenbedorDream, and item.id would then
                // throw.
                FenbedorDream item = lp_step2.SelectedItem as FenbedorDream;
                lb.ItemsSource = eds.GetDreamList(3, item.id);
            }
        }

        private void PhoneApplicationPage_Loaded_1(object sender, RoutedEventArgs e)
        {
            // Selection changes count from here on, after the initial binding.
            isInit = false;
        }
    }
}
