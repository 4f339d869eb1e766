using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace ECalendar.Common
{
    /// <summary>
    /// Shows CalendarDate and changes it through CalendarPickerPage. The frame is taken from
    /// Application.Current.RootVisual, so OpenPage also works on a button that no page holds.
    /// </summary>
    public partial class DateButton : Button
    {
        private static readonly Uri pickerPageUri = new Uri("/Common/CalendarPickerPage.xaml", UriKind.Relative);
        private CalendarDateItem _calendarDate;
        private PhoneApplicationFrame _frame;
        private object _frameContentWhenOpened;

        /// <summary>
        /// Raised when the picker comes back with a date (Done or Today), not on Cancel or Back.
        /// </summary>
        public event EventHandler<CalendarDateValueChangedEventArgs> ValueChanged;

        public DateButton()
        {
            InitializeComponent();
            CalendarDate = new CalendarDateItem(false);
        }

        /// <summary>
        /// Setting a new item also shows its ValueString; changing the item's DateTime does not, so
        /// callers then set Content themselves.
        /// </summary>
        public CalendarDateItem CalendarDate
        {
            get { return _calendarDate; }
            set
            {
                _calendarDate = value;
                Content = value.ValueString;
            }
        }

        /// <summary>
        /// Hides the picker's day wheel, to pick a month.
        /// </summary>
        public bool HideDay { get; set; }

        protected override void OnClick()
        {
            base.OnClick();
            OpenPage();
        }

        public void OpenPage()
        {
            _frame = Application.Current.RootVisual as PhoneApplicationFrame;
            if (_frame == null)
            {
                return;
            }
            _frameContentWhenOpened = _frame.Content;
            PhoneApplicationService.Current.State[CalendarPickerPage.stateKey2] = CalendarDate;
            PhoneApplicationService.Current.State[CalendarPickerPage.stateHideDay] = HideDay;
            // The Back key leaves the picker without writing a result, so an earlier one is cleared.
            PhoneApplicationService.Current.State[CalendarPickerPage.stateKey] = null;
            _frame.Navigated += OnFrameNavigated;
            _frame.Navigate(pickerPageUri);
        }

        private void OnFrameNavigated(object sender, NavigationEventArgs e)
        {
            // The first call is the picker page itself; the result is read on the way back.
            if (e.Content != _frameContentWhenOpened)
            {
                return;
            }
            _frame.Navigated -= OnFrameNavigated;
            _frame = null;
            _frameContentWhenOpened = null;

            CalendarDateItem newDate = PhoneApplicationService.Current.State[CalendarPickerPage.stateKey] as CalendarDateItem;
            PhoneApplicationService.Current.State[CalendarPickerPage.stateKey] = null;
            if (newDate != null)
            {
                CalendarDateItem oldDate = CalendarDate;
                CalendarDate = newDate;
                EventHandler<CalendarDateValueChangedEventArgs> handler = ValueChanged;
                if (handler != null)
                {
                    handler(this, new CalendarDateValueChangedEventArgs(oldDate, newDate));
                }
            }
        }
    }
}
