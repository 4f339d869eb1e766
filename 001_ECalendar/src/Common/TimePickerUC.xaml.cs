/*
 * Shows two looping wheels, one for hours and one for minutes, whose data sources start at the
 * current time and can be replaced for a given hour and minute. A pick on either wheel is copied
 * into both sources, so both wheels hold the same TimeStr item. Only one wheel is expanded at a
 * time. Hour and Minute read the time back from the selected items.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ECalendarClassLibrary.Helper;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Primitives;

namespace ECalendar.Common
{
    public partial class TimePickerUC : UserControl
    {
        public TimePickerUC()
        {
            InitializeComponent();

            // Both sources are built from the same hour and minute, so the two wheels open on one
            // shared starting time.
            ls_HourSelector.DataSource = new TwentyFourHourDataSource(DateTime.Now.Hour, DateTime.Now.Minute);
            ls_MinuteSelector.DataSource = new MinuteDataSource(DateTime.Now.Hour, DateTime.Now.Minute);

            InitLoopSelector();
        }

        public void InitDataSource(int hour,int minute)
        {
            // Replaces both sources with new ones built from the given hour and minute, for
            // example 9 and 30.
            ls_HourSelector.DataSource = new TwentyFourHourDataSource(hour, minute);
            ls_MinuteSelector.DataSource = new MinuteDataSource(hour, minute);
        }

        private void InitLoopSelector()
        {
            // Handlers are attached to the sources that exist at this point, which are the ones
            // made in the constructor.
            ls_HourSelector.DataSource.SelectionChanged += DataSource_SelectionChanged;
            ls_MinuteSelector.DataSource.SelectionChanged += DataSource_SelectionChanged;

            ls_HourSelector.IsExpandedChanged += Selector_IsExpandedChanged;
            ls_MinuteSelector.IsExpandedChanged += Selector_IsExpandedChanged;
        }

        private void Selector_IsExpandedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only an expansion is handled: the wheel that raised it stays open and the other is
            // closed, while a collapse changes nothing.
            if ((bool)e.NewValue)
            {
                ls_HourSelector.IsExpanded = sender == ls_HourSelector;
                ls_MinuteSelector.IsExpanded = sender == ls_MinuteSelector;
            }
        }

        void DataSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LoopingDataSourceBase dataSource = (LoopingDataSourceBase)sender;

            // The item picked on one wheel is set on both sources, so the hour and minute wheels
            // always share a single TimeStr.
            ls_HourSelector.DataSource.SelectedItem = dataSource.SelectedItem;
            ls_MinuteSelector.DataSource.SelectedItem = dataSource.SelectedItem;
        }

        public int Hour
        {
            // Assumes the selected item is a TimeStr.
            get { return (ls_HourSelector.DataSource.SelectedItem as TimeStr).Hour; }
        }

        public int Minute
        {
            get { return (ls_MinuteSelector.DataSource.SelectedItem as TimeStr).Minute; }
        }
       
    }

    /// <summary>
    /// One item of the hour and minute wheels.
    /// </summary>
    public class TimeStr
    {
        /// <summary>
        /// Both values are fixed here, since the setters are private.
        /// </summary>
        public TimeStr(int hour, int minute)
        {
            Hour = hour;
            Minute = minute;
        }

        public int Hour { get; private set; }

        public int Minute { get; private set; }
    }


}
