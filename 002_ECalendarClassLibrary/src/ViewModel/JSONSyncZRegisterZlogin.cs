/*
 * Response shape for register and login: desc and status, plus a data object holding the same uid,
 * acctk, device and locale fields the account response keeps at top level.
 */
namespace ECalendarClassLibrary.ViewModel
{
    public class JSONSyncZRegisterZlogin
    {
        public string desc { get; set; }
        public int status { get; set; }
        public JSONSyncZRegisterZloginData data { get; set; }



    }
    public class JSONSyncZRegisterZloginData
    {
        public string uid { get; set; }
        public string user_loc { get; set; }
        public string device { get; set; }
        public string acctk { get; set; }
        public string sys_loc { get; set; }

    }


}
