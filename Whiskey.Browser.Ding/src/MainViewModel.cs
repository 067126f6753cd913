/*
 * Holds the state of a tabbed browser window: an observable list of tabs, the selected tab, the
 * address box and commands for adding, closing and reordering tabs. AddTab builds each tab by
 * placing a WebKit control inside a WindowsFormsHost, wrapping that in a WebView, and hooking the
 * control's events so loading, title, favicon and URL changes update that tab. Later code reaches
 * the control by casting the tab's Content to WindowsFormsHost and its Child to IWebCore, so every
 * tab must be built by AddTab. Display order comes from each tab's Index, which the
 * collection-changed handler resets and the reorder command rewrites.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms.Integration;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Whiskey.Browser.Core;
using Whiskey.Browser.Core.Events;
using Whiskey.Browser.Core.Handlers;
using Whiskey.Browser.Ding.Tab;
using Whiskey.Browser.Utility.Graphics;

namespace Whiskey.Browser.Ding.ViewModel
{
    /// <summary>
    /// This class contains properties that the main View can data bind to.
    /// </summary>
    public class MainViewModel : ViewModelBase
    {
        public delegate void CreatedTabHandler(string targetUrl);

        private IWebView _selectedTab = null;
        /// <summary>
        /// Backing delegate for the CreatedTab event; the OnCreatedWindow handler in AddTab invokes
        /// it with the new window's target URL.
        /// </summary>
        private CreatedTabHandler CreatedTabAction;
        private bool _canMoveTabs;
        private bool _showAddButton;

        /// <summary>
        /// Initializes a new instance of the MainViewModel class.
        /// </summary>
        public MainViewModel()
        {
            ItemCollection = new ObservableCollection<IWebView>();
            ItemCollection.CollectionChanged += ItemCollection_CollectionChanged;
            // The first tab is added while the collection is empty, so AddTab starts it on the
            // home URL; UrlAddressBox is still null here, so the address box is not filled yet.
            AddTab();

            var view = CollectionViewSource.GetDefaultView(ItemCollection);
            // The default view sorts tabs by Index rather than by their position in
            // ItemCollection, which is what lets ReorderTabsCommandAction move tabs by changing
            // Index alone.
            view.SortDescriptions.Add(new SortDescription("Index", ListSortDirection.Ascending));

            CanMoveTabs = true;
            ShowAddButton = true;

            ReorderTabsCommand = new RelayCommand<TabReorder>(ReorderTabsCommandAction);
            CloseTabCommand = new RelayCommand<IWebView>(CloseTabCommandAction);
            AddTabCommand = new RelayCommand(AddTabCommandAction);
        }

        public RelayCommand<TabReorder> ReorderTabsCommand { get; set; }

        public RelayCommand<IWebView> CloseTabCommand { get; set; }

        public RelayCommand AddTabCommand { get; set; }

        public ObservableCollection<IWebView> ItemCollection { get; set; }

        /// <summary>
        /// 创建标签页事件。
        /// </summary>
        public event CreatedTabHandler CreatedTab
        {
            add
            {
                CreatedTabAction += value;
            }
            remove
            {
                CreatedTabAction -= value;
            }
        }

        /// <summary>
        /// 标签控件
        /// </summary>
        public ChromeTabControl TabControl { get; set; }

        /// <summary>
        /// 地址输入框
        /// </summary>
        public TextBox UrlAddressBox { get; set; }

        /// <summary>
        /// 标签页。
        /// </summary>
        public IWebView SelectedTab
        {
            get
            {
                return _selectedTab;
            }

            set
            {
                if (_selectedTab != value)
                {
                    // Set stores the value and raises PropertyChanged, and is skipped when the tab
                    // is unchanged.
                    Set(() => SelectedTab, ref _selectedTab, value);
                }

                // Runs even when the same tab is selected again, so reselecting a tab still copies
                // its current PageUrl into the address box.
                if (_selectedTab != null && UrlAddressBox != null)
                {
                    var host = (WindowsFormsHost)_selectedTab.Content;
                    var webCore = (IWebCore)host.Child;
                    UrlAddressBox.Text = webCore.PageUrl;
                }
            }
        }

        /// <summary>
        /// 窗口移动。
        /// </summary>
        public bool CanMoveTabs
        {
            get
            {
                return _canMoveTabs;
            }
            set
            {
                if (_canMoveTabs != value)
                {
                    Set(() => CanMoveTabs, ref _canMoveTabs, value);
                }
            }
        }

        /// <summary>
        /// 十字按钮。
        /// </summary>
        public bool ShowAddButton
        {
            get
            {
                return _showAddButton;
            }
            set
            {
                if (_showAddButton != value)
                {
                    Set(() => ShowAddButton, ref _showAddButton, value);
                }
            }
        }

        /// <summary>
        /// 添加标签页。
        /// </summary>
        public void AddTab(string url = null)
        {
            var webKit = new WebKit();
            var img = new System.Windows.Controls.Image();

            // Each handler casts the sender to IWebCore and reaches the tab through
            // webCore.WebView, which is assigned further down before the tab is added.
            webKit.OnStart += (s, e) =>
            {
                IWebCore webCore = (IWebCore)s;
                if (webCore != null)
                {
                    // 设置地址框的值
                    SetUrlAddress(webCore, e.Url);
                    // 显示载入进度条
                    webCore.WebView.Icon = new MahApps.Metro.Controls.ProgressRing()
                    {
                        IsActive = true,
                        Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(114, 114, 114)),
                        Width = 20,
                        Height = 20,
                    };
                    // 显示载入动画
                    webCore.WebView.IsNavigating = true;
                    // 显示载入文字
                    webCore.WebView.Name = "页面加载中…";
                }
            };

            webKit.OnCompleted += (s, e) =>
            {
                IWebCore webCore = (IWebCore)s;
                if (webCore != null)
                {
                    // 关闭载入动画
                    webCore.WebView.IsNavigating = false;
                    // 关闭载入文字
                    webCore.WebView.Name = e.Title == "about:blank" ? "打开新的标签页" : e.Title;
                }
            };

            webKit.OnCreatedWindow += (s, e) =>
            {
                // Hands the new window's target URL to CreatedTab subscribers; this class does not
                // open a tab for it here.
                CreatedTabAction(e.TargetUrl);
                return;
            };

            webKit.OnStateChange += (s, e) =>
            {
                IWebCore webCore = (IWebCore)s;
                if (webCore != null)
                {
                    // 设置地址框的值
                    SetUrlAddress(webCore, e.Url);
                }
            };

            webKit.OnFaviconLoad += (s, e) =>
            {
                IWebCore webCore = (IWebCore)s;
                if (webCore != null)
                {
                    if (e.Icon != null)
                    {
                        // img is created once per tab and reused by every favicon load;
                        // Dispatcher.Invoke runs the update on the thread that owns img.
                        img.Dispatcher.Invoke(new Action(() =>
                        {
                            // icon
                            img.Source = ImageHelper.ConvertToBitmapSource(e.Icon);
                            img.Width = 15;
                            img.Height = 15;
                            webCore.WebView.Icon = img;
                        }));
                    }
                    else
                    {
                        img.Dispatcher.Invoke(new Action(() =>
                        {
                            // icon
                            img.Source = new BitmapImage(new Uri("Resources/logo_57x54.ico", UriKind.RelativeOrAbsolute));
                            img.Width = 15;
                            img.Height = 15;
                            webCore.WebView.Icon = img;
                        }));
                    }
                }
            };

            webKit.OnClose += (s, e) =>
            {
                IWebCore webCore = (IWebCore)s;
                if (webCore != null)
                {
                    CloseTabCommandAction(webCore.WebView);
                }
            };

            webKit.OnClose += (s, e) =>
            {
                IWebCore webCore = (IWebCore)s;
                if (webCore != null && TabControl != null)
                {
                    // Queues the close on the tab control's dispatcher; this handler does nothing
                    // while TabControl is unset.
                    TabControl.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        CloseTabCommandAction(webCore.WebView);
                    }));
                }
            };

            webKit.HomeUrl = BrowserSettings.HomeURL;

            // 把浏览器嵌套到WindowsFormsHost中
            var host = new WindowsFormsHost();
            host.Child = webKit;
            IWebView webView;
            // Three cases: the first tab with no URL loads the home URL behind a spinner, a later
            // tab with no URL opens about:blank with no icon, and an explicit URL loads behind a
            // spinner.
            if (url == null && ItemCollection.Count == 0)
            {
                webKit.StartLoad = BrowserSettings.HomeURL;
                webView = new WebView(new MahApps.Metro.Controls.ProgressRing()
                {
                    IsActive = true,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(114, 114, 114)),
                    Width = 20,
                    Height = 20,
                }, "载入中…", host, true);
            }
            else if(url == null)
            {
                webKit.StartLoad = "about:blank";
                webView = new WebView(null, "打开新的标签页", host, true);
            }
            else
            {
                webKit.StartLoad = url;
                webView = new WebView(new MahApps.Metro.Controls.ProgressRing()
                {
                    IsActive = true,
                    Foreground = new SolidColorBrush(System.Windows.Media.Color.FromRgb(114, 114, 114)),
                    Width = 20,
                    Height = 20,
                }, "载入中…", host, true);
            }

            // Links the control back to its tab so the event handlers above can update it.
            webKit.WebView = webView;
            // Adding fires ItemCollection_CollectionChanged, which gives the new tab an Index
            // equal to its position, so it sorts last.
            ItemCollection.Add(webView);

            SelectedTab = webView;
        }

        /// <summary>
        /// 设置地址框的值
        /// </summary>
        /// <param name="webCore">核心类</param>
        /// <param name="url">地址</param>
        private void SetUrlAddress(IWebCore webCore, string url)
        {
            if (UrlAddressBox != null && _selectedTab != null)
            {
                var host = (WindowsFormsHost)_selectedTab.Content;
                if (host != null)
                {
                    var curWebCore = (IWebCore)host.Child;
                    // Updates the address box only when the reporting control has the same hash
                    // code as the selected tab's control, so loads in background tabs leave the
                    // box unchanged.
                    if (curWebCore.GetHashCode() == webCore.GetHashCode())
                    {
                        // 设置地址框的值
                        UrlAddressBox.Text = url;
                    }
                }
            }
        }

        private void AddTabCommandAction()
        {
            AddTab();
        }

        private void CloseTabCommandAction(IWebView vm)
        {
            // Both OnClose handlers end here, so a tab that is already closed is left alone.
            if (!ItemCollection.Contains(vm))
                return;
            var host = (WindowsFormsHost)vm.Content;
            var webKit = (IWebCore)host.Child;
            // The control is disposed before the tab is removed; removal then re-indexes the
            // remaining tabs through CollectionChanged.
            webKit.CommandDispose();
            ItemCollection.Remove(vm);
        }

        private void ReorderTabsCommandAction(TabReorder reorder)
        {
            var view = CollectionViewSource.GetDefaultView(ItemCollection);

            int oldIndex = reorder.FromIndex;
            int newIndex = reorder.ToIndex;

            // Works on a copy sorted by Index, so FromIndex and ToIndex are display positions, and
            // they must be valid indexes into this list or the indexing below throws.
            var list = view.SourceCollection.Cast<IWebView>().OrderBy(x => x.Index).ToList();

            // Example with Indexes 0 to 3 and a move from 1 to 3: the moved tab takes Index 3, the
            // loop below lowers positions 2 and 3 to 1 and 2, and the order becomes old 0, old 2,
            // old 3, old 1. Moving 3 to 1 instead gives the moved tab Index 1 and raises positions
            // 1 and 2 to 2 and 3.
            list[oldIndex].Index = list[newIndex].Index;
            if (newIndex > oldIndex)
            {
                for (int i = oldIndex + 1; i <= newIndex; i++)
                    list[i].Index = list[i].Index - 1;
            }
            else if (oldIndex > newIndex)
            {
                for (int i = newIndex; i < oldIndex; i++)
                    list[i].Index = list[i].Index + 1;
            }

            // Index changes alone do not re-sort the view, so Refresh reapplies the Index sort.
            view.Refresh();
        }

        private void ItemCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Sets every tab's Index back to its position in ItemCollection after each add or
            // remove, which also discards any order made by ReorderTabsCommandAction.
            foreach (var tab in ItemCollection)
            {
                tab.Index = ItemCollection.IndexOf(tab);
            }
        }
    }
}
