#pragma warning disable 1591

namespace ECalendar.View.Share {
    
    
    /// <summary>
    /// ShareView
    /// </summary>
    public partial class ShareView : Microsoft.Phone.Controls.PhoneApplicationPage {
        
        internal ECalendar.Common.ProgressUserControl progress;
        
        internal System.Windows.Controls.TextBox txt_Content;
        
        internal System.Windows.Controls.Image img_Share;
        
        internal System.Windows.Controls.CheckBox cb_Sina;
        
        internal System.Windows.Controls.CheckBox cb_QQ;
        
        internal System.Windows.Controls.CheckBox cb_Renren;
        
        internal System.Windows.Controls.Primitives.Popup popup_Img;
        
        internal System.Windows.Controls.Image img_Show;
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/ECalendar;component/View/Share/ShareView.xaml", System.UriKind.Relative));
            this.progress = ((ECalendar.Common.ProgressUserControl)(this.FindName("progress")));
            this.txt_Content = ((System.Windows.Controls.TextBox)(this.FindName("txt_Content")));
            this.img_Share = ((System.Windows.Controls.Image)(this.FindName("img_Share")));
            this.cb_Sina = ((System.Windows.Controls.CheckBox)(this.FindName("cb_Sina")));
            this.cb_QQ = ((System.Windows.Controls.CheckBox)(this.FindName("cb_QQ")));
            this.cb_Renren = ((System.Windows.Controls.CheckBox)(this.FindName("cb_Renren")));
            this.popup_Img = ((System.Windows.Controls.Primitives.Popup)(this.FindName("popup_Img")));
            this.img_Show = ((System.Windows.Controls.Image)(this.FindName("img_Show")));
        }
    }
}

#pragma warning restore 1591
