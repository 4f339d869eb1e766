/*
 * Lets the user configure three kinds of live tiles (main, weather and note) and keeps each tile's
 * choices in an AppCache row as an "enabled_style" string. On a fresh navigation the page reads
 * those rows into its toggle switches and style pickers, inserting default rows when they are
 * missing. On leaving, it writes the current control state back. The style pickers only swap
 * preview grids. The apply button builds a TileHelper from the controls and updates the tiles that
 * belong to the pivot page currently shown, then shows a toast.
 */
using ECalendar.Common;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace ECalendar.View.More
{
    public partial class TileView : PhoneApplicationPage
    {
        /// <summary>
        /// Shared data context used for loading and saving the settings rows, and passed to the
        /// TileHelper update methods for weather and note tiles.
        /// </summary>
        private ECalendarClassLibrary.Model.UserDataContext udContext = InstanceHelper.GetUserDataContext();
        /// <summary>
        /// Rebuilt on every apply from the controls' state at that moment.
        /// </summary>
        private TileHelper tileHelper;
        /// <summary>
        /// Created on first use by ToastNotification and reused afterwards.
        /// </summary>
        private NotificationHelper nh;

        public TileView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Settings are read only on a New navigation, so coming back to the page keeps the
            // controls as the user left them instead of rereading storage.
            if ((e.NavigationMode == NavigationMode.New))
            {
                InitTileSettings();
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            SaveTileSettings();
        }

        private void InitTileSettings()
        {
            // The value has the form "X_Y": X is "1" when the tile is enabled, and Y "1" selects
            // style index 0. For example, "1_2" turns the toggle on and selects index 1, because
            // any Y other than "1" maps to index 1.
            var ac = udContext.AppCaches.FirstOrDefault(a => a.Key == "MainTileSettings");
            if (ac != null)
            {
                var settings = ac.Value.Split('_');
                ts_liveTile_main.IsChecked = settings[0].Equals("1") ? true : false;
                lp_style_main.SelectedIndex = settings[1].Equals("1") ? 0 : 1;
            }
            else
            {
                // When the row is missing, the default "1_1" is stored but the controls are not
                // changed, so they keep whatever state the XAML gives them.
                udContext.AppCaches.InsertOnSubmit(new ECalendarClassLibrary.Model.AppCache
                {
                    Key = "MainTileSettings",
                    Value = "1_1",
                    UpdateTime = DateTime.Now
                });
                udContext.SubmitChanges();
            }
            var ac2 = udContext.AppCaches.FirstOrDefault(a => a.Key == "WeatherTileSettings");
            if (ac2 != null)
            {
                var settings = ac2.Value.Split('_');
                ts_liveTile_weather.IsChecked = settings[0].Equals("1") ? true : false;
                lp_style_weather.SelectedIndex = settings[1].Equals("1") ? 0 : 1;
            }
            else
            {
                udContext.AppCaches.InsertOnSubmit(new ECalendarClassLibrary.Model.AppCache
                {
                    Key = "WeatherTileSettings",
                    Value = "1_1",
                    UpdateTime = DateTime.Now
                });
                udContext.SubmitChanges();
            }
            var ac3 = udContext.AppCaches.FirstOrDefault(a => a.Key == "NoteTileSettings");
            if (ac3 != null)
            {
                var settings = ac3.Value.Split('_');
                // The note tile has no on/off toggle, so only the second field is read; the first
                // field is ignored.
                lp_style_note.SelectedIndex = settings[1].Equals("1") ? 0 : 1;
            }
            else
            {
                // The note default starts with "0" because the note tile has no toggle to store.
                udContext.AppCaches.InsertOnSubmit(new ECalendarClassLibrary.Model.AppCache
                {
                    Key = "NoteTileSettings",
                    Value = "0_1",
                    UpdateTime = DateTime.Now
                });
                udContext.SubmitChanges();
            }
        }
        private void SaveTileSettings()
        {
            // Each tile is upserted the same way: the toggle gives "1_" or "0_", and style index 0
            // gives "1" while any other index gives "2". For example, toggle off with index 1
            // gives "0_2".
            StringBuilder sb = new StringBuilder();
            sb.Append(ts_liveTile_main.IsChecked == true ? "1_" : "0_");
            sb.Append(lp_style_main.SelectedIndex == 0 ? "1" : "2");
            var ac = udContext.AppCaches.FirstOrDefault(a => a.Key == "MainTileSettings");
            if (ac == null)
            {
                ac = new ECalendarClassLibrary.Model.AppCache
                {
                    Key = "MainTileSettings",
                    Value = sb.ToString(),
                    UpdateTime = DateTime.Now
                };
                udContext.AppCaches.InsertOnSubmit(ac);
            }
            else
            {
                ac.Value = sb.ToString();
                ac.UpdateTime = DateTime.Now;
            }
            // Changes are submitted after each tile, so a failure on a later tile does not undo
            // the earlier rows.
            udContext.SubmitChanges();
            sb = new StringBuilder();
            sb.Append(ts_liveTile_weather.IsChecked == true ? "1_" : "0_");
            sb.Append(lp_style_weather.SelectedIndex == 0 ? "1" : "2");
            var ac2 = udContext.AppCaches.FirstOrDefault(a => a.Key == "WeatherTileSettings");
            if (ac2 == null)
            {
                ac2 = new ECalendarClassLibrary.Model.AppCache
                {
                    Key = "WeatherTileSettings",
                    Value = sb.ToString(),
                    UpdateTime = DateTime.Now
                };
                udContext.AppCaches.InsertOnSubmit(ac2);
            }
            else
            {
                ac2.Value = sb.ToString();
                ac2.UpdateTime = DateTime.Now;
            }
            udContext.SubmitChanges();
            sb = new StringBuilder();
            // The prefix is always "0_" because there is no note toggle. This matches the note
            // default and the reader, which skips the first field.
            sb.Append(lp_style_note.SelectedIndex == 0 ? "0_1" : "0_2");
            var ac3 = udContext.AppCaches.FirstOrDefault(a => a.Key == "NoteTileSettings");
            if (ac3 == null)
            {
                ac3 = new ECalendarClassLibrary.Model.AppCache
                {
                    Key = "NoteTileSettings",
                    Value = sb.ToString(),
                    UpdateTime = DateTime.Now
                };
                udContext.AppCaches.InsertOnSubmit(ac3);
            }
            else
            {
                ac3.Value = sb.ToString();
                ac3.UpdateTime = DateTime.Now;
            }
            udContext.SubmitChanges();
        }
        //Taost通知
        private void ToastNotification(string message)
        {
            // The helper is created lazily so the page makes none until a toast is actually
            // needed.
            if (nh == null)
            {
                nh = new NotificationHelper();
            }
            nh.CreateToast(message, "");
        }
        //修改第一张磁贴开关状态
        private void ts_liveTile_main_Toggle(object sender, RoutedEventArgs e)
        {
            // Sets the switch label to the on or off text from the checked state.
            ts_liveTile_main.Content = ts_liveTile_main.IsChecked == true ? "开" : "关";
        }
        //修改第一张磁贴样式
        private void lp_style_main_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Guards against the handler running before the picker field has been assigned, for
            // example while InitializeComponent is still building the page.
            if (lp_style_main == null)
            {
                return;
            }
            // Index 0 shows the zhwnl preview, and every other index shows the classic preview.
            if (lp_style_main.SelectedIndex == 0)
            {
                grid_zhwnl_main.Visibility = Visibility.Visible;
                grid_classic_main.Visibility = Visibility.Collapsed;
            }
            else
            {
                grid_zhwnl_main.Visibility = Visibility.Collapsed;
                grid_classic_main.Visibility = Visibility.Visible;
            }
        }
        //修改天气磁贴开关状态
        private void ts_liveTile_weather_Toggle(object sender, RoutedEventArgs e)
        {
            ts_liveTile_weather.Content = ts_liveTile_weather.IsChecked == true ? "开" : "关";
        }
        //修改天气磁贴样式
        private void lp_style_weather_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same null guard and preview swap as the main tile, applied to the weather previews.
            if (lp_style_weather == null)
            {
                return;
            }
            if (lp_style_weather.SelectedIndex == 0)
            {
                grid_zhwnl_weather.Visibility = Visibility.Visible;
                grid_classic_weather.Visibility = Visibility.Collapsed;
            }
            else
            {
                grid_zhwnl_weather.Visibility = Visibility.Collapsed;
                grid_classic_weather.Visibility = Visibility.Visible;
            }
        }
        //修改记事磁贴样式
        private void lp_style_note_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same null guard and preview swap, applied to the note previews.
            if (lp_style_note == null)
            {
                return;
            }
            if (lp_style_note.SelectedIndex == 0)
            {
                grid_zhwnl_note.Visibility = Visibility.Visible;
                grid_classic_note.Visibility = Visibility.Collapsed;
            }
            else
            {
                grid_zhwnl_note.Visibility = Visibility.Collapsed;
                grid_classic_note.Visibility = Visibility.Visible;
            }
        }
        //应用更改
        private void AppBarApply_Click(object sender, EventArgs e)
        {
            // The style flags are true when index 1 is selected. That is the reverse of the stored
            // code, where "1" means index 0.
            tileHelper = new TileHelper(ts_liveTile_main.IsChecked == true,//第一个磁贴的开启开关
                                lp_style_main.SelectedIndex == 1,//第一个磁贴的样式
                                ts_liveTile_weather.IsChecked == true,//天气磁贴的开启开关
                                lp_style_weather.SelectedIndex == 1,//天气磁贴的样式
                                lp_style_note.SelectedIndex == 1);//记事磁贴的样式
            //0:更改主磁贴
            //1:全部天气磁贴
            //2:全部记事磁贴
            switch (pivot.SelectedIndex)
            {
                // The main tile gets weather text only when TileHelper.IsTargetedVersion is true
                // and "CurrentCity" holds a two-element string array whose first element matches a
                // cached CityWeather with XML content. In every other case msg stays empty.
                case 0:
                    // The update and its toast both run inside the queued callback, so the toast
                    // appears only after UpdateMainTile has returned.
                    Dispatcher.BeginInvoke(() =>
                    {
                        string msg = "";
                        if (TileHelper.IsTargetedVersion)
                        {
                            if (IsolatedStorageSettings.ApplicationSettings.Contains("CurrentCity"))
                            {
                                string[] currentCity = IsolatedStorageSettings.ApplicationSettings["CurrentCity"] as string[];
                                if (currentCity != null && currentCity.Length == 2)
                                {
                                    var weather = InstanceHelper.GetUserDataContext().CityWeathers.FirstOrDefault(w => w.CityKey == currentCity[0]);
                                    if (weather != null && !string.IsNullOrEmpty(weather.WeatherXMLContent))
                                    {
                                        var parsedModel = new XMLParser().ParserWeatherXMLForTile(weather.WeatherXMLContent);
                                        if (parsedModel != null)
                                        {
                                            msg = Tools.GetWeatherInfo(parsedModel);
                                        }
                                    }
                                }
                            }
                        }
                        tileHelper.UpdateMainTile(msg);
                        ToastNotification("更改已应用到主磁贴！");
                    });
                    break;
                case 1:
                    // The weather update receives the dispatcher and the shared context. The toast
                    // is shown right after the call returns.
                    tileHelper.UpdateAllWeatherTiles(Dispatcher, udContext);
                    ToastNotification("更改已应用到全部天气磁贴！");
                    break;
                // Note tiles are updated the same way. A pivot index outside 0 to 2 matches no
                // case, so nothing is updated and no toast is shown.
                case 2:
                    tileHelper.UpdateAllNoteTiles(Dispatcher, udContext);
                    ToastNotification("更改已应用到全部记事磁贴！");
                    break;
            }
        }
    }
}
