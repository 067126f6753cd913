/*
 * Wires the main window's address box and toolbar to the web core inside the selected tab. The
 * constructor hands the tab control and address box to the view model held in DataContext, and
 * turns each CreatedTab event into a new tab, queued through the Dispatcher. Every toolbar and key
 * handler routes its command through OnSelectedCore, which finds the selected tab's IWebCore.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;
using System.Windows.Input;
using Whiskey.Browser.Core;
using Whiskey.Browser.Ding.ViewModel;

namespace Whiskey.Browser.Ding
{
    /// <summary>
    /// 浏览器主窗口。
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();

            // DataContext must already hold a MainViewModel once InitializeComponent returns; any
            // other object makes this cast throw.
            var viewModel = (MainViewModel)DataContext;
            viewModel.TabControl = Tabs;
            viewModel.UrlAddressBox = UrlAddressBox;
            // 页面打开的新窗口成为新的标签页
            viewModel.CreatedTab += targetUrl => Dispatcher.BeginInvoke(new Action(() => viewModel.AddTab(targetUrl)));
        }

        /// <summary>
        /// 对当前标签页的核心执行命令。
        /// </summary>
        private void OnSelectedCore(Action<IWebCore> command)
        {
            var tab = ((MainViewModel)DataContext).SelectedTab;
            // With no tab selected the command is dropped silently.
            if (tab != null)
            {
                // A tab's Content must be a WindowsFormsHost whose Child is the IWebCore; any
                // other content makes one of the casts throw.
                command((IWebCore)((WindowsFormsHost)tab.Content).Child);
            }
        }

        private void UrlAddressBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Only Enter loads the typed text; other keys just edit the box.
            if (e.Key == Key.Enter)
            {
                OnSelectedCore(core => core.LoadURL(UrlAddressBox.Text));
            }
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            OnSelectedCore(core => core.CommandBack());
        }

        private void Forward_Click(object sender, RoutedEventArgs e)
        {
            OnSelectedCore(core => core.CommandForward());
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            OnSelectedCore(core => core.CommandRefresh());
        }

        private void Home_Click(object sender, RoutedEventArgs e)
        {
            OnSelectedCore(core => core.CommandHome());
        }
    }
}
