/*
 * Draws two month grids, the chosen day's month and the next, and colours each day number by a
 * code from one array. A new navigation reads period, cycle and a yyyy-MM-dd date into fields.
 * InitResultData then gets one code per day from GetInitArray and places a TextBlock per day into
 * grid_First and grid_Second. The array covers both months back to back, so index 0 is the 1st of
 * the chosen month. GetInitArray reads dtTheDay, so the fields must be set before it runs.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;

namespace ECalendar.View.More
{
    public partial class PhysiologyResultView : PhoneApplicationPage
    {
        public PhysiologyResultView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd(this.GetType().ToString());
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart(this.GetType().ToString());
            // Only a fresh navigation parses the query and rebuilds the grids; other navigation
            // modes leave them as they are.
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                period = Convert.ToInt32(this.NavigationContext.QueryString["period"]);
                cycle = Convert.ToInt32(this.NavigationContext.QueryString["cycle"]);
                // The date arrives as yyyy-MM-dd, as PhysiologyView builds it, so parts 0, 1 and 2
                // are year, month and day; a missing key or a non-numeric part throws here.
                string[] dateString = this.NavigationContext.QueryString["date"].Split('-');
                dtTheDay = new DateTime(Convert.ToInt32(dateString[0]), Convert.ToInt32(dateString[1]), Convert.ToInt32(dateString[2]));
                InitResultData();
            }
        }

        #region Fields
        private int period;
        private int cycle;
        private DateTime dtTheDay;
        /// <summary>
        /// Holds a DayOfWeek name: with Sunday, weeks start on Sunday; with Monday, InitResultData
        /// shifts each first-day index left by one.
        /// </summary>
        private string firstDayOfWeek = DayOfWeek.Sunday.ToString();
        #endregion

        /// <summary>
        /// 塞月经结果数据
        /// </summary>
        private void InitResultData()
        {
            tb_FirstMonth.Text = dtTheDay.ToString("yyyy年MM月");
            tb_SecondMonth.Text = dtTheDay.AddMonths(1).ToString("yyyy年MM月");
            #region 当月数组
            // Built once and shared by both grids; the second grid reads past the first month's
            // day count.
            int[] periodArray = GetInitArray(period, cycle);
            grid_First.Children.Clear();
            int days = DateTime.DaysInMonth(dtTheDay.Year, dtTheDay.Month);
            // Column of the 1st in a Sunday-first week, 0 for Sunday to 6 for Saturday, which is
            // also the count of blank cells before it.
            int firstDayIndex = (int)new DateTime(dtTheDay.Year, dtTheDay.Month, 1).DayOfWeek;
            if (firstDayOfWeek == DayOfWeek.Monday.ToString())
            {
                // Monday-first weeks move each day left by one and wrap Sunday from -1 to 6; a
                // month starting on Wednesday goes from 3 to 2.
                firstDayIndex--;
                if (firstDayIndex < 0)
                {
                    firstDayIndex = 6;
                }
            }
            // This counts grid rows, which are weeks. For example, 31 days with
            // 5 leading blanks gives 36 cells, which is 5 full weeks plus 1 cell, so 6 rows.
            int rowCount = (days + firstDayIndex) / 7;
            if ((days + firstDayIndex) % 7 > 0)
            {
                rowCount++;
            }

            int position;
            for (int n = 0; n < rowCount; n++)
            {
                for (int j = 0; j < 7; j++)
                {
                    position = j + n * 7;
                    // Blank cells get no TextBlock. With 5 leading blanks, position 5 is day 1 and
                    // reads periodArray[0].
                    if (position >= firstDayIndex && position < days + firstDayIndex)
                    {
                        TextBlock item = new TextBlock()
                        {
                            Text = (position + 1 - firstDayIndex).ToString(),
                            FontSize = 22,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        // Code 1 uses the AnquanColor brush, 2 uses WeixianColor and 3 uses
                        // YuejingColor; any other value keeps the default foreground.
                        switch (periodArray[(position - firstDayIndex)])
                        {
                            case 1:
                                item.Foreground = Resources["AnquanColor"] as SolidColorBrush;
                                break;
                            case 2:
                                item.Foreground = Resources["WeixianColor"] as SolidColorBrush;
                                break;
                            case 3:
                                item.Foreground = Resources["YuejingColor"] as SolidColorBrush;
                                break;
                            default:
                                break;
                        }
                        Grid.SetRow(item, n);
                        Grid.SetColumn(item, j);
                        grid_First.Children.Add(item);
                    }
                }
            }
            #endregion
            #region 下月数组
            grid_Second.Children.Clear();
            days = DateTime.DaysInMonth(dtTheDay.AddMonths(1).Year, dtTheDay.AddMonths(1).Month);
            firstDayIndex = (int)new DateTime(dtTheDay.AddMonths(1).Year, dtTheDay.AddMonths(1).Month, 1).DayOfWeek;
            if (firstDayOfWeek == DayOfWeek.Monday.ToString())
            {
                firstDayIndex--;
                if (firstDayIndex < 0)
                {
                    firstDayIndex = 6;
                }
            }
            rowCount = (days + firstDayIndex) / 7;
            if ((days + firstDayIndex) % 7 > 0)
            {
                rowCount++;
            }

            for (int n = 0; n < rowCount; n++)
            {
                for (int j = 0; j < 7; j++)
                {
                    position = j + n * 7;
                    if (position >= firstDayIndex && position < days + firstDayIndex)
                    {
                        TextBlock item = new TextBlock()
                        {
                            Text = (position + 1 - firstDayIndex).ToString(),
                            FontSize = 22,
                            HorizontalAlignment = HorizontalAlignment.Center,
                            VerticalAlignment = VerticalAlignment.Center
                        };
                        // Next-month day d reads index DaysInMonth(chosen month) + d - 1, so after
                        // a 31-day month, day 1 reads index 31.
                        switch (periodArray[DateTime.DaysInMonth(dtTheDay.Year, dtTheDay.Month) + position - firstDayIndex])
                        {
                            case 1:
                                item.Foreground = Resources["AnquanColor"] as SolidColorBrush;
                                break;
                            case 2:
                                item.Foreground = Resources["WeixianColor"] as SolidColorBrush;
                                break;
                            case 3:
                                item.Foreground = Resources["YuejingColor"] as SolidColorBrush;
                                break;
                            default:
                                break;
                        }
                        Grid.SetRow(item, n);
                        Grid.SetColumn(item, j);
                        grid_Second.Children.Add(item);
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// 得到当月和下月的数组
        /// </summary>
        private int[] GetInitArray(int period, int cycle)
        {
            //合计生成天数
            int[] result = new int[DateTime.DaysInMonth(dtTheDay.Year, dtTheDay.Month) + DateTime.DaysInMonth(dtTheDay.AddMonths(1).Year, dtTheDay.AddMonths(1).Month)];
            // Every day starts as code 1; the loops below overwrite only days inside a predicted
            // window.
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = 1;
            }

            #region 添加往前推之前的日期
            for (int i = dtTheDay.Day - 2; i >= 0; i--)
            {
                // d = Day - i - 1 counts days back from the chosen day, so index Day-2 gives d =
                // 1. d from 10 to 19 gets 2, the forward rule's window moved back by one period.
                // Failing that, d from period-cycle+1 to period gets 3, which is the cycle-day run
                // that started period days earlier.
                if (((dtTheDay.Day - i - 1) > 9) && ((dtTheDay.Day - i - 1) <= 19))
                {
                    result[i] = 2;
                }
                else if (((dtTheDay.Day - i - 1) > period - cycle) && ((dtTheDay.Day - i - 1) <= period))
                {
                    result[i] = 3;
                }
            }
            #endregion
            #region 添加往后推之后的日期
            // k = i - Day + 1 is 0 at the chosen day. The branches are tried in order, so a day
            // that falls in a 3 window never becomes 2.
            for (int i = dtTheDay.Day - 1; i < result.Length; i++)
            {
                // Example with period 28, cycle 5 and the 10th chosen: k 0 to 4 marks the 10th to
                // the 14th as 3.
                if (((i - dtTheDay.Day + 1)) < cycle)//今天就是月经期
                {
                    result[i] = 3;
                }
                else if ((i - dtTheDay.Day + 1) >= period - 19 && (i - dtTheDay.Day + 1) < period - 9)
                {
                    // k in [period-19, period-9); with period 28 that is k 9 to 18, the 19th to
                    // the 28th.
                    result[i] = 2;
                }
                else if (((i - period - dtTheDay.Day + 1)) >= 0 && ((i - period - dtTheDay.Day + 1)) < cycle)
                {
                    // The same windows moved on by one period. With the same example, k 28 to 32
                    // is index 37 to 41, which after a 31-day month is the next month's 7th to
                    // 11th.
                    result[i] = 3;
                }
                else if ((i - period - dtTheDay.Day + 1) >= period - 19 && (i - period - dtTheDay.Day + 1) < period - 9)
                {
                    result[i] = 2;
                }
                else if (((i - 2 * period - dtTheDay.Day + 1)) >= 0 && ((i - 2 * period - dtTheDay.Day + 1)) < cycle)
                {
                    // A third run of 3 starts at k = 2*period, and nothing is marked after it.
                    result[i] = 3;
                }
            }
            #endregion
            return result;

        }

    }
}
