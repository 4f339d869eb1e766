/*
 * Loads every contact on the phone and shows them grouped in a LongListSelector, so the caller can
 * pick either one person with a tap or several with check boxes. Each contact becomes a Person
 * holding its name, first birthday, pinyin and picture, and the list is kept in persons. The
 * chosen people travel back in a ContactsChooseEventArgs through the DataBack event, then the page
 * navigates back. Opening the group jump list swivels its tiles in. Closing it is cancelled first,
 * animated, and only then really closed, with currentSelector carrying the selector across those
 * handlers.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ECalendar.Common;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Phone.Scheduler;
using Microsoft.Phone.UserData;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using ECalendarClassLibrary.Helper;

namespace ECalendar.View.More
{
    public partial class ContactsChooseView : PhoneApplicationPage
    {
        //longlist控件，用于分组
        LongListSelector currentSelector;
        //先定义好变量
        NotificationHelper notification;
        /// <summary>
        /// Empty until the "mode" query value is read; once it holds a value, later New navigations
        /// skip re-reading it.
        /// </summary>
        private string mode = "";
        /// <summary>
        /// The accessors forward to the private dataBack delegate, which is invoked directly with a
        /// null sender, so a handler has to be attached before the user picks anyone.
        /// </summary>
        public event EventHandler<ContactsChooseEventArgs> DataBack
        {
            add { dataBack += value; }
            remove { dataBack -= value; }
        }
        EventHandler<ContactsChooseEventArgs> dataBack = null;
        /// <summary>
        /// Stays null until the contact search returns at least one result; the Done button scans
        /// it for checked people.
        /// </summary>
        List<Person> persons;
        /// <summary>
        /// Rebuilt on every selection, so each raise of DataBack carries only that selection.
        /// </summary>
        ContactsChooseEventArgs args;
        public ContactsChooseView()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Paired with onPageEnd in OnNavigatedFrom so the analytics page timing opens and
            // closes.
            UmengSDK.UmengAnalytics.onPageStart("ECalendar.View.More.ContactsChooseView");//友盟统计
            //检测是否使用后退按钮，如果页面重新加载会重置数据
            if (e.NavigationMode == System.Windows.Navigation.NavigationMode.New)
            {
                //获取联系人数据
                Contacts cons = new Contacts();
                // The handler is attached before SearchAsync starts so the completion callback
                // cannot be missed.
                cons.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(Contacts_SearchCompleted);
                // An empty filter with FilterKind.None asks for all contacts; the results arrive
                // in Contacts_SearchCompleted.
                cons.SearchAsync(String.Empty, FilterKind.None, null);

                //选择通讯录的方式Mutiple/Single
                if (String.IsNullOrEmpty(mode) && NavigationContext.QueryString.TryGetValue("mode", out mode))
                {
                    // Any value other than "multiple" falls through to the single-tap layout.
                    if (mode == "multiple")
                    {
                        ApplicationBar.IsVisible = true; //底部菜单面板可见（只在有多选的时候出现）
                        //设置模板为多选
                        this.longListSelector_Contacts.ItemTemplate = Resources["MultipleItems"] as DataTemplate;
                        // A bottom margin of 72 keeps the last rows clear of the application bar;
                        // without the bar, 12 is enough.
                        this.grid_Contacts.Margin = new Thickness(24, 0, 24, 72);//留出底部菜单面板的高度
                    }
                    else
                    {
                        ApplicationBar.IsVisible = false;
                        //设置模板为单选
                        this.longListSelector_Contacts.ItemTemplate = Resources["SingleItem"] as DataTemplate;
                        this.grid_Contacts.Margin = new Thickness(24, 0, 24, 12); //单选时候全屏显示
                    }
                }
            }
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
            UmengSDK.UmengAnalytics.onPageEnd("ECalendar.View.More.ContactsChooseView");//友盟统计
        }

        /// <summary>
        /// Swivels each group tile from -60 to 0 degrees on its projection's X axis over 85 ms, and
        /// stores the selector so the closing handlers can reach it.
        /// </summary>
        void GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            // Trigger the animation   
            currentSelector = sender as LongListSelector;
            IEasingFunction ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            Storyboard storyboard = new Storyboard();

            var items = e.ItemsControl;
            foreach (var item in items.Items)
            {
                var gvi = items.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if (gvi != null)
                {
                    // The animation needs the container's first visual child to be a Border with a
                    // plane projection; containers not yet generated or without a Border are
                    // skipped.
                    var presenter = VisualTreeHelper.GetChild(gvi, 0) as Border;
                    if (presenter != null)
                    {
                        DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                        EasingDoubleKeyFrame frame1 = new EasingDoubleKeyFrame
                        {
                            KeyTime = TimeSpan.FromMilliseconds(0),
                            Value = -60,
                            EasingFunction = ease
                        };
                        EasingDoubleKeyFrame frame2 = new EasingDoubleKeyFrame
                        {
                            KeyTime = TimeSpan.FromMilliseconds(85),
                            Value = 0,
                            EasingFunction = ease
                        };
                        animation.KeyFrames.Add(frame1);
                        animation.KeyFrames.Add(frame2);

                        Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(animation, presenter.Projection);

                        storyboard.Children.Add(animation);
                    }
                }
            }

            // One storyboard holds every tile's animation, so all the tiles move together.
            storyboard.Begin();
        }

        /// <summary>
        /// Cancelling the close keeps the group view on screen long enough for the hide animation
        /// to play; the real close happens in _swivelHide_Completed.
        /// </summary>
        void GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {

            // Always cancel the closing event so that we can animate the scrolling
            e.Cancel = true;

            // Scrolling happens while the group view still covers the list, so the jump is hidden.
            // A null group, when nothing was chosen, leaves the list where it is.
            if (e.SelectedGroup != null)
            {
                // Scroll to the item in the background
                currentSelector.ScrollToGroup(e.SelectedGroup);
            }

            // Trigger the animation   
            this.Dispatcher.BeginInvoke(() =>
            {
                // Queued on the dispatcher so it runs after this handler returns. Each tile turns
                // from 0 to 90 degrees in 125 ms and ends edge-on, so it is no longer visible.
                IEasingFunction ease = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
                Storyboard storyboard = new Storyboard();

                var items = e.ItemsControl;
                foreach (var item in items.Items)
                {
                    var gvi = items.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                    if (gvi != null)
                    {
                        var presenter = VisualTreeHelper.GetChild(gvi, 0) as Border;
                        if (presenter != null)
                        {
                            DoubleAnimationUsingKeyFrames animation = new DoubleAnimationUsingKeyFrames();
                            EasingDoubleKeyFrame frame1 = new EasingDoubleKeyFrame
                            {
                                KeyTime = TimeSpan.FromMilliseconds(0),
                                Value = 0,
                                EasingFunction = ease
                            };
                            EasingDoubleKeyFrame frame2 = new EasingDoubleKeyFrame
                            {
                                KeyTime = TimeSpan.FromMilliseconds(125),
                                Value = 90,
                                EasingFunction = ease
                            };
                            animation.KeyFrames.Add(frame1);
                            animation.KeyFrames.Add(frame2);

                            Storyboard.SetTargetProperty(animation, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(animation, presenter.Projection);

                            storyboard.Children.Add(animation);
                        }
                    }
                }

                // Closing only on completion keeps the tiles visible for the whole swivel.
                storyboard.Completed += _swivelHide_Completed;
                storyboard.Begin();
            });

        }

        /// <summary>
        /// Clearing currentSelector makes any later completion do nothing until a group view is
        /// opened again.
        /// </summary>
        void _swivelHide_Completed(object sender, EventArgs e)
        {
            // When the animation completes close the GroupView   
            if (currentSelector != null)
            {
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }
        /// <summary>
        /// Used by the single-tap template: the tapped item's DataContext is the Person, so the
        /// args list holds exactly one entry.
        /// </summary>
        private void UserChoose_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            //映射出被点击的对象
            Person person = (sender as ListBoxItem).DataContext as Person;

            //注册一个事件信息
            args = new ContactsChooseEventArgs();
            args.list.Add(person);

            dataBack(null, args);
            //弹出页面
            this.NavigationService.GoBack();
        }

        //获取联系人的回调
        private void Contacts_SearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            // When there are no results, a toast is shown and persons stays as it was; the
            // progress bar is hidden in both cases.
            if (e.Results != null && e.Results.Count() > 0)
            {
                persons = new List<Person>();

                foreach (var con in e.Results)
                {
                    // A contact without a picture gets the default image asset; otherwise the
                    // stream is decoded with background creation.
                    Stream imageStream = con.GetPicture();
                    BitmapImage bItmapImage = new BitmapImage();
                    if (imageStream == null)
                    {
                        bItmapImage = new BitmapImage() { CreateOptions = BitmapCreateOptions.BackgroundCreation, UriSource = new Uri("/Assets/img/common/defaultImg.png", UriKind.Relative) };
                    }
                    else
                    {
                        bItmapImage = new BitmapImage() { CreateOptions = BitmapCreateOptions.BackgroundCreation };
                        bItmapImage.SetSource(imageStream);
                    }
                    // FirstOrDefault yields the default DateTime when the contact has no birthday.
                    // The pinyin of the display name is handed to Person along with it.
                    Person person = new Person(con.DisplayName, con.Birthdays.FirstOrDefault(), PinyinHelper.GetPinyin(con.DisplayName), bItmapImage);//把联系人的姓名交给Person
                    persons.Add(person);
                }
                //绑定数据
                this.longListSelector_Contacts.ItemsSource = new PeopleByFirstName(persons);
            }
            else //没有联系人的时候提示
            {
                notification = new NotificationHelper();
                notification.CreateToast("无联系人！", "");
            }
            this.progressBar.Visibility = Visibility.Collapsed; //全局进度条
        }

        /// <summary>
        /// Collects every person whose IsChecked string equals "True"; for example, with three
        /// people and only the second checked, args.list holds one person. When persons is null or
        /// empty, no event is raised but the page still goes back.
        /// </summary>
        private void AppBarDone_Click(object sender, EventArgs e)
        {
            if(persons != null && persons.Count>0){
                //注册一个事件信息
                args = new ContactsChooseEventArgs();
                for(var i = 0; i < persons.Count; i++)
                {
                    if (persons[i].IsChecked == "True")
                    {
                        args.list.Add(persons[i]);
                    }
                }
                dataBack(null, args);
            }
           
            //弹出页面
            this.NavigationService.GoBack();
        }

        /// <summary>
        /// Returns to the previous page without raising DataBack.
        /// </summary>
        private void AppBarCancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }
    }
}
