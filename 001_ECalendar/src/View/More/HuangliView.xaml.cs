/*
 * Shows one day's almanac: the Gregorian date and weekday, the lunar month and day, the cyclical
 * year, month and day with zodiac animal, five elements and lunar mansion, the yi/ji entries from
 * a database table, and the clash, taishen, pengzu and zhushen texts. A date from the query
 * string, the date picker, a swipe or a double tap becomes currentDate, and Init redraws
 * everything from it. Before a swipe or double tap, Init_Hide copies the visible texts into the
 * _hide controls, so the storyboard can show the old day and the new day together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using ECalendar.Common;
using ECalendarClassLibrary;

namespace ECalendar.View.More
{
    public partial class HuangliView : PhoneApplicationPage
    {
        /// <summary>
        /// 当前时间
        /// </summary>
        DateTime currentDate = DateTime.Now;
        /// <summary>
        /// Date picker used by Grid_Tap; its ValueChanged handler is attached once, in the
        /// constructor.
        /// </summary>
        DateButton dbutton = new DateButton();

        /// <summary>
        /// Database context read by Init to find the day's yi/ji row.
        /// </summary>
        ECalendarClassLibrary.Model.FenbedorDataContext context = ECalendarClassLibrary.Helper.InstanceHelper.GetFenbedorDataContext();

        public HuangliView()
        {
            InitializeComponent();
            dbutton.ValueChanged += new EventHandler<CalendarDateValueChangedEventArgs>(dbutton_ValueChanged);
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.More.HuangliView");
            // The date changes only when all three keys are present. Otherwise the page keeps
            // currentDate, which is the time the page was created or the last day shown.
            // Non-numeric values make Convert.ToInt32 throw, and an impossible day makes new
            // DateTime throw.
            System.Collections.Generic.IDictionary<string, string> dirQueryString = NavigationContext.QueryString;
            if (dirQueryString.ContainsKey("day") && dirQueryString.ContainsKey("month") && dirQueryString.ContainsKey("year"))
            {
                int day = Convert.ToInt32(dirQueryString["day"]);
                int month = Convert.ToInt32(dirQueryString["month"]);
                int year = Convert.ToInt32(dirQueryString["year"]);
                currentDate = new DateTime(year, month, day);
            }
            Init();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.More.HuangliView");
        }

        /// <summary>
        /// 初始化界面数据
        /// </summary>
        private void Init()
        {
            #region 载入公历
            txt_top_yearAndMonth.Text = currentDate.ToString("yyyy年MM月dd日");
            int year = currentDate.Year;
            int month = currentDate.Month;
            int day = currentDate.Day;
            // DayOfWeek counts from Sunday as 0, so the weekday name table is read in that order.
            txt_week.Text = ECalendarClassLibrary.Helper.ConstBase.WEEKDAYSINCH[(int)currentDate.DayOfWeek];
            #endregion

            #region 载入农历
            EtouchFun.CnNongLiManager cnl = new EtouchFun.CnNongLiManager();

            // The array is read by position: 0 goes to the animal, 1 is the lunar month, 2 the
            // lunar day, 3 to 5 the cyclical year, month and day, and 6 is the leap-month flag.
            int[] ltoday = cnl.calGongliToNongli(year, month, day);
            string lm = "";
            if (ltoday[6] == 1)//闰月
            {
                // Month and day tables are zero-based while the values from the array are 1-based,
                // hence the -1.
                lm = "闰" + EtouchFun.CnNongLiManager.lunarMonth[ltoday[1] - 1];
            }
            else
            {
                lm = EtouchFun.CnNongLiManager.lunarMonth[ltoday[1] - 1];
            }
                         
            int gzday = ltoday[5];

            int gzmonth = ltoday[4];
            int gzyear = ltoday[3];

            txt_month.Text = lm;
            txt_day.Text = EtouchFun.CnNongLiManager.lunarDate[ltoday[2] - 1];
            txt_nyear.Text = cnl.cyclicalm(gzyear)+cnl.AnimalsYear(ltoday[0]) + "年";
            txt_nmonth.Text = cnl.cyclicalm(gzmonth) + "月" + cnl.cyclicalm(gzday) + "日";
            txt_wuxing.Text = EtouchFun.HuangLiManager.getWuxing(gzmonth, gzday);
            txt_xingxiu.Text = EtouchFun.HuangLiManager.getXingXiu(gzday);
            #endregion

            #region 宜忌
            // Picks the almanac row for this day within its month. C#'s % keeps the sign, so 12 is
            // added before the last % to keep jx within 0..11.
            int jx = ((gzday - (gzmonth - 2) % 12) % 12 + 12) % 12;

            // Example for jx: gzmonth 2 and gzday 13 give ((13 - 0) % 12 + 12) % 12 = 1. The row
            // is matched on jx and gzday % 60. FirstOrDefault gives null when no row matches, and
            // the texts then stay empty.
            ECalendarClassLibrary.Model.FenbedorHuangli fenbedorHuangli = context.FenbedorHuanglis.Where(w => w.jx == jx && w.gz == gzday % 60).FirstOrDefault();
            string yijiyi = "";
            string yijiji = "";
            if (fenbedorHuangli != null)
            {
                yijiji = fenbedorHuangli.ji;
                yijiyi = fenbedorHuangli.yi;

            }
            // An empty value or a single space counts as missing and shows a placeholder text.
            if (string.IsNullOrEmpty(yijiji) || yijiji == " ")
            {
                yijiji = "暂无数据";
            }
            if (string.IsNullOrEmpty(yijiyi) || yijiyi == " ")
            {
                yijiyi = "暂无数据";
            }
            txt_ji.Text = yijiji;
            txt_yi.Text = yijiyi;
            #endregion

            #region 胎神、冲煞、星宿、方位、彭祖

            txt_chong.Text = EtouchFun.HuangLiManager.getChong(gzday);
            txt_taishen.Text = EtouchFun.HuangLiManager.getMeiritaishen(gzday);
            txt_pengzu.Text = EtouchFun.HuangLiManager.getPengzubaiji(gzday);

            
          
            txt_zhushen.Text = EtouchFun.HuangLiManager.getZhuShenFangWei(gzday);
             
            #endregion
        }

        /// <summary>
        /// Must run before Init, because Init overwrites the visible controls these values come
        /// from.
        /// </summary>
        private void Init_Hide()
        {
            txt_week_hide.Text = txt_week.Text;
            txt_day_hide.Text = txt_day.Text ;
            txt_month_hide.Text = txt_month.Text ;
            txt_nyear_hide.Text =txt_nyear.Text;
            txt_nmonth_hide.Text =txt_nmonth.Text;
            txt_wuxing_hide.Text = txt_wuxing.Text ;
            txt_xingxiu_hide.Text = txt_xingxiu.Text;

            txt_ji_hide.Text = txt_ji.Text;
            txt_yi_hide.Text = txt_yi.Text;

            txt_chong_hide.Text = txt_chong.Text;
            txt_taishen_hide.Text = txt_taishen.Text;

            txt_pengzu_hide.Text = txt_pengzu.Text;
            txt_zhushen_hide.Text = txt_zhushen.Text;
        }
        #region 向前\后一天切换
        private void ShowPreDay()
        {
            //显示第二个，将新的信息赋值给第二个的控件
            Init_Hide();
            //第一个往前走一个
            currentDate = currentDate.AddDays(-1);
            // Before 1901 wraps to 2070-12-31, the last day of the 1901–2070 range the forward
            // wrap uses.
            if (currentDate.Year < 1901)
            {
                // The backward wrap from 1901-01-01 lands here, so swiping never leaves the
                // 1901–2070 range.
                currentDate = new DateTime(2070, 12, 31);
            }
            Init();
            // Started only after both the hidden and the visible controls hold their texts.
            ShowPreDayStory.Begin();
        }
        private void ShowNextDay()
        {
            //显示第二个，将新的信息赋值给第二个的控件
            Init_Hide();
            currentDate = currentDate.AddDays(1);
            if (currentDate.Year > 2070)
            {
                // Moving past 2070-12-31 wraps to the first day of the range.
                currentDate = new DateTime(1901, 1, 1);
            }
            Init();
            ShowNextDayStory.Begin();
        }
        #endregion


        #region 点击标题时间转换
        /// <summary>
        /// 时间切换
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void dbutton_ValueChanged(object sender, CalendarDateValueChangedEventArgs e)
        {
            // The date picker redraws without Init_Hide or a storyboard, so the change shows at
            // once.
            currentDate = e.NewDate.DateTime;
            Init();
        }
        #endregion

        #region 手势事件
        private void GestureListener_DragCompleted(object sender, DragCompletedGestureEventArgs e)
        {
            // Goes back one day whatever the direction of the drag.
            ShowPreDay();
        }

        private void Grid_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            // The swipe needs more than 50 units sideways. For example, +80 goes back a day, -80
            // goes forward a day, and 30 does nothing.
            if (e.TotalManipulation.Translation.X > 50 || e.TotalManipulation.Translation.X < -50)
            {
                if (e.TotalManipulation.Translation.X > 50)//向前一天
                {
                    ShowPreDay();
                }
                else//往后一天
                {
                    ShowNextDay();
                }
            }
        }

        private void Grid_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Puts the shown day into a new picker item so the picker opens on it.
            CalendarDateItem item = new CalendarDateItem(false);
            item.DateTime = currentDate;
            dbutton.CalendarDate = item;
            dbutton.OpenPage();
        }

        private void Grid_DoubleTap_1(object sender, System.Windows.Input.GestureEventArgs e)
        {
            //回到今天
            DateTime oldDate = currentDate;
            // Both sides drop the time of day, so a page already showing today does nothing.
            currentDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
            if (oldDate.Date != currentDate)
            {
                Init_Hide();
                Init();
                // Today is earlier than the shown day here, so the backward storyboard plays;
                // otherwise the forward one plays.
                if (oldDate > currentDate)
                {
                    ShowPreDayStory.Begin();
                }
                else
                {
                    ShowNextDayStory.Begin();
                }
            }
        }
        #endregion
    }
}
