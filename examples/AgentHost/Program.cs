// The start. The phone runs the app's background agent about every 30 minutes; this program does the
// phone's part for one run: it invokes ScheduledAgent.OnInvoke with the app's periodic task, waits for
// NotifyComplete, then prints the live tiles. The app's data (database, settings, tiles, the agent's
// last run) stays in the isolated store, so each start is the agent's next run. Optional arguments
// "citykey cityname" stand for the city the user picks in the app (the weather line and weather tiles).
using System;
using System.IO.IsolatedStorage;
using System.Reflection;
using ECalendarClassLibrary.Helper;
using ECalendarScheduledTaskAgent;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.Shell;

namespace AgentHost
{
    class Program
    {
        static int Main(string[] args)
        {
            if (args.Length == 2)
            {
                // as the app's city page stores it
                IsolatedStorageSettings.ApplicationSettings["CurrentCity"] = new string[] { args[0], args[1] };
                IsolatedStorageSettings.ApplicationSettings.Save();
            }

            // the app's home page adds the task (CalendarView.StartPeriodicTask); pages do not run here
            PeriodicTask task = ScheduledActionService.Find(ConstBase.PERIODICTASKNAME_MAINAPP) as PeriodicTask;
            if (task == null)
            {
                task = new PeriodicTask(ConstBase.PERIODICTASKNAME_MAINAPP);
                task.Description = "更新首页的磁贴信息。";
                ScheduledActionService.Add(task);
            }

            bool completed = Microsoft.Phone.AgentRunner.Run(new ScheduledAgent(), task, 11L * 1024 * 1024);
            Console.WriteLine(completed ? "agent run completed" : "agent did not call NotifyComplete in time");
            foreach (ShellTile tile in ShellTile.ActiveTiles)
            {
                Console.WriteLine(tile.NavigationUri.OriginalString);
                if (tile.Data != null)
                {
                    foreach (PropertyInfo property in tile.Data.GetType().GetProperties())
                    {
                        Console.WriteLine("  {0}: {1}", property.Name, Convert.ToString(property.GetValue(tile.Data)).Replace("\n", " / "));
                    }
                }
            }
            return completed ? 0 : 1;
        }
    }
}
