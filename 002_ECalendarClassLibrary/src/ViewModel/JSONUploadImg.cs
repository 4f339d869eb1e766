/*
 * Response shape for an image upload: description, status code and the resulting url.
 */
namespace ECalendarClassLibrary.ViewModel
{
    public class JSONUploadImg
    {
        public string desc { get; set; }
        public int status { get; set; }
        public string url { get; set; }

    }
}
