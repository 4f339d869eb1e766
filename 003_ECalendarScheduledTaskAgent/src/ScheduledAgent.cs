/*
 * A Windows Phone background agent that refreshes the app's live tiles: the main calendar tile,
 * plus any pinned weather tiles. OnInvoke picks one of two plans based on the agent's memory
 * limit. PlanA alternates between a calendar tile update and a weather refresh. PlanB moves a
 * persisted step counter forward by one step per run, so that each run does only one piece of tile
 * rendering. Progress and cached data live in AppCache rows keyed "LastUpdateTile",
 * "BackTaskLastStep", "PrepareTileData" and "WideTileWeather". Instance fields carry weather
 * results across asynchronous callbacks, and the branches finish by calling NotifyComplete,
 * usually inside a dispatcher callback.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using ECalendarClassLibrary.Service;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;
using System.Text.RegularExpressions;
using ECalendarClassLibrary.Model;

namespace ECalendarScheduledTaskAgent
{
    public class ScheduledAgent : ScheduledTaskAgent
    {
        /// <summary>
        /// Static and volatile so that the handler is subscribed at most once per process, even if
        /// the agent is constructed more than once.
        /// </summary>
        private static volatile bool _classInitialized;

        /// <remarks>
        /// ScheduledAgent 构造函数，初始化 UnhandledException 处理程序
        /// </remarks>
        public ScheduledAgent()
        {
            if (!_classInitialized)
            {
                _classInitialized = true;
                // 订阅托管异常处理程序
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    Application.Current.UnhandledException += ScheduledAgent_UnhandledException;
                });
            }
        }

        /// 只有在出现未处理的异常情况下才执行代码
        private void ScheduledAgent_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            if (System.Diagnostics.Debugger.IsAttached)
            {
                // 出现未处理的异常; 强行进入调试程序
                System.Diagnostics.Debugger.Break();
            }
        }
               
        /// <summary>
        /// 执行计划的任务
        /// </summary>
        /// <param name="task">
        /// 调用的任务
        /// </param>
        /// <remarks>
        /// 在调用时，必须调用此方法以执行计划代理程序所需的工作。
        /// 如果此功能不需要 BackgroundServiceAgent，则调用 NotifyComplete。
        /// </remarks>
        protected override void OnInvoke(ScheduledTask task)
        {
            // The threshold is 11 * 1024 * 1024 = 11,534,336 bytes. Devices at or above it run the
            // combined PlanA; lower limits run the step-by-step PlanB. PlanA receives
            // LastScheduledTime so it can detect a change of day.
            if (Microsoft.Phone.Info.DeviceStatus.ApplicationMemoryUsageLimit >= 11 * 1024 * 1024)
            {
                PlanA(task.LastScheduledTime);
            }
            else
            {
                PlanB();
            }            
        }

        /// <summary>
        /// tileIndex and tileList form a cursor over the pinned weather tiles, shared by the
        /// asynchronous recursion in UpdateWeatherTiles.
        /// </summary>
        int tileIndex;
        List<ShellTile> tileList;
        /// <summary>
        /// 计划A：活动磁贴更新
        /// </summary>
        private void PlanA(DateTime LastScheduledTime)
        {
            var dataContext = InstanceHelper.GetUserDataContext();
            // The "LastUpdateTile" row stores whether the last PlanA run did "calendar" or
            // "weather", which lets the next run alternate.
            var lastUpdateTilesItem = (from w in dataContext.AppCaches where (w.Key == "LastUpdateTile") select w).FirstOrDefault();
            if (lastUpdateTilesItem == null)
            {
                //如果不存在主磁贴记录键，则创建一个新键                
                lastUpdateTilesItem = new AppCache();
                lastUpdateTilesItem.Key = "LastUpdateTile";
                lastUpdateTilesItem.Value = "calendar";
                lastUpdateTilesItem.UpdateTime = DateTime.Now;
                dataContext.AppCaches.InsertOnSubmit(lastUpdateTilesItem);
                dataContext.SubmitChanges();

                //首次执行，更新主磁贴是日历
                UpdateCalendarTile();
            }
            else
            {
                // Calendar runs if weather ran last, or if the day-of-month differs from the last
                // scheduled run; otherwise weather runs. For example, a value of "calendar" on the
                // same day leads to weather, and the run after that goes back to calendar.
                if (lastUpdateTilesItem.Value.Equals("weather") || DateTime.Now.Day != LastScheduledTime.Day)
                {
                    lastUpdateTilesItem.Value = "calendar";
                    lastUpdateTilesItem.UpdateTime = DateTime.Now;
                    // The choice is saved before the tile work starts, so the next run alternates
                    // even if this update does not finish.
                    dataContext.SubmitChanges();
                    UpdateCalendarTile();
                }
                else
                {
                    lastUpdateTilesItem.Value = "weather";
                    lastUpdateTilesItem.UpdateTime = DateTime.Now;
                    dataContext.SubmitChanges();
                    PrepareWeatherString();
                }
            }
        }

        /// <summary>
        /// 更新主磁贴的快捷查看区
        /// </summary>
        private void UpdateCalendarTile()
        {
            var dataContext = InstanceHelper.GetUserDataContext();

            // Reuses the weather text cached by an earlier weather run. If there is none,
            // weatherStr keeps its current field value, which starts as empty.
            var tileItem = (from w in dataContext.AppCaches where (w.Key == "WideTileWeather") select w).FirstOrDefault();
            if (tileItem != null)
            {
                weatherStr = tileItem.Value;
            }

            // Rendering and NotifyComplete are queued together on the UI dispatcher, so the agent
            // is not ended before the tile update runs.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                var tileHelper = new TileHelper("calendar");
                tileHelper.UpdateMainTile(weatherStr);
                NotifyComplete();
            });
        }

        /// <summary>
        /// 计划B：逐磁贴更新
        /// </summary>
        private void PlanB()
        {
            var dataContext = InstanceHelper.GetUserDataContext();
            // "BackTaskLastStep" holds the number of the last completed step, and each run
            // performs the next one.
            var backTaskLastStepItem = (from w in dataContext.AppCaches where (w.Key == "BackTaskLastStep") select w).FirstOrDefault();
            if (backTaskLastStepItem == null)
            {//如果不存在后台代理完成步骤的记录

                //创建后台代理执行步骤记录
                backTaskLastStepItem = new AppCache();
                backTaskLastStepItem.Key = "BackTaskLastStep";
                // The new row has no Value yet; Step1 assigns "1" to it.
                dataContext.AppCaches.InsertOnSubmit(backTaskLastStepItem);
                Step1(backTaskLastStepItem);
            }
            else
            {
                // On targeted versions the cycle runs 1→2→3→4→5→1; on other versions it runs
                // 1→2→3→1. A null or unknown value restarts at Step1.
                switch (backTaskLastStepItem.Value)
                {
                    case "1"://完成了第一步,进行第二步
                        Step2(backTaskLastStepItem);
                        break;
                    case "2"://完成第二步，进行第三步
                        Step3(backTaskLastStepItem);
                        break;
                    case "3"://完成第三步,进行第四步
                        // Steps 4 and 5 render the wide tile faces, so they run only when
                        // IsTargetedVersion is true.
                        if (TileHelper.IsTargetedVersion)
                        {
                            Step4(backTaskLastStepItem);
                        }
                        else
                        {
                            Step1(backTaskLastStepItem);
                        }
                        break;
                    case "4"://完成第四步，进行第五步
                        Step5(backTaskLastStepItem);
                        break;
                    case "5"://以上都完成了，下一个后台代理要执行第一步了
                        Step1(backTaskLastStepItem);
                        break;
                    default:
                        Step1(backTaskLastStepItem);
                        break;
                }
            }
        }
        /// <summary>
        /// 第一步，生成磁贴信息，提交后台代理更新磁贴界面
        /// </summary>
        private void Step1(AppCache backTaskLastStepItem)
        {
            var dataContext = InstanceHelper.GetUserDataContext();
            TileHelper th = new TileHelper("calendar");
            DateTime targetDate;
            if (TileHelper.IsTargetedVersion)//如果是目标版本
            {
                // After 21:30 on targeted versions, the tile shows tomorrow's calendar.
                if (DateTime.Now.Hour > 21 || (DateTime.Now.Hour == 21 && DateTime.Now.Minute > 30))//超过21时30就显示明天的日历
                {
                    // Subtracting the current hour, minute and second from tomorrow gives the
                    // start of tomorrow. For example, 21:45:20.500 becomes 00:00:00.500 of the
                    // next day, because milliseconds are not removed.
                    targetDate = DateTime.Now.AddDays(1).AddHours(-DateTime.Now.Hour).AddMinutes(-DateTime.Now.Minute).AddSeconds(-DateTime.Now.Second);
                }
                else
                {
                    targetDate = DateTime.Now;//否则显示今天的日历
                }
            }
            else//如果是低配置版本
            {
                targetDate = DateTime.Now;//显示今天的日历
            }
            // PrepareMainTileData fills th.resultArray. The array is joined with "o|o" and
            // persisted so that Steps 2, 4 and 5 can rebuild it without recomputing.
            th.PrepareMainTileData(targetDate);
            var prepareTileDataItem = (from w in dataContext.AppCaches where (w.Key == "PrepareTileData") select w).FirstOrDefault();
            if (prepareTileDataItem == null)
            {
                prepareTileDataItem = new AppCache();
                prepareTileDataItem.Key = "PrepareTileData";
                prepareTileDataItem.Value = string.Join("o|o", th.resultArray);
                prepareTileDataItem.UpdateTime = System.DateTime.Now;
                dataContext.AppCaches.InsertOnSubmit(prepareTileDataItem);
            }
            else
            {
                prepareTileDataItem.Value = string.Join("o|o", th.resultArray);
                prepareTileDataItem.UpdateTime = System.DateTime.Now;
            }
            // The step is marked done and saved before rendering is queued, so the next run moves
            // on even if rendering does not complete.
            backTaskLastStepItem.Value = "1";
            backTaskLastStepItem.UpdateTime = System.DateTime.Now;
            dataContext.SubmitChanges();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // isMainClassical selects which rendering style is drawn for the back face.
                if (th.isMainClassical)
                {
                    th.GetMain_BackBackground_Medium_Classical();
                }
                else
                {
                    th.GetMain_BackBackground_Medium_ECalendar();
                }
                NotifyComplete();
            });
        }
        /// <summary>
        /// 第二步，生成磁贴信息，提交后台代理更新磁贴界面
        /// </summary>
        private void Step2(AppCache backTaskLastStepItem)
        {
            var dataContext = InstanceHelper.GetUserDataContext();
            var prepareTileDataItem = (from w in dataContext.AppCaches where (w.Key == "PrepareTileData") select w).FirstOrDefault();
            // If the cached tile data is missing, the run falls back to Step1, which regenerates
            // the data and restarts the cycle.
            if (prepareTileDataItem == null)
            {
                Step1(backTaskLastStepItem);
            }
            else
            {
                backTaskLastStepItem.Value = "2";
                backTaskLastStepItem.UpdateTime = System.DateTime.Now;
                dataContext.SubmitChanges();

                TileHelper th = new TileHelper("calendar");
                if (TileHelper.IsTargetedVersion)//如果是目标版本
                {
                    // This step rolls over to tomorrow after 22:30, whereas Step1 uses 21:30.
                    if (System.DateTime.Now.Hour > 22 || (System.DateTime.Now.Hour == 22 && System.DateTime.Now.Minute > 30))//超过22时30就显示明天的日历
                    {
                        th.currentDate = DateTime.Now.AddDays(1).AddHours(-DateTime.Now.Hour).AddMinutes(-DateTime.Now.Minute).AddSeconds(-DateTime.Now.Second);
                    }
                    else
                    {
                        th.currentDate = System.DateTime.Now;//否则显示今天的日历
                    }

                }
                else//如果是低配置版本
                {
                    th.currentDate = System.DateTime.Now;//显示今天的日历
                }

                // Reverses the "o|o" join; the pipe is escaped because it is a regex alternation
                // character. IgnoreCase means "O|O" would also split.
                th.resultArray = Regex.Split(prepareTileDataItem.Value, "o\\|o", RegexOptions.IgnoreCase);
                // Element 10 holds the style flag as text such as "True" or "False".
                // Convert.ToBoolean throws on other text, and indexing throws if there are fewer
                // than 11 elements.
                bool style = Convert.ToBoolean(th.resultArray[10]);
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    if (style)
                    {
                        th.GetMain_Background_Medium_Classical();

                    }
                    else
                    {
                        th.GetMain_Background_Medium_ECalendar();
                    }
                    // Non-targeted versions never reach Steps 4 and 5, so the main tile is pushed
                    // here.
                    if (!TileHelper.IsTargetedVersion)//如果是7.0/7.1更新主磁贴
                    {
                        th.UpdateMainTileUnder78();
                    }
                    NotifyComplete();
                });
            }
        }
        /// <summary>
        /// 第三步，后台获取天气数据
        /// </summary>
        private void Step3(AppCache backTaskLastStepItem)
        {
            var dataContext = InstanceHelper.GetUserDataContext();
            var prepareTileDataItem = (from w in dataContext.AppCaches where (w.Key == "PrepareTileData") select w).FirstOrDefault();
            if (prepareTileDataItem == null)
            {
                Step1(backTaskLastStepItem);
            }
            else
            {
                backTaskLastStepItem.Value = "3";
                backTaskLastStepItem.UpdateTime = System.DateTime.Now;
                dataContext.SubmitChanges();
                // Step3 only fetches weather. The run completes through the PrepareWeatherString →
                // SotreWeatherStr chain.
                PrepareWeatherString();
            }
        }
        /// <summary>
        /// 第四步，生成磁贴信息，提交后台代理更新磁贴界面
        /// </summary>
        private void Step4(AppCache backTaskLastStepItem)
        {
            var dataContext = InstanceHelper.GetUserDataContext();
            var prepareTileDataItem = (from w in dataContext.AppCaches where (w.Key == "PrepareTileData") select w).FirstOrDefault();
            if (prepareTileDataItem == null)
            {
                Step1(backTaskLastStepItem);
            }
            else
            {
                TileHelper th = new TileHelper("calendar");
                // Only 23:31 to 23:59 roll over to tomorrow in this step.
                if (DateTime.Now.Hour == 23 && DateTime.Now.Minute > 30)//超过23时30就显示明天的日历
                {
                    th.currentDate = DateTime.Now.AddDays(1).AddHours(-DateTime.Now.Hour).AddMinutes(-DateTime.Now.Minute).AddSeconds(-DateTime.Now.Second);
                }
                else
                {
                    th.currentDate = System.DateTime.Now;//否则显示今天的日历
                }
                th.resultArray = Regex.Split(prepareTileDataItem.Value, "o\\|o", RegexOptions.IgnoreCase);

                backTaskLastStepItem.Value = "4";
                backTaskLastStepItem.UpdateTime = System.DateTime.Now;
                dataContext.SubmitChanges();

                //获取天气窄磁贴字符串
                var tileItem = (from w in dataContext.AppCaches where (w.Key == "WideTileWeather") select w).FirstOrDefault();
                // Reads the weather text cached by Step3 so the wide face can show it. If there is
                // none, the field value is used.
                if (tileItem != null)
                {
                    weatherStr = tileItem.Value;
                }

                // Only the wide front face is rendered here; the tile itself is pushed in Step5.
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    th.GetMain_Background_Wide_ECalendar(weatherStr);
                    NotifyComplete();
                });
            }
        }
        /// <summary>
        /// 第五步,生成磁贴信息，提交后台代理更新磁贴界面
        /// </summary>
        private void Step5(AppCache backTaskLastStepItem)
        {
            var dataContext = InstanceHelper.GetUserDataContext();
            var prepareTileDataItem = (from w in dataContext.AppCaches where (w.Key == "PrepareTileData") select w).FirstOrDefault();
            if (prepareTileDataItem == null)
            {
                Step1(backTaskLastStepItem);
            }
            else
            {
                backTaskLastStepItem.Value = "5";
                backTaskLastStepItem.UpdateTime = System.DateTime.Now;
                dataContext.SubmitChanges();
                TileHelper th = new TileHelper("calendar");
                // Rebuilds the data array from the cache. currentDate is not set in this step.
                th.resultArray = Regex.Split(prepareTileDataItem.Value, "o\\|o", RegexOptions.IgnoreCase);
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    // Renders the wide back face and then pushes the whole main tile, which is
                    // where targeted versions update it.
                    th.GetMain_BackBackground_Wide_ECalendar();
                    th.UpdateMainTileBeyond78();
                    NotifyComplete();
                });
            }
        }

        /// <summary>
        /// weatherStr is shared by PrepareWeatherString, its callback, SotreWeatherStr,
        /// UpdateCalendarTile and Step4.
        /// </summary>
        string weatherStr = "";
        /// <summary>
        /// defaultCityKey identifies the city already fetched, so UpdateWeatherTiles can reuse
        /// defaultVM instead of requesting that city again.
        /// </summary>
        string defaultCityKey = "";
        HttpService hs;
        TileHelper tileHelper_weather;
        WeatherViewModel defaultVM;
        /// <summary>
        /// 准备天气窄磁贴字符串
        /// </summary>
        private void PrepareWeatherString()
        {
            // Weather is fetched only on targeted versions that have a "CurrentCity" setting.
            // Otherwise SotreWeatherStr runs directly; with an empty weatherStr and a null
            // defaultVM it simply calls NotifyComplete.
            if (TileHelper.IsTargetedVersion && System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings.Contains("CurrentCity"))
            {

                string[] currentCity = System.IO.IsolatedStorage.IsolatedStorageSettings.ApplicationSettings["CurrentCity"] as string[];
                // The setting is expected to be a two-element string array, and element 0 is used
                // as the city key.
                if (currentCity != null && currentCity.Length == 2)
                {
                    defaultCityKey = currentCity[0];

                    // hs is created lazily and reused for every request made during this run.
                    if (hs == null)
                    {
                        hs = new HttpService(false);
                    }
                    try
                    {
                        // The callback calls SotreWeatherStr whether or not the request succeeded.
                        // On failure, weatherStr and defaultVM keep their earlier values.
                        hs.RequestWeather((e) =>
                        {
                            if (e.IsSuccess && !string.IsNullOrEmpty(e.Message))
                            {
                                defaultVM = new XMLParser().ParserWeatherXMLForTile(e.Message);
                                weatherStr = Tools.GetWeatherInfo(defaultVM);
                            }
                            SotreWeatherStr();
                        }, currentCity[0]);
                    }
                    catch
                    {
                        // An exception thrown while starting the request still leads to
                        // SotreWeatherStr, so the agent reaches NotifyComplete.
                        SotreWeatherStr();
                    }

                }
                else
                {
                    SotreWeatherStr();
                }
            }
            else
            {
                SotreWeatherStr();
            }
        }

        /// <summary>
        /// 存储窄磁贴字符串
        /// </summary>
        private void SotreWeatherStr()
        {
            // An empty string is not stored, so a blank result never overwrites previously cached
            // weather text.
            if (!string.IsNullOrEmpty(weatherStr))
            {
                var dataContext = InstanceHelper.GetUserDataContext();
                var tileItem = (from w in dataContext.AppCaches where (w.Key == "WideTileWeather") select w).FirstOrDefault();
                if (tileItem == null)
                {
                    //如果不存在窄磁贴记录键，创建一个新键                                
                    tileItem = new AppCache();
                    tileItem.Key = "WideTileWeather";
                    tileItem.Value = weatherStr;
                    tileItem.UpdateTime = System.DateTime.Now;
                    dataContext.AppCaches.InsertOnSubmit(tileItem);
                }
                else
                {
                    tileItem.Value = weatherStr;
                    tileItem.UpdateTime = System.DateTime.Now;
                }
                dataContext.SubmitChanges();
            }

            //获取活动的天气磁贴
            if (defaultVM != null)
            {
                // Selects tiles whose NavigationUri contains "Weather" and snapshots them into a
                // list, so that indexes stay stable across the asynchronous steps.
                tileList = ShellTile.ActiveTiles.Where(w => w.NavigationUri.ToString().Contains("Weather")).ToList();
                tileIndex = 0;
                UpdateWeatherTiles();
            }
            else
            {
                // Without parsed weather data, no weather tiles are updated.
                NotifyComplete();
            }
        }
        /// <summary>
        /// 更新天气磁贴
        /// </summary>
        private void UpdateWeatherTiles()
        {
            // Each tile update increments tileIndex and then calls this method again. When the
            // index reaches Count, the run ends with NotifyComplete, which happens immediately if
            // there are no tiles.
            if (tileIndex < tileList.Count)
            {
                if (hs == null)
                {
                    hs = new HttpService(false);
                }
                // The city key is the first run of digits in the tile's URI. For example, a URI
                // whose first digits are 12345 yields the key "12345".
                string cityKey = Regex.Match(tileList[tileIndex].NavigationUri.ToString(), @"[0-9]+").Value;
                // A tile for the default city reuses defaultVM without a second request.
                if (cityKey.Equals(defaultCityKey))
                {
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        if (tileHelper_weather == null)
                        {
                            tileHelper_weather = new TileHelper("weather");
                        }
                        tileHelper_weather.UpdateWeatherTile(tileList[tileIndex], defaultVM);
                        tileIndex++;
                        UpdateWeatherTiles();
                    });
                }
                else
                {
                    // Other cities are fetched one at a time. A failed or unparsable response ends
                    // the run with NotifyComplete, and the remaining tiles are not updated.
                    hs.RequestWeather((e) =>
                    {
                        if (e.IsSuccess && !string.IsNullOrEmpty(e.Message))
                        {

                            var model = new XMLParser().ParserWeatherXMLForTile(e.Message);
                            if (model != null)
                            {
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    if (tileHelper_weather == null)
                                    {
                                        tileHelper_weather = new TileHelper("weather");
                                    }
                                    // tileIndex is incremented only after the update, so inside
                                    // this callback it still refers to the tile that was
                                    // requested.
                                    tileHelper_weather.UpdateWeatherTile(tileList[tileIndex], model);
                                    tileIndex++;
                                    UpdateWeatherTiles();
                                });
                            }
                            else
                            {
                                NotifyComplete();
                            }
                        }
                        else
                        {
                            NotifyComplete();
                        }
                    }, cityKey);
                }

            }
            else
            {
                NotifyComplete();
            }
        }
    }
}
