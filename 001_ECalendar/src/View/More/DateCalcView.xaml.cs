using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using ECalendar.Common;

namespace ECalendar.View.More
{
    public partial class DateCalcView : PhoneApplicationPage
    {
        public DateCalcView()
        {
            InitializeComponent();
            // Empty at start. TS_Checked and TS_Unchecked write the direction text to txt_content,
            // not to this switch.
            ts_Direction.Content = "";
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.More.DateCalcView");
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.More.DateCalcView");
        }

        /// <summary>
        /// 日期查询
        /// </summary>
        private void DateDuring()
        {
            // Whole days between the two dates, the time of day dropped on both sides. For example,
            // the 1st to the 3rd gives 2 days, and the 3rd to the 1st gives -2.
            TimeSpan ts = date_End.CalendarDate.DateTime.Date - date_Start.CalendarDate.DateTime.Date;
            tb_Result.Text = ts.Days.ToString();
            if (txt_Result.Visibility == Visibility.Collapsed)
            {
                txt_Result.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// 日期推算
        /// </summary>
        private void DateCalc()
        {
            // Text that is not a whole number, or too large for an int, asks for the count again.
            int iday;
            if (string.IsNullOrEmpty(ptb_Day.Text) || !int.TryParse(ptb_Day.Text, out iday))
            {
                NotificationHelper notification = new NotificationHelper();
                notification.CreateToast("请输入推算天数！", "");
                return;
            }

            DateTime dtime;
            // IsChecked is a bool?, so a null state takes the backward branch. The lunar tables
            // cover 1901 to 2070, about 62,000 days; a longer count leaves them either way (and
            // could pass the limits of DateTime), so it is kept at MinValue and refused below.
            if (Math.Abs((long)iday) > 62500)
            {
                dtime = DateTime.MinValue;
            }
            else if (ts_Direction.IsChecked == true)//向后
            {
                dtime = date_Calc.CalendarDate.DateTime.AddDays(iday);
            }
            else
            {
                dtime = date_Calc.CalendarDate.DateTime.AddDays(iday * -1);
            }
            if (dtime.Year < 1901 || dtime.Year > 2070)
            {
                NotificationHelper notification = new NotificationHelper();
                notification.CreateToast("推算结果超出1901年至2070年！", "");
                return;
            }
            // true makes ValueString the lunar form. The flag is turned off afterwards only so
            // DayStr reads as a solar weekday.
            CalendarDateItem cdi = new CalendarDateItem(true);
            cdi.DateTime = dtime;
            tb_Nong.Text = cdi.ValueString;
            cdi.isNongli = false;
            tb_Gong.Text = dtime.ToString("yyyy年MM月dd日");
            tb_Week.Text = cdi.DayStr;
            cdi = null;
            if (sp_Result.Visibility == Visibility.Collapsed)
            {
                sp_Result.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// 日期转换
        /// </summary>
        private void DateTrans()
        {
            // Switch on means the result is shown as a lunar date.
            CalendarDateItem cdi = new CalendarDateItem(ts_GongNong.IsChecked == true);
            cdi.DateTime = date_Tran.CalendarDate.DateTime;
            tb_GongNong.Text = cdi.ValueString;
            tb_WeekTrans.Text = date_Tran.CalendarDate.DayStr;
            if (sp_ResultTrans.Visibility == Visibility.Collapsed)
            {
                sp_ResultTrans.Visibility = System.Windows.Visibility.Visible;
            }
        }


        /// <summary>
        /// 向前、向后时间事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TS_Checked(object sender, RoutedEventArgs e)
        {
            // Pivot item 1 is date offset and item 2 is solar–lunar conversion. The same switch
            // handlers serve both.
            if (pivot_Date.SelectedIndex == 1)
            {
                txt_content.Text = "向后";
            }
            else if (pivot_Date.SelectedIndex == 2)
            {
                ts_GongNong.Content = "公历转农历";
                // Redraws the picker's caption so its calendar matches the new direction.
                date_Tran.CalendarDate.isNongli = false;
                date_Tran.Content = date_Tran.CalendarDate.ValueString;
            }
        }

        private void TS_Unchecked(object sender, RoutedEventArgs e)
        {
            if (pivot_Date.SelectedIndex == 1)
            {
                txt_content.Text = "向前";
            }
            else if (pivot_Date.SelectedIndex == 2)
            {
                ts_GongNong.Content = "农历转公历";
                date_Tran.CalendarDate.isNongli = true;
                date_Tran.Content = date_Tran.CalendarDate.ValueString;
            }
        }
        /// <summary>
        /// 查询日期结果
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AppBarQuery_Click(object sender, EventArgs e)
        {
            switch (pivot_Date.SelectedIndex)
            {
                case 0://日期查询
                    DateDuring();
                    break;
                case 1://日期推算
                    // Takes focus away from the day box first, so its typed text is committed and
                    // the soft keyboard closes before the text is read.
                    this.Focus();
                    DateCalc();
                    break;
                case 2://日期转换
                    DateTrans();
                    break;
            }
        }
        /// <summary>
        /// 在日期选择时，改变转换的开关方向
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void date_Tran_ValueChanged(object sender, CalendarDateValueChangedEventArgs e)
        {
            // Keeps the direction switch opposite to the picker's calendar, so the conversion
            // always goes from the picked calendar to the other one. Setting IsChecked here fires
            // TS_Checked or TS_Unchecked.
            if (ts_GongNong.IsChecked == true && e.NewDate.isNongli)
            {
                ts_GongNong.IsChecked = false;
            }
            else if (ts_GongNong.IsChecked == false && e.NewDate.isNongli == false)
            {
                ts_GongNong.IsChecked = true;
            }
        }

    }
}
