// Stand-in for the phone's scheduler (Microsoft.Phone.Scheduler): the app's scheduled actions (its
// reminders and its periodic task), kept in the isolated store file "__ScheduledActions" (JSON: each
// action's type and data), so that the list outlives a run as on the phone. As the phone does, Add refuses
// a name already in use and a one-off reminder whose BeginTime has passed, and Remove refuses a name not
// found. Nothing rings here; a one-off reminder is no longer scheduled once its time has passed, and a
// periodic task two weeks after it was added.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Phone.Scheduler
{
    public enum RecurrenceInterval { None, Daily, Weekly, Monthly, EndOfMonth, Yearly }

    public abstract class ScheduledAction
    {
        protected ScheduledAction(string name)
        {
            Name = name;
            IsEnabled = true;
        }

        [JsonProperty]
        public string Name { get; private set; }

        public DateTime BeginTime { get; set; }

        /// <summary>The user's switch for the app's background work in the phone's settings: on here.</summary>
        [JsonProperty]
        public bool IsEnabled { get; private set; }

        [JsonIgnore]
        public abstract bool IsScheduled { get; }
    }

    public sealed class Reminder : ScheduledAction
    {
        public Reminder(string name)
            : base(name)
        {
        }

        public string Title { get; set; }

        public string Content { get; set; }

        public Uri NavigationUri { get; set; }

        public RecurrenceInterval RecurrenceType { get; set; }

        public override bool IsScheduled
        {
            get { return IsEnabled && (RecurrenceType != RecurrenceInterval.None || BeginTime > DateTime.Now); }
        }
    }

    public abstract class ScheduledTask : ScheduledAction
    {
        protected ScheduledTask(string name)
            : base(name)
        {
        }

        public string Description { get; set; }

        /// <summary>When the phone last ran the agent for this task.</summary>
        [JsonProperty]
        public DateTime LastScheduledTime { get; internal set; }

        /// <summary>The phone stops running a task two weeks after the app last added it.</summary>
        [JsonProperty]
        internal DateTime ExpirationTime { get; set; }

        public override bool IsScheduled
        {
            get { return IsEnabled && DateTime.Now < ExpirationTime; }
        }
    }

    public sealed class PeriodicTask : ScheduledTask
    {
        public PeriodicTask(string name)
            : base(name)
        {
        }
    }

    public static class ScheduledActionService
    {
        const string FileName = "__ScheduledActions";
        static List<ScheduledAction> actions;
        static int loadedGeneration = -1;

        static List<ScheduledAction> Actions
        {
            get
            {
                if (loadedGeneration != Emulator.Generation)
                {
                    loadedGeneration = Emulator.Generation;
                    string saved = Emulator.ReadFile(FileName);
                    actions = saved == null ? new List<ScheduledAction>() : JArray.Parse(saved)
                        .Select(a => (ScheduledAction)a["Data"].ToObject(Type.GetType((string)a["Type"]))).ToList();
                }
                return actions;
            }
        }

        static void Save()
        {
            JArray list = new JArray(Actions.Select(a => new JObject(new JProperty("Type", a.GetType().AssemblyQualifiedName),
                new JProperty("Data", JToken.FromObject(a)))));
            Emulator.WriteFile(FileName, list.ToString(Formatting.None));
        }

        public static void Add(ScheduledAction action)
        {
            if (Find(action.Name) != null)
            {
                throw new InvalidOperationException("BNS Error: The action name is already used");
            }
            Reminder reminder = action as Reminder;
            if (reminder != null && reminder.RecurrenceType == RecurrenceInterval.None && reminder.BeginTime <= DateTime.Now)
            {
                throw new InvalidOperationException("BNS Error: The action's BeginTime is less than the current time");
            }
            ScheduledTask task = action as ScheduledTask;
            if (task != null)
            {
                task.ExpirationTime = DateTime.Now.AddDays(14);
            }
            Actions.Add(action);
            Save();
        }

        /// <summary>The action of that name, or null.</summary>
        public static ScheduledAction Find(string name)
        {
            return Actions.FirstOrDefault(a => a.Name == name);
        }

        public static void Remove(string name)
        {
            if (Actions.RemoveAll(a => a.Name == name) == 0)
            {
                throw new InvalidOperationException("BNS Error: The action name does not exist");
            }
            Save();
        }

        /// <summary>The app's actions of that type, as a list of their own: removing while going through it is safe.</summary>
        public static IEnumerable<T> GetActions<T>() where T : ScheduledAction
        {
            return Actions.OfType<T>().ToList();
        }
    }
}
