using System.Windows.Controls;

namespace ECalendar.Common
{
    /// <summary>
    /// The title row at the top of a page.
    /// </summary>
    public partial class TopTitlePanelControl : UserControl
    {
        public TopTitlePanelControl()
        {
            InitializeComponent();
        }

        public string ContentTitle
        {
            get { return tb_contentTitle.Text; }
            set { tb_contentTitle.Text = value; }
        }
    }
}
