/*
 * Holds one row of the old ecalendarNoteBook table. The migration copies content, the
 * year-to-minute fields and the tick-based time into a new note, and uses typeId to choose the
 * note's category.
 */
using System;

namespace ECalendarClassLibrary.Model.OldModels
{
    public class EcalendarNoteVO
    {
        /// <summary>
        /// A new instance reports 未分组 and typeId 0 until set; notes left at typeId 0 are migrated
        /// into category id 1.
        /// </summary>
        private string _typeName = "未分组";
        private int _typeId;

        public int id { get; set; }
        public string sid { get; set; }
        public string flag { get; set; }
        public string isSyn { get; set; }
        public string content { get; set; }
        public string simpleContent { get; set; }
        public int typeId
        {
            get { return _typeId; }
            set { _typeId = value; }
        }
        public string typeName
        {
            get { return _typeName; }
            set { _typeName = value; }
        }
        public string image { get; set; }
        public int year { get; set; }
        public int month { get; set; }
        public int day { get; set; }
        public int hour { get; set; }
        public int minute { get; set; }
        public string mood { get; set; }
        public string label { get; set; }
        public string weather { get; set; }
        public string city { get; set; }
        public string temp { get; set; }
        public string color { get; set; }
        /// <summary>
        /// 此时间戳为 c# DateTime.Ticks 
        /// 需要结合   DateTime 的相关方法使用
        /// </summary>
        public long time { get; set; }
    }
}
