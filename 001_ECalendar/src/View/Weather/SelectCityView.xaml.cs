/*
 * Lets the user pick the city whose weather is shown, in one of three ways: from a hot-city list,
 * by drilling down from province to district to city, or from the device's current position. Lists
 * come from FenbedorDataService and are wrapped as SelectedCity items. The field level (0 to 2)
 * tracks how deep the drill-down is and decides what a list tap and the app-bar back button do.
 * Locating uses a GeoCoordinateWatcher and then an HTTP reverse-geocoding request, whose response
 * is applied on the UI thread through Dispatcher. Every selection path ends in StorageCityGoBack.
 */
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Service;
using Microsoft.Phone.Controls;
using System;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;

namespace ECalendar.View.Weather
{
    public partial class SelectCityView : PhoneApplicationPage
    {
        private FenbedorDataService eds = new FenbedorDataService();
        /// <summary>
        /// Scratch reference that each list-building loop and the geocoding callback reassign; tap
        /// handlers read the tapped item into a local of the same name instead.
        /// </summary>
        private SelectedCity selectedCity;
        /// <summary>
        /// Drill-down depth: 0 shows provinces, 1 shows the chosen province's districts, 2 shows
        /// the chosen district's cities; Province_Tap raises it and AppBarBack_Click lowers it.
        /// </summary>
        private int level = 0;
        private List<SelectedCity> hotCityList;
        private List<SelectedCity> provinceList;
        private List<SelectedCity> districtsList;
        private List<SelectedCity> citiesList;
        /// <summary>
        /// Header text per level: index 0 is fixed, and indexes 1 and 2 receive the province and
        /// district names during drill-down so that going back can restore an earlier header.
        /// </summary>
        private string[] pivotItemHeaderName = { "省份", "", "" };

        public SelectCityView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.Weather.SelectCityView");

            // Only on a fresh navigation; returning by Back keeps the loaded lists and does not
            // add the Tap handlers again, so each tap still raises one call.
            if (e.NavigationMode == NavigationMode.New)
            {
                GetHotCityList();
                GetProvinceList();
                lb_HotCity.Tap += new EventHandler<GestureEventArgs>(HotCity_Tap);
                lb_Province.Tap += new EventHandler<GestureEventArgs>(Province_Tap);
                // The district and city lists share Province_Tap, and what a tap does is chosen by
                // level.
                lb_District.Tap += new EventHandler<GestureEventArgs>(Province_Tap);
                lb_City.Tap += new EventHandler<GestureEventArgs>(Province_Tap);

                string status;
                // TryGetValue leaves status null when the setting was never stored, so a missing
                // setting is handled the same as switched off.
                IsolatedStorageSettings.ApplicationSettings.TryGetValue("GPSLocateSwitch", out status);
                if (status == "On")
                {
                    GetLocation();
                }
                else
                {
                    GeoFailed("未开启定位设置！");
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.Weather.SelectCityView");
        }

        /// <summary>
        /// Shows the failure text in the location line and detaches its tap handler, so that text
        /// cannot be tapped as a city.
        /// </summary>
        private void GeoFailed(string content = "定位失败！")
        {
            tb_Location.Text = content;
            tb_Location.Tap -= new EventHandler<GestureEventArgs>(tb_Location_Tap);
        }

        private void GetLocation()
        {
            GeoCoordinateWatcher watcher = new GeoCoordinateWatcher();
            watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(Watcher_StatusChanged);
            // Waits at most 500 ms for the watcher to start and does not prompt for permission;
            // the position arrives later through Watcher_StatusChanged.
            watcher.TryStart(false, TimeSpan.FromMilliseconds(500));
        }

        private void GetHotCityList()
        {
            // Hot cities carry a cityKey, so a tapped one can be saved straight away.
            List<FenbedorCity> hotCity = eds.GetHotCityList();
            hotCityList = new List<SelectedCity>();
            for (int i = 0; i < hotCity.Count; i++)
            {
                selectedCity = new SelectedCity
                {
                    id = hotCity[i].id,
                    level = FenbedorCity.TableName,
                    name = hotCity[i].cityName,
                    cityKey = hotCity[i].cityKey
                };
                hotCityList.Add(selectedCity);
            }

            lb_HotCity.ItemsSource = hotCityList;
        }

        private void GetProvinceList()
        {
            List<FenbedorProvince> provinces = eds.GetProvinceList();
            provinceList = new List<SelectedCity>();
            for (int i = 0; i < provinces.Count; i++)
            {
                // Provinces get no cityKey; their id only serves as the parent id for the district
                // query.
                selectedCity = new SelectedCity
                {
                    id = provinces[i].id,
                    level = FenbedorProvince.TableName,
                    name = provinces[i].ProvName
                };
                provinceList.Add(selectedCity);
            }

            lb_Province.ItemsSource = provinceList;
        }

        /// <summary>
        /// Stores the pair {cityKey, name} under CurrentCity and saves immediately, then raises the
        /// static WeatherView.SelectCityBack flag before navigating forward to the weather page.
        /// </summary>
        private void StorageCityGoBack(SelectedCity city)
        {
            IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
            settings["CurrentCity"] = new string[] { city.cityKey, city.name };
            settings.Save();

            WeatherView.SelectCityBack = true;
            NavigationService.Navigate(new Uri("/View/Weather/WeatherView.xaml", UriKind.Relative));
        }

        private void Watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            if (e.Status == GeoPositionStatus.Ready)
            {
                GeoCoordinateWatcher watcher = sender as GeoCoordinateWatcher;
                GeoCoordinate coord = watcher.Position.Location;
                // One position is enough, so the watcher is released and sends no further Ready.
                watcher.StatusChanged -= new EventHandler<GeoPositionStatusChangedEventArgs>(Watcher_StatusChanged);
                watcher.Dispose();

                // InvariantCulture formats latitude and longitude with '.' as the decimal
                // separator whatever the phone's region, keeping the comma free to separate the
                // two values in the query.
                string url = string.Format(CultureInfo.InvariantCulture, "http://api.map.baidu.com/geocoder?output=xml&location={0},{1}&key={2}",
                    coord.Latitude, coord.Longitude, "YOUR_BAIDU_MAP_KEY");
                HttpWebRequest request = WebRequest.Create(new Uri(url)) as HttpWebRequest;
                // The request is passed as state so that GeoCallBack can complete it with
                // EndGetResponse.
                request.BeginGetResponse(new AsyncCallback(GeoCallBack), request);
            }
        }
        private void GeoCallBack(IAsyncResult ar)
        {
            // Runs on a background thread: the response is read here, but the page is touched only
            // inside Dispatcher.BeginInvoke.
            HttpWebRequest request = ar.AsyncState as HttpWebRequest;
            try
            {
                // EndGetResponse throws on network or HTTP errors, and the catch below turns any
                // exception from this block into the default failure text on the UI thread.
                WebResponse response = request.EndGetResponse(ar);
                using (Stream stream = response.GetResponseStream())
                {
                    StreamReader sr = new StreamReader(stream);
                    string result = sr.ReadToEnd();
                    sr.Dispose();
                    Dispatcher.BeginInvoke(() =>
                    {
                        LocationCity locationCity = new XMLParser().ParserLocationXML(result);
                        if (locationCity != null && locationCity.status.Equals("OK") && !string.IsNullOrEmpty(locationCity.city))
                        {
                            // When province and city are equal, only the province is shown, so the
                            // same name is not printed twice.
                            tb_Location.Text = string.Format("当前位置：{0} {1}", locationCity.province,
                                locationCity.province.Equals(locationCity.city) ? "" : locationCity.city);

                            // Strips the administrative suffix to get the bare name passed to
                            // GetCityItemByName: "杭州市" splits at '市' to "杭州", a name ending in
                            // "地区" is cut at '地', and a name ending in "自治州" is cut to its first
                            // two characters.
                            string cityName = "";
                            if (locationCity.city.EndsWith("市"))
                            {
                                cityName = locationCity.city.Split('市')[0];
                            }
                            else if (locationCity.city.EndsWith("地区"))
                            {
                                cityName = locationCity.city.Split('地')[0];
                            }
                            else if (locationCity.city.EndsWith("自治州"))
                            {
                                cityName = locationCity.city.Substring(0, 2);
                            }
                            else
                            {
                                cityName = locationCity.city;
                            }

                            if (!string.IsNullOrEmpty(cityName))
                            {
                                FenbedorCity city = eds.GetCityItemByName(cityName);
                                if (city != null)
                                {
                                    selectedCity = new SelectedCity
                                    {
                                        id = city.id,
                                        level = FenbedorCity.TableName,
                                        name = city.cityName,
                                        cityKey = city.cityKey
                                    };
                                    // The found city becomes the location line's DataContext,
                                    // which is where tb_Location_Tap reads it.
                                    tb_Location.DataContext = selectedCity;
                                }
                                else
                                {
                                    // No stored city matches the name, so the place stays
                                    // displayed but tapping it does nothing.
                                    tb_Location.Tap -= new EventHandler<GestureEventArgs>(tb_Location_Tap);
                                }

                            }
                            else
                            {
                                GeoFailed();
                            }
                        }
                        else
                        {
                            GeoFailed();
                        }
                    });

                }
            }
            catch
            {
                Dispatcher.BeginInvoke(() => { GeoFailed(); });
            }
        }

        private void HotCity_Tap(object sender, GestureEventArgs e)
        {
            // SelectedItem is null when the tap does not select an item, and then nothing happens.
            SelectedCity selectedCity = lb_HotCity.SelectedItem as SelectedCity;
            if (selectedCity != null)
            {
                StorageCityGoBack(selectedCity);
            }
        }

        private void Province_Tap(object sender, GestureEventArgs e)
        {
            // sender is whichever of the three lists was tapped; a tap that selects nothing is
            // ignored.
            SelectedCity selectedCity = (sender as ListBox).SelectedItem as SelectedCity;
            if (selectedCity == null)
            {
                return;
            }

            switch (level)
            {
                case 0:
                    List<FenbedorDistrict> districts = eds.GetDistrictList(selectedCity.id);
                    districtsList = new List<SelectedCity>();
                    for (int i = 0; i < districts.Count; i++)
                    {
                        this.selectedCity = new SelectedCity
                        {
                            id = districts[i].id,
                            level = FenbedorDistrict.TableName,
                            name = districts[i].districtName
                        };
                        districtsList.Add(this.selectedCity);
                    }

                    // Clears the old binding before the freshly built list is attached.
                    lb_District.ItemsSource = null;
                    lb_District.ItemsSource = districtsList;

                    // level is raised before it indexes pivotItemHeaderName, so tapping a province
                    // stores its name at index 1 and the header shows just that name.
                    level++;
                    Storyboard1.Begin();
                    pivotItemHeaderName[level] = selectedCity.name;
                    pi_Province.Header = pivotItemHeaderName[level];
                    break;

                case 1:
                    List<FenbedorCity> cities = eds.GetCityList(selectedCity.id);
                    citiesList = new List<SelectedCity>();
                    for (int i = 0; i < cities.Count; i++)
                    {
                        this.selectedCity = new SelectedCity
                        {
                            id = cities[i].id,
                            level = FenbedorCity.TableName,
                            name = cities[i].cityName,
                            cityKey = cities[i].cityKey
                        };
                        citiesList.Add(this.selectedCity);
                    }

                    lb_City.ItemsSource = null;
                    lb_City.ItemsSource = citiesList;

                    level++;
                    Storyboard3.Begin();
                    pivotItemHeaderName[level] = selectedCity.name;
                    // After a province and then a district are chosen, the header combines indexes
                    // 1 and 2 as "province > district".
                    pi_Province.Header = pivotItemHeaderName[level - 1] + " > " + pivotItemHeaderName[level];
                    break;

                case 2:
                    // At level 2 the tapped item comes from GetCityList and carries a cityKey, so
                    // it can be stored.
                    StorageCityGoBack(selectedCity);
                    break;
            }
        }

        private void tb_Location_Tap(object sender, GestureEventArgs e)
        {
            SelectedCity selectedCity = (sender as TextBlock).DataContext as SelectedCity;
            if (selectedCity != null)
            {
                StorageCityGoBack(selectedCity);
            }
        }

        private void AppBarBack_Click(object sender, EventArgs e)
        {
            // Steps back one drill-down level, starting the reverse storyboard and restoring the
            // previous header; only at level 0 does it leave the page.
            switch (level)
            {
                case 0:
                    NavigationService.GoBack();
                    break;

                case 1:
                    Storyboard2.Begin();
                    level--;
                    pi_Province.Header = pivotItemHeaderName[level];
                    break;

                case 2:
                    Storyboard4.Begin();
                    level--;
                    // Going from level 2 back to 1 shows the province name alone instead of the
                    // combined header.
                    pi_Province.Header = pivotItemHeaderName[level];
                    break;
            }
        }

    }
}
