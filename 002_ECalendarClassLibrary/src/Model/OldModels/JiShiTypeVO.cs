/*
 * Old note book type row; its id is matched against EcalendarNoteVO.typeId.
 */
namespace ECalendarClassLibrary.Model.OldModels
{
    public class JiShiTypeVO
    {
        public int id { get; set; }
        public string typeName { get; set; }
    }
}
