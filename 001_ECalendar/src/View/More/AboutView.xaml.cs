/*
 * Shows the app's name and version and reports entering and leaving the page to Umeng analytics,
 * so each page start is paired with an end.
 */
using System;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using ECalendarClassLibrary.Helper;

namespace ECalendar.View.More
{
    public partial class AboutView : PhoneApplicationPage
    {
        public AboutView()
        {
            InitializeComponent();
            // Set in the constructor, so both texts are filled before the first navigation.
            txt_Name.Text = ConstBase.PROJECTNAME;
            txt_Version.Text = ConstBase.PROJECTVERSION;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.More.AboutView");
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.More.AboutView");
        }
    }
}
