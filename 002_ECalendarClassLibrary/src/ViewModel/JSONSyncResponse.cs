/*
 * Data shapes for sync requests and responses: category items, content items with action and type
 * strings, and envelopes for category sync, content sync and per-type counts. The envelopes pair
 * desc and status and nest their payload under data. The category result nests data twice, so its
 * lists sit at data.data.full and data.data.add. Only those two category lists guard against null
 * assignment, and neither starts with a value.
 */
using System.Collections.Generic;

namespace ECalendarClassLibrary.ViewModel
{
    /// <summary>
    /// One category entry. Here catid is numeric, while content items carry catid as a string.
    /// </summary>
    public class JSONSyncCatItem
    {
        public string ctype { get; set; }
        public string uuid { get; set; }
        public string catimage { get; set; }
        public long catid { get; set; }
        public string catname { get; set; }

    }





    /// <summary>
    /// Content item with only action, content, contentType and uuid. The fuller variant below adds
    /// contentId, tx and catid, all as strings.
    /// </summary>
    public class JSONSyncADataCotent
    {
        public string action { get; set; }
        public string content { get; set; }
        public string contentType { get; set; }
        public string uuid { get; set; }


    }

    public class JSONSyncDataCotent
    {
        public string action { get; set; }
        public string content { get; set; }
        public string contentId { get; set; }
        public string uuid { get; set; }
        public string contentType { get; set; }
        public string tx { get; set; }
        public string catid { get; set; }

    }

    //backcat返回
    public class JSONSyncBackCat
    {
        public string desc { get; set; }
        public int status { get; set; }
        public JSONSyncBackCatData data { get; set; }
    }
    public class JSONSyncBackCatData
    {
        public JSONSyncBackCatDataData data { get; set; }

    }
    /// <summary>
    /// Both lists begin null and their setters drop null values. A list therefore stays null until
    /// a non-null one is assigned, and once set it cannot be put back to null.
    /// </summary>
    public class JSONSyncBackCatDataData
    {
        private List<JSONSyncCatItem> _full;
        private List<JSONSyncCatItem> _add;
        public List<JSONSyncCatItem> full
        {
            get { return _full; }
            set { if (value != null) _full = value; }
        }
        
        public List<JSONSyncCatItem> add
        {
            get { return _add; }
            set { if (value != null) _add = value; }
        }

    }
    //Backcontent返回





    public class JSONSyncBackContent
    {
        public string desc { get; set; }
        public int status { get; set; }
        public JSONSyncBackContentData data { get; set; }
    }
    /// <summary>
    /// Result of a content sync: accepted items in synced, rejected ones in error, plus a token
    /// string. Neither list has a default, so either can be null.
    /// </summary>
    public class JSONSyncBackContentData
    {
        public List<JSONSyncBackContentDataItem> synced { get; set; }
        public List<JSONSyncBackContentDataErrorItem> error { get; set; }
        public string token { get; set; }
         
    }
    /// <summary>
    /// Unlike the outgoing content item, id and tx are numbers here, while catid stays a string.
    /// </summary>
    public class JSONSyncBackContentDataItem
    {
        public string uuid { get; set; }
        public string content { get; set; }
        public long id { get; set; }
        public long tx { get; set; }
        public string act { get; set; }
        public string type { get; set; }
        public string catid { get; set; }

    }
    /// <summary>
    /// A failed item is identified by type, id and act, with its reason in the errorcode string.
    /// </summary>
    public class JSONSyncBackContentDataErrorItem
    {
        public string type { get; set; }
        public long id { get; set; }
        public string errorcode { get; set; }
        public string act { get; set; }
    }

    //UGCstats返回


    public class JSONSyncUGCStats
    {
        public string desc { get; set; }
        public int status { get; set; }
        public JSONSyncUGCStatsData data { get; set; }
    }
    public class JSONSyncUGCStatsData
    {
        public int TODO { get; set; }
        public int EVENT { get; set; }
        public int FESTIVAL { get; set; }
        public int NOTE { get; set; }


    }

}
