/*
 * Collects two numbers and a date, then opens PhysiologyResultView with them in its query string.
 * OnNavigatedTo fills lp_Period with 28 to 35 and lp_Cycle with 3 to 7. The query button passes
 * the picks and the date in the URL, and the reset button sets both pickers back to their first
 * entries.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace ECalendar.View.More
{
    public partial class PhysiologyView : PhoneApplicationPage
    {
        public PhysiologyView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart(this.GetType().ToString());
            // Filled once per page instance, also when a page rebuilt after tombstoning comes back
            // by Back; a kept page keeps its picks.
            if (lp_Period.ItemsSource == null)
            {
                lp_Period.ItemsSource = InitListPicker(28, 35);
                lp_Cycle.ItemsSource = InitListPicker(3, 7);
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd(this.GetType().ToString());
        }

        /// <summary>
        /// Builds an inclusive range with one slot per value, so 28 to 35 gives 8 entries.
        /// </summary>
        private int[] InitListPicker(int start, int end)
        {
            int[] source = new int[end - start + 1];
            for (int i = 0; i < source.Length; i++)
            {
                source[i] = start + i;
            }
            return source;
        }

        private void AppBarQuery_Click(object sender, EventArgs e)
        {
            // ItemsSource is an int array, so each selected item unboxes to int.
            int period = (int)lp_Period.SelectedItem;
            int cycle = (int)lp_Cycle.SelectedItem;
            // The date is formatted as yyyy-MM-dd because the result page splits it on '-' into
            // year, month and day.
            string url = string.Format("/View/More/PhysiologyResultView.xaml?period={0}&cycle={1}&date={2}", period, cycle,datePicker.CalendarDate.DateTime.ToString("yyyy-MM-dd"));

            NavigationService.Navigate(new Uri(url, UriKind.Relative));
        }

        private void AppBarReset_Click(object sender, EventArgs e)
        {
            // Index 0 holds the first value of each range, which is 28 for lp_Period and 3 for
            // lp_Cycle.
            if (lp_Period.SelectedIndex != 0)
            {
                lp_Period.SelectedIndex = 0;
            }
            if (lp_Cycle.SelectedIndex != 0)
            {
                lp_Cycle.SelectedIndex = 0;
            }
        }
    }
}
