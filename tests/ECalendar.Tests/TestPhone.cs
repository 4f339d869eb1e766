using System.Reflection;
using ECalendarClassLibrary.Helper;

namespace ECalendar.Tests
{
    /// <summary>A fresh install: the app's store wiped and the process's shared database contexts let go, as at a new start.</summary>
    static class TestPhone
    {
        public static void Restart()
        {
            Microsoft.Phone.Emulator.Reset();
            foreach (FieldInfo field in typeof(InstanceHelper).GetFields(BindingFlags.NonPublic | BindingFlags.Static))
            {
                field.SetValue(null, null);
            }
        }
    }
}
