/*
 * Builds a user control from its XAML and adds no behavior of its own.
 */
using System.Windows.Controls;

namespace ECalendar.Common
{
    public partial class ProgressUserControl : UserControl
    {
        public ProgressUserControl()
        {
            InitializeComponent();
        }
    }
}
