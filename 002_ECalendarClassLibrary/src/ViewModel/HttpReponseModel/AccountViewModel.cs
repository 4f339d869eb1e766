/*
 * Plain data shape for an account response: a numeric status plus uid, acctk, device and two
 * locale strings, with no logic or checks.
 */
using System.Windows;

namespace ECalendarClassLibrary.ViewModel.HttpReponseModel
{
    public class AccountViewModel
    {
        public int status { get; set; }
        public string uid { get; set; }
        public string acctk { get; set; }
        public string device { get; set; }
        public string sys_loc { get; set; }
        public string user_loc { get; set; }
    }

}
