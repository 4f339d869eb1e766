/*
 * Keeps the local notebook and category tables in step with a cloud service, using an isSyn flag
 * where 0 marks a row still to be uploaded and 1 a row that matches the server. Upload paths read
 * pending rows, then record the server's sid and timestamp; download paths insert, overwrite or
 * delete rows by sid. All methods share one UserDataContext from InstanceHelper, and each call
 * commits its own changes with SubmitChanges. For note entries, a pinned Start tile whose link
 * ends with the note's local id is refreshed or removed to match the row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ECalendarClassLibrary.Model;
using System.Data.Linq;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.ViewModel;
using Microsoft.Phone.Shell;

namespace ECalendarClassLibrary.Service
{
    /// <summary>
    /// 本地资料服务类。
    /// </summary>
    public class UserDataService
    {
        /// <summary>
        /// 本地数据库连接对象
        /// </summary>
        private UserDataContext context;

        /// <summary>
        /// 本地资料服务构造方法。
        /// </summary>
        public UserDataService()
        {
            this.context = InstanceHelper.GetUserDataContext();
        }

        /// <summary>
        /// 取得需要同步到云端的记事本（一次20条）。
        /// </summary>
        /// <returns>返回需同步的记事本列表。</returns>
        public List<ContentItem> GetNeedSyncContentsList()
        {
            // Only pending rows with id above ConstBase.PROSTART qualify, capped at 20; with no
            // ordering, which 20 come back is up to the database.
            return (from w in context.Contents where w.isSyn == 0 && w.id > ConstBase.PROSTART select w).Take(20).ToList();
        }

        /// <summary>
        /// 根据sid更新地记事本同步信息。
        /// </summary>
        /// <param name="sid">记事本ID</param>
        /// <param name="tx">记事本最后修改时间</param>
        /// <returns>更新成功返回true，否则返回false。</returns>
        public bool UpdateContentBySid(long sid, long tx)
        {
            // If several rows share a sid, only the first one found is marked.
            var temp = (from w in context.Contents where w.sid == sid select w).FirstOrDefault();

            if (temp != null)
            {
                temp.isSyn = 1;
                temp.tx = tx;
                context.SubmitChanges();
                return true;
            }
            // False means no local row carries this sid, and nothing is written.
            return false;
        }

        /// <summary>
        /// 根据id更新地记事本同步信息。
        /// </summary>
        /// <param name="id">记事本ID</param>
        /// <param name="tx">记事本最后修改时间</param>
        /// <param name="sid">记事本sid</param>
        /// <returns>更新成功返回true，否则返回false。</returns>
        public bool UpdateContentById(int id, long sid, long tx)
        {
            var temp = (from w in context.Contents where w.id == id select w).FirstOrDefault();

            if (temp != null)
            {
                temp.isSyn = 1;
                // Used after a first upload: the row is found by local id and now gets the
                // server's sid, so later lookups by sid can reach it.
                temp.sid = sid;
                temp.tx = tx;
                context.SubmitChanges();
                return true;
            }
            return false;
        }
        /// <summary>
        /// 根据sid创建或更新本地账本记事本信息。
        /// </summary>
        /// <param name="temp">要更新的记事本信息</param>
        /// <returns>执行成功返回true，否则返回false。</returns>
        public bool UpdateContentsBySid(ContentItem temp)
        {
            try
            {
                var item = (from w in context.Contents where w.sid == temp.sid select w).FirstOrDefault();
                if (item == null)
                {
                    item = new ContentItem();
                    // When no local row has this sid, the caller's object is inserted as it
                    // stands.
                    context.Contents.InsertOnSubmit(temp);
                }
                else
                {
                    // Server data overwrites every content field and the row is marked synced; id,
                    // sid and lineType are left as they are.
                    item.flag = temp.flag;
                    item.isSyn = 1;
                    item.tx = temp.tx;
                    item.title = temp.title;
                    item.note = temp.note;
                    item.catId = temp.catId;
                    item.isRing = temp.isRing;
                    item.ring = temp.ring;
                    item.isNormal = temp.isNormal;
                    item.syear = temp.syear;
                    item.smonth = temp.smonth;
                    item.sdate = temp.sdate;
                    item.shour = temp.shour;
                    item.sminute = temp.sminute;
                    item.nyear = temp.nyear;
                    item.nmonth = temp.nmonth;
                    item.ndate = temp.ndate;
                    item.nhour = temp.nhour;
                    item.nminute = temp.nminute;
                    item.advance = temp.advance;
                    item.cycle = temp.cycle;
                    item.cycleWeek = temp.cycleWeek;
                    item.data = temp.data;
                    item.otherData = temp.otherData;
                }
                // Changes are committed before the tile is touched, so a tile problem cannot undo
                // the database write.
                context.SubmitChanges();

                //判断是否是lineType=1的数据，修改磁贴显示内容
                if (item.lineType == (int)ConstBase.ContentType.NOTE)
                {
                    // Finds the pinned tile by the note's local id at the end of the tile's
                    // navigation URI.
                    ShellTile updateTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString.EndsWith("View/Note/DetailView.xaml?id=" + item.id));
                    // Null just means the user has not pinned this note.
                    if (updateTile != null)
                    {
                        NoteViewModel viewModel = new NoteViewModel();
                        viewModel.id = item.id;
                        viewModel.syear = item.syear;
                        viewModel.smonth = item.smonth;
                        viewModel.sdate = item.sdate;
                        viewModel.note = item.note;
                        viewModel.title = item.title;
                        viewModel.shour = item.shour;
                        viewModel.sminute = item.sminute;
                        // A snapshot view model is captured so the queued call does not read the
                        // entity later.

                        System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
                        {
                            TileHelper helper = new TileHelper();
                            helper.UpdateNoteTile(updateTile, viewModel);
                        });
                    }
                }

                return true;
            }

            catch (System.Exception err)
            {
                // Any failure in the lookup, the commit or the tile search ends here as false;
                // errors inside the queued tile update are not caught here.
                System.Diagnostics.Debug.WriteLine(err.Message);
                return false;
            }

        }

        /// <summary>
        /// 根据记事本sid删除本地记事本内容
        /// </summary>
        /// <param name="sid">账本记事本上的id</param>
        public void DeleteContentBySid(long sid)
        {
            ContentItem item = (from w in context.Contents where w.sid == sid select w).FirstOrDefault();
            if (item != null)
            {
                context.Contents.DeleteOnSubmit(item);
                // The deleted entity keeps its lineType and id in memory, which the tile lookup
                // below still reads.
                context.SubmitChanges();
                //判断是否是lineType=1的数据，删除对应磁贴
                if (item.lineType == (int)ConstBase.ContentType.NOTE)
                {
                    ShellTile updateTile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.OriginalString.EndsWith("View/Note/DetailView.xaml?id=" + item.id));
                    if (updateTile != null)
                    {
                        // The pinned tile is removed after the row, so the user is not left with a
                        // tile for a note that is gone.
                        updateTile.Delete ();
                    }
                }
            }
        }

        /// <summary>
        /// 取得需要同步到云端的分类
        /// </summary>
        /// <returns></returns>
        public List<CategoryItem> GetNeedSyncCatsList()
        {
            //取得分类isSyn等于0的全部资料
            var lsts = (from w in context.Categories where w.isSyn == 0 select w).ToList();
            // Unlike notebook content, all pending categories are returned with no cap.
            return lsts;
        }

        /// <summary>
        /// 根据sid取得本地分类id
        /// </summary>
        /// <param name="sid">分类ID</param>
        /// <returns>本地分类ID</returns>
        public int GetCategoryBySid(long sid)
        {
            var temp = (from w in context.Categories where w.sid == sid select w).FirstOrDefault();

            if (temp != null)
            {
                return temp.id;
            }

            // An unknown sid falls back to local id 1 instead of failing.
            return 1;
        }

        /// <summary>
        /// 根据id更新云端分类id
        /// </summary>
        /// <param name="list">分类同步信息列表</param>
        public void UpdateCategoryByID(List<JSONSyncCatItem> list)
        {
            CategoryItem temp = null;
            foreach (var item in list)
            {
                // uuid carries the local id as text; for example uuid "5" with catid 9001 gives
                // row 5 sid 9001 and isSyn 1. A non-numeric uuid throws here, before anything is
                // committed.
                int id = Convert.ToInt32(item.uuid);
                temp = (from w in context.Categories where w.id == id select w).FirstOrDefault();

                if (temp != null)
                {
                    temp.sid = item.catid;
                    temp.isSyn = 1;
                }
            }
            // One commit covers the whole list, so the updates are saved together.
            context.SubmitChanges();
        }

        /// <summary>
        /// 根据sid更新云端分类id
        /// </summary>
        /// <param name="sid">分类ID</param>
        public void UpdateCategoryBySid(long sid)
        {
            var temp = (from w in context.Categories where w.sid == sid select w).FirstOrDefault();

            if (temp != null)
            {
                // Only the flag changes; name and image stay as they are locally.
                temp.isSyn = 1;
                context.SubmitChanges();
            }
        }

        /// <summary>
        /// 根据云端分类全集更新或新增本地分类
        /// </summary>
        /// <param name="list">云端分类全集</param>
        public void UpdateCategoryBySid(List<JSONSyncCatItem> list)
        {
            foreach (var item in list)
            {
                var temp = (from w in context.Categories where w.sid == item.catid select w).FirstOrDefault();
                if (temp == null)
                {
                    // A category first seen from the server is created with its sid and flag A;
                    // name and image are filled in below.
                    temp = new CategoryItem() { sid = item.catid, flag = (int)ConstBase.SyncFlag.A };
                    context.Categories.InsertOnSubmit(temp);
                }
                // A local change not yet on the server is kept, to be sent by the next sync.
                else if (temp.isSyn == 0)
                {
                    continue;
                }
                // Reached for new rows and for rows already in sync; the server's name and image
                // replace the local ones.
                temp.labelName = item.catname;
                temp.image = item.catimage;
                temp.isSyn = 1;
            }
            // A single commit after the loop saves every insert and update in one batch.
            context.SubmitChanges();
        }

        /// <summary>
        /// 根据sid删除分类
        /// </summary>
        /// <param name="sid">分类ID</param>
        public void DeleteCategoryBySid(long sid)
        {
            var temp = (from w in context.Categories where w.sid == sid select w).FirstOrDefault();

            if (temp != null)
            {
                // Only the category row is deleted; no tile is linked to categories.
                context.Categories.DeleteOnSubmit(temp);
                context.SubmitChanges();
            }
        }
    }
}
