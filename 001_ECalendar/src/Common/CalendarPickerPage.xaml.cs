/*
 * Lets the user pick a date on a page of three looping selectors (year, month, day) that switch
 * between solar and lunar modes, and sends the result back through PhoneApplicationService state.
 * On arrival the page reads an optional starting item from stateKey2, plus optional flags that
 * hide the mode switches or collapse the day column. All three selectors hold the same
 * CalendarDateItem, and a change in any one of them is copied to the other two. Done and Today
 * write Value to stateKey, Cancel writes null there, and each then navigates back, so the caller
 * reads stateKey when it returns.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using ECalendar.Common;
using Microsoft.Phone.Controls.Primitives;

namespace ECalendar.Common
{
    public partial class CalendarPickerPage : PhoneApplicationPage, IDateTimePickerPage
    {
        /// <summary>
        /// Output slot that the page fills just before GoBack, so the calling page reads it after
        /// navigation returns.
        /// </summary>
        public static string stateKey = "CalendarPickerPage_Value";
        /// <summary>
        /// Input slot for the starting date, set by the caller before navigating here.
        /// </summary>
        public static string stateKey2 = "CalendarPickerPage_Value2";
        public static string stateIgnoreYear = "CalendarPickerPage_IgnoreYear";
        public static string stateOnlyGL = "CalendarPickerPage_OnlyGL";
        public static string stateHideDay = "CalendarPickerPage_HideDay";
        /// <summary>
        /// Current selection, kept equal to the day selector's SelectedItem by InitDataSource and
        /// by the selection handler.
        /// </summary>
        private CalendarDateItem _value;

        public CalendarPickerPage()
        {

            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // With no starting item, or a null one, the selectors open in solar mode on a new
            // CalendarDateItem(false).
            if (PhoneApplicationService.Current.State.ContainsKey(stateKey2))
            {
                CalendarDateItem item = (CalendarDateItem)PhoneApplicationService.Current.State[stateKey2];
                if (item != null)
                {
                    Value = item;
                    InitDataSource(item, item.isNongli);
                    // Cleared after use so that a later return to this page does not reapply the
                    // same starting item.
                    PhoneApplicationService.Current.State[stateKey2] = null;
                }
                else
                {
                    InitDataSource(new CalendarDateItem(false), false);
                }
            }
            else
            {
                InitDataSource(new CalendarDateItem(false), false);
            }

            if (PhoneApplicationService.Current.State.ContainsKey(stateIgnoreYear))
            {
                // The caller must store a boxed Visibility here, or the cast throws
                // InvalidCastException.
                Visibility visibility = (Visibility)PhoneApplicationService.Current.State[stateIgnoreYear];
                toggleSwitchYear.Visibility = visibility; 
            }
            if (PhoneApplicationService.Current.State.ContainsKey(stateOnlyGL))
            {
                Visibility visibility = (Visibility)PhoneApplicationService.Current.State[stateOnlyGL];
                toggleSwitch.Visibility = visibility;
            }
            if (PhoneApplicationService.Current.State.ContainsKey(stateHideDay))
            {
                Boolean hideDay = (Boolean)PhoneApplicationService.Current.State[stateHideDay];
                if (hideDay)
                {
                    // Sets the width of ContentPanel's third column to zero so that column takes
                    // no space.
                    ContentPanel.ColumnDefinitions[2].Width = new GridLength(0);
                }
            }
            base.OnNavigatedTo(e);
        }

        public CalendarDateItem Value
        {
            get { return _value; }
            set { _value = value; }
        }

        /// <summary>
        /// Replaces all three data sources with new ones in the requested mode and selects cdi in
        /// each of them. The handlers are attached after the selections are set, so these first
        /// assignments raise nothing on the new sources. Value is then read back from the day
        /// source and cast, so cdi must be a CalendarDateItem.
        /// </summary>
        public void InitDataSource(object cdi, bool isNongli)
        {
            toggleSwitch.IsChecked = isNongli;
            selector_year.DataSource = new CnYearDataSource(isNongli);
            selector_month.DataSource = new CnMonthDataSource(isNongli);
            selector_day.DataSource = new CnDayDataSource(isNongli);
            selector_day.DataSource.SelectedItem = cdi;

            selector_month.DataSource.SelectedItem = cdi;
               
            selector_year.DataSource.SelectedItem = cdi;
            selector_day.DataSource.SelectionChanged += OnDataSourceSelectionChanged;
            selector_day.IsExpandedChanged += OnSelectorIsExpandedChanged;
            selector_month.DataSource.SelectionChanged += OnDataSourceSelectionChanged;
            selector_month.IsExpandedChanged += OnSelectorIsExpandedChanged;
            selector_year.DataSource.SelectionChanged += OnDataSourceSelectionChanged;
            selector_year.IsExpandedChanged += OnSelectorIsExpandedChanged;
            Value = (CalendarDateItem)selector_day.DataSource.SelectedItem;
            GetDateTimeStr(Value);
        }
        /// <summary>
        /// Shows the date in the calendar the selectors are not using. It copies the item's
        /// DateTime into an item of the opposite mode and puts that item's ValueString and DayStr
        /// in the title.
        /// </summary>
        public void GetDateTimeStr(CalendarDateItem item)
        {
            CalendarDateItem otherItem = new CalendarDateItem(!item.isNongli);
            otherItem.DateTime=item.DateTime;
            tb_date.ContentTitle = otherItem.ValueString + " " + otherItem.DayStr;
        }
            
        /// <summary>
        /// Rebuilds the selectors in solar mode from the date part of the current selection, so the
        /// hour, minute and second are dropped.
        /// </summary>
        private void ToggleSwitch_Unchecked(object sender, RoutedEventArgs e)
        {
            toggleSwitch.Content = "公历";
            CalendarDateItem solarItem = new CalendarDateItem(false);
            DateTime selectedDate = ((CalendarDateItem)selector_day.DataSource.SelectedItem).DateTime;
            solarItem.DateTime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day);
            InitDataSource(solarItem, false);
        }
        /// <summary>
        /// Same as the unchecked handler but rebuilds in lunar mode, keeping the same underlying
        /// date.
        /// </summary>
        private void ToggleSwitch_Checked(object sender, RoutedEventArgs e)
        {
            toggleSwitch.Content = "农历";
            CalendarDateItem lunarItem = new CalendarDateItem(true);
            DateTime selectedDate = ((CalendarDateItem)selector_day.DataSource.SelectedItem).DateTime;
            lunarItem.DateTime = new DateTime(selectedDate.Year, selectedDate.Month, selectedDate.Day);
            InitDataSource(lunarItem, true);
        }
        private void OnDataSourceSelectionChanged(object sender,
            SelectionChangedEventArgs e)
        {
            // Whichever selector changed, its item is copied into all three sources so year, month
            // and day always describe one date.
            var dataSource = (LoopingDataSourceBase)sender;
            selector_day.DataSource.SelectedItem = dataSource.SelectedItem;
            selector_month.DataSource.SelectedItem = dataSource.SelectedItem;
            selector_year.DataSource.SelectedItem = dataSource.SelectedItem;
            Value = (CalendarDateItem)dataSource.SelectedItem;
            GetDateTimeStr(Value);
        }

        private void OnSelectorIsExpandedChanged(object sender,
            DependencyPropertyChangedEventArgs e)
        {
            // Acts only when a selector opens. It closes the other two so that at most one is
            // expanded.
            if ((bool)e.NewValue)
            {
                selector_day.IsExpanded = (sender == selector_day);
                selector_month.IsExpanded = (sender == selector_month);
                selector_year.IsExpanded = (sender == selector_year);
            }
        }

        private void ApplicationBarIconButton_Click_Done(object sender, EventArgs e)
        {
            // Clamps before returning: a year past 2070 becomes 31 Dec 2070. Otherwise a lunar
            // year before 1901 is reset to lunar 1/1/1901. Because of the else-if, at most one
            // clamp runs.
            if (Value.DateTime.Year > 2070)
            {
                Value.DateTime = new DateTime(2070, 12, 31);
            }
            else if (Value.CnYear < 1901)
            {
                Value.CnYear = 1901;
                Value.CnMonth = 1;
                Value.CnDay = 1;
            }
            PhoneApplicationService.Current.State[stateKey] = Value;
            NavigationService.GoBack();
        }

        private void ApplicationBarIconButton_Click_Cancel(object sender, EventArgs e)
        {
            //'Value' is not changed -- don't pass the value back into State
            PhoneApplicationService.Current.State[stateKey] = null;
            NavigationService.GoBack();
        }

        private void ApplicationBarIconButton_Click_Today(object sender, EventArgs e)
        {
            // Returns a new solar CalendarDateItem and ignores whatever the selectors show.
            CalendarDateItem item = new CalendarDateItem(false);
            Value = item;
            PhoneApplicationService.Current.State[stateKey] = Value;
            NavigationService.GoBack();
        }

        private void ToggleSwitchYear_Unchecked(object sender, RoutedEventArgs e)
        {
            // Shows the year column again at star width, the reverse of the checked handler.
            ContentPanel.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
        }

        private void ToggleSwitchYear_Checked(object sender, RoutedEventArgs e)
        {
            // Collapses the first column of ContentPanel to zero width while the year switch is
            // checked.
            ContentPanel.ColumnDefinitions[0].Width = new GridLength(0);
        }
    }
}
