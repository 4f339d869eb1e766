/*
 * Response shape for a password reset: a description, a status code and a nested data object
 * carrying one sec string.
 */
namespace ECalendarClassLibrary.ViewModel
{
    public class JSONSyncResetPWD
    {
        public string desc { get; set; }
        public int status { get; set; }
        public JSONSyncResetPWDData data { get; set; }



    }
    public class JSONSyncResetPWDData
    {
        public string sec { get; set; }

    }


}
