// Stand-in for the phone's background agent (Microsoft.Phone.Scheduler.ScheduledTaskAgent) and the device
// status an agent reads (Microsoft.Phone.Info.DeviceStatus); AgentRunner (not an SDK type) plays the
// phone's part of running the app's agent for a scheduled task: it gives the agent its memory limit,
// invokes OnInvoke, and waits at most 25 seconds for NotifyComplete. The time of
// each run is kept in the isolated store file "__AgentRuns" and is the task's LastScheduledTime in the
// next run.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.Phone.Info;
using Microsoft.Phone.Scheduler;
using Newtonsoft.Json;

namespace Microsoft.Phone.Scheduler
{
    public abstract class ScheduledTaskAgent
    {
        internal readonly ManualResetEvent Completed = new ManualResetEvent(false);

        protected internal abstract void OnInvoke(ScheduledTask task);

        /// <summary>Tells the phone that the agent's work is done.</summary>
        protected void NotifyComplete()
        {
            Completed.Set();
        }
    }
}

namespace Microsoft.Phone.Info
{
    public static class DeviceStatus
    {
        /// <summary>What a foreground app may use.</summary>
        internal const long ForegroundLimit = 90L * 1024 * 1024;

        internal static long limit = ForegroundLimit;

        /// <summary>The bytes the running process may use: during an agent run, the agent's limit.</summary>
        public static long ApplicationMemoryUsageLimit
        {
            get { return limit; }
        }
    }
}

namespace Microsoft.Phone
{
    public static class AgentRunner
    {
        const string FileName = "__AgentRuns";

        /// <summary>Runs the agent once for the task with the given memory limit; false if it did not call NotifyComplete in time.</summary>
        public static bool Run(ScheduledTaskAgent agent, ScheduledTask task, long memoryLimit)
        {
            string saved = Emulator.ReadFile(FileName);
            Dictionary<string, DateTime> runs = saved == null ? new Dictionary<string, DateTime>()
                : JsonConvert.DeserializeObject<Dictionary<string, DateTime>>(saved);
            DateTime last;
            if (runs.TryGetValue(task.Name, out last))
            {
                task.LastScheduledTime = last;
            }
            runs[task.Name] = DateTime.Now;
            Emulator.WriteFile(FileName, JsonConvert.SerializeObject(runs));

            DeviceStatus.limit = memoryLimit;
            try
            {
                agent.OnInvoke(task);
                return agent.Completed.WaitOne(TimeSpan.FromSeconds(25));
            }
            catch (Exception ex)
            {
                // the phone ends an agent that throws, telling the app's handler first
                System.Windows.Application.Current.RaiseUnhandledException();
                Console.Error.WriteLine(ex);
                return false;
            }
            finally
            {
                DeviceStatus.limit = DeviceStatus.ForegroundLimit;
            }
        }
    }
}
