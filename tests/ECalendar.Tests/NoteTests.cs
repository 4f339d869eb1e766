using System.Linq;
using ECalendarClassLibrary.Helper;
using ECalendarClassLibrary.Model;
using ECalendarClassLibrary.ViewModel;
using Xunit;

namespace ECalendar.Tests
{
    public class NoteTests
    {
        [Fact]
        public void NotebookIsHeldOnlyByItsLiveNotes()
        {
            TestPhone.Restart();
            UserDataContext context = InstanceHelper.GetUserDataContext();
            CategoryItem notebook = new CategoryItem { labelName = "旅行", flag = 5, image = "" };
            context.Categories.InsertOnSubmit(notebook);
            context.SubmitChanges();
            NoteCatViewModel viewModel = new NoteCatViewModel { Id = notebook.id, LabelName = notebook.labelName, ImageUri = notebook.image };
            Assert.Equal(0, viewModel.NoteNum);

            // a schedule filed under the same id is no note
            ContentItem note = new ContentItem { lineType = 1, flag = 5, catId = notebook.id, note = "行程", data = "" };
            context.Contents.InsertOnSubmit(note);
            context.Contents.InsertOnSubmit(new ContentItem { lineType = 3, flag = 5, catId = notebook.id, data = "" });
            context.SubmitChanges();
            Assert.Equal(1, viewModel.NoteNum);

            // a note deleted on the phone but kept for sync (flag 7) no longer holds the notebook
            note.flag = 7;
            context.SubmitChanges();
            Assert.Equal(0, viewModel.NoteNum);
        }
    }
}
