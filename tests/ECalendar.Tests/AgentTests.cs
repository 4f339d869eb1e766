/*
 * Runs the phone's scheduled agent and the tile helpers against phone state that TestPhone.Restart
 * resets at the top of every test, then checks the live tiles and the AppCache rows they leave
 * behind. Each agent test registers the periodic task once and calls AgentRunner.Run several times
 * with a memory figure. The order of those runs matters, because each run carries on from what the
 * run before it stored, such as a step count or a cached weather line. Tile and Cache read the
 * results back from ShellTile.ActiveTiles and from the user database.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.Service;
using ECalendarScheduledTaskAgent;
using Microsoft.Phone;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;
using Xunit;

namespace ECalendar.Tests
{
    public class AgentTests : IClassFixture<StandInServers>
    {
        /// <summary>
        /// Memory figures handed to AgentRunner.Run: 11 × 1024 × 1024 = 11,534,336 bytes for the
        /// plan A and weather tests, and 6 × 1024 × 1024 = 6,291,456 bytes for the plan B test.
        /// </summary>
        const long HighMemory = 11L * 1024 * 1024;
        const long LowMemory = 6L * 1024 * 1024;

        /// <summary>
        /// Each agent test adds the task once, after TestPhone.Restart, and hands the same
        /// PeriodicTask object to every AgentRunner.Run call.
        /// </summary>
        static PeriodicTask AddTask()
        {
            PeriodicTask task = new PeriodicTask(ConstBase.PERIODICTASKNAME_MAINAPP);
            ScheduledActionService.Add(task);
            return task;
        }

        /// <summary>
        /// Single throws unless exactly one active tile has this navigation URI, so a test may pin
        /// only one tile per URI. The comparison is on OriginalString, so the text must match the
        /// string the tile was created from, character for character.
        /// </summary>
        static ShellTile Tile(string uri)
        {
            return ShellTile.ActiveTiles.Single(t => t.NavigationUri.OriginalString == uri);
        }

        static string Cache(string key)
        {
            // Gives null either when no row has the key or when the row's value is null, so
            // Assert.Null on it means the agent left no value under that key.
            AppCache item = InstanceHelper.GetUserDataContext().AppCaches.FirstOrDefault(a => a.Key == key);
            return item == null ? null : item.Value;
        }

        [Fact]
        public void PlanADrawsTheCalendarThenFetchesTheWeather()
        {
            TestPhone.Restart();
            // CurrentCity holds the city key and its name as a two-element array, and the cached
            // weather line begins with this name.
            IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[] { "101010100", "北京" };
            string weatherUri = "/View/Weather/WeatherView.xaml?citykey=101010100&city=北京";
            ShellTile.Create(new Uri(weatherUri, UriKind.Relative), new StandardTileData { Title = "北京" });
            PeriodicTask task = AddTask();

            // The first run of the day draws the date on the main flip tile and caches no weather
            // line yet.
            Assert.True(AgentRunner.Run(new ScheduledAgent(), task, HighMemory));
            FlipTileData main = (FlipTileData)ShellTile.ActiveTiles.First().Data;
            DateTime now = DateTime.Now;
            // DayOfWeek counts from Sunday = 0, so on a Wednesday, 13 May, the expected title is
            // "5月13日 " followed by WEEKDAYSINCH[3].
            Assert.Equal(now.Month + "月" + now.Day + "日 " + ConstBase.WEEKDAYSINCH[(int)now.DayOfWeek], main.Title);
            Assert.Null(Cache("WideTileWeather"));

            // the next run the same day fetches the weather line and redraws the city's pinned tile
            Assert.True(AgentRunner.Run(new ScheduledAgent(), task, HighMemory));
            Assert.Equal("weather", Cache("LastUpdateTile"));
            Assert.StartsWith("北京 ", Cache("WideTileWeather"));
            StandardTileData weather = (StandardTileData)Tile(weatherUri).Data;
            // The title is the city name, a space, a whole-degree temperature that may be
            // negative, and a degree sign, for example "北京 -3°".
            Assert.Matches("^北京 -?[0-9]+°$", weather.Title);
            Assert.Contains("空气", weather.BackContent);

            // and the one after puts it on the wide tile
            Assert.True(AgentRunner.Run(new ScheduledAgent(), task, HighMemory));
            // Contains rather than Equal, so other text may surround the cached line on the wide
            // back.
            Assert.Contains(Cache("WideTileWeather"), ((FlipTileData)ShellTile.ActiveTiles.First().Data).WideBackContent);
        }

        [Fact]
        public void PlanBPublishesTheClassicalTileAtItsFifthStep()
        {
            TestPhone.Restart();
            UserDataContext context = InstanceHelper.GetUserDataContext();
            // The setting is stored before the first run, so the agent finds it from step 1 on.
            context.AppCaches.InsertOnSubmit(new AppCache { Key = "MainTileSettings", Value = "1_2", UpdateTime = DateTime.Now });
            context.SubmitChanges();
            PeriodicTask task = AddTask();

            // Steps 1 to 4 each raise BackTaskLastStep by one and leave the main tile's data null,
            // so nothing is published before the fifth run.
            for (int step = 1; step <= 4; step++)
            {
                Assert.True(AgentRunner.Run(new ScheduledAgent(), task, LowMemory));
                Assert.Equal(step.ToString(), Cache("BackTaskLastStep"));
                Assert.Null(ShellTile.ActiveTiles.First().Data);
            }
            Assert.True(AgentRunner.Run(new ScheduledAgent(), task, LowMemory));
            Assert.Equal("5", Cache("BackTaskLastStep"));

            // step 1 stored the style at index 10, and step 2 drew the front in that style
            string[] prepared = Regex.Split(Cache("PrepareTileData"), "o\\|o");
            Assert.Equal("True", prepared[10]);
            FlipTileData main = (FlipTileData)ShellTile.ActiveTiles.First().Data;
            // The pattern is anchored at both ends, so the title holds only the day number, 日, a
            // space, and fields 6 and 7 joined together.
            Assert.Matches("^[0-9]+日 " + prepared[6] + prepared[7] + "$", main.Title);
            Assert.Equal(prepared[4] + prepared[5] + "年", main.BackTitle);
        }

        [Fact]
        public void MainTileNamesTheDaysFestivals()
        {
            TestPhone.Restart();
            // Each call refills resultArray for the date it is given, so index 8 is read right
            // after the call for that date.
            TileHelper tileHelper = new TileHelper();
            // a stored festival on its own day only, and a floating one (Mother's Day 2026 is May 10)
            tileHelper.PrepareMainTileData(new DateTime(2026, 10, 1));
            Assert.Contains("国庆节", tileHelper.resultArray[8]);
            tileHelper.PrepareMainTileData(new DateTime(2026, 10, 2));
            Assert.DoesNotContain("国庆节", tileHelper.resultArray[8]);
            tileHelper.PrepareMainTileData(new DateTime(2026, 5, 10));
            // Equal rather than Contains, so the festival text on that day is exactly 母亲节. 1 May
            // 2026 is a Friday, so the second Sunday of May falls on the 10th.
            Assert.Equal("母亲节", tileHelper.resultArray[8]);
        }

        [Fact]
        public void NoteTileFollowsItsNotesEditAndNoOther()
        {
            TestPhone.Restart();
            UserDataContext context = InstanceHelper.GetUserDataContext();
            // sid 77 is the key that UpdateContentsBySid finds this note by below. The database
            // sets id on SubmitChanges.
            ContentItem note = new ContentItem { lineType = 1, flag = 5, sid = 77, title = "白菜", note = "买菜", data = "", syear = 2026, smonth = 3, sdate = 5 };
            context.Contents.InsertOnSubmit(note);
            context.SubmitChanges();
            // a second note whose id begins with the first one's digits
            for (int i = 0; i < note.id * 9; i++)
            {
                context.Contents.InsertOnSubmit(new ContentItem { lineType = 1, flag = 5, title = "", note = "其他", data = "" });
            }
            context.SubmitChanges();
            TileHelper tileHelper = new TileHelper();
            // Single throws when no row has the id ten times the first note's id.
            ContentItem other = context.Contents.Single(c => c.id == note.id * 10);
            string otherUri = "/View/Note/DetailView.xaml?id=" + other.id;
            ShellTile.Create(new Uri(otherUri, UriKind.Relative), tileHelper.GetNoteTileData(new ECalendarClassLibrary.ViewModel.NoteViewModel { id = other.id, note = other.note }));
            // Only the other note's tile is pinned here, and its URI ending in id=30 begins with
            // this note's URI ending in id=3. The note must still count as not pinned.
            Assert.Equal("True", new ECalendarClassLibrary.ViewModel.NoteViewModel { id = note.id }.IsNotStart);
            string noteUri = "/View/Note/DetailView.xaml?id=" + note.id;
            ShellTile.Create(new Uri(noteUri, UriKind.Relative), tileHelper.GetNoteTileData(new ECalendarClassLibrary.ViewModel.NoteViewModel { id = note.id, title = note.title, note = note.note }));

            // the edit comes in from the server
            Assert.True(new UserDataService().UpdateContentsBySid(new ContentItem { sid = 77, flag = 6, title = "白菜 苹果", note = "买菜和水果", data = "", syear = 2026, smonth = 3, sdate = 6 }));
            // Queues an empty action on the dispatcher and waits up to 5 seconds for it to run, so
            // the tile work the update queued before it on the same dispatcher has run first.
            ManualResetEvent drawn = new ManualResetEvent(false);
            Deployment.Current.Dispatcher.BeginInvoke(() => drawn.Set());
            Assert.True(drawn.WaitOne(5000));

            // the heading (note) on the face, the text (title) on the back
            StandardTileData data = (StandardTileData)Tile(noteUri).Data;
            Assert.Equal("买菜和水果", data.Title);
            Assert.Equal("白菜 苹果", data.BackContent);
            // The other note's tile keeps the text it was pinned with, so the redraw did not reach
            // a tile whose id only begins with the edited note's id.
            Assert.Equal("其他", ((StandardTileData)Tile(otherUri).Data).Title);
        }

        [Fact]
        public void WeatherTileOfACityWhoseFetchFailsIsLeftAsItWas()
        {
            TestPhone.Restart();
            IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[] { "101010100", "北京" };
            string failingUri = "/View/Weather/WeatherView.xaml?citykey=101999999&city=无此城";
            // The tile's face and back are set to known values, so the checks below can tell
            // whether the agent changed any of them.
            ShellTile.Create(new Uri(failingUri, UriKind.Relative), new StandardTileData { Title = "无此城", BackTitle = "晴", BackContent = "1°~9°" });
            PeriodicTask task = AddTask();
            // The first run draws the calendar, and the weather fetch and tile redraws come on the
            // second run.
            Assert.True(AgentRunner.Run(new ScheduledAgent(), task, HighMemory));

            Assert.True(AgentRunner.Run(new ScheduledAgent(), task, HighMemory));
            // The current city's weather is still cached, so the failed fetch for the other city
            // did not stop the run.
            Assert.StartsWith("北京 ", Cache("WideTileWeather"));
            StandardTileData data = (StandardTileData)Tile(failingUri).Data;
            Assert.Equal("无此城", data.Title);
            Assert.Equal("晴", data.BackTitle);
            Assert.Equal("1°~9°", data.BackContent);
        }
    }
}
