/*
 * Lets the user reorder tabs by dragging with the mouse. The button press records the tab under
 * the pointer, but only while CanMoveTabs is true. The release finds the tab under the pointer. If
 * the two tabs differ and the command accepts it, ReorderTabsCommand runs with both display
 * indices. The Preview overrides see each click as it tunnels down, before the tab items handle
 * it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Whiskey.Browser.Ding.Tab
{
    /// <summary>
    /// 标签控件：CanMoveTabs 为 true 时，可以用鼠标把标签页拖到另一个标签页的位置，
    /// 然后以两个显示位置的 TabReorder 执行 ReorderTabsCommand。
    /// </summary>
    public class ChromeTabControl : TabControl
    {
        public static readonly DependencyProperty CanMoveTabsProperty =
            DependencyProperty.Register("CanMoveTabs", typeof(bool), typeof(ChromeTabControl));

        public static readonly DependencyProperty ReorderTabsCommandProperty =
            DependencyProperty.Register("ReorderTabsCommand", typeof(ICommand), typeof(ChromeTabControl));

        /// <summary>
        /// The tab pressed on. It is null when the press missed every tab or dragging is off, and
        /// it is reset on each release.
        /// </summary>
        private TabItem _draggedTab;

        /// <summary>
        /// 是否可以拖动标签页。
        /// </summary>
        public bool CanMoveTabs
        {
            get { return (bool)GetValue(CanMoveTabsProperty); }
            set { SetValue(CanMoveTabsProperty, value); }
        }

        /// <summary>
        /// 标签页拖到新位置时执行的命令，参数为 TabReorder。
        /// </summary>
        public ICommand ReorderTabsCommand
        {
            get { return (ICommand)GetValue(ReorderTabsCommandProperty); }
            set { SetValue(ReorderTabsCommandProperty, value); }
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            // ContainerFromElement climbs from the clicked element to the TabItem holding it. A
            // press outside any tab header, for example in the page content, gives null, so no
            // drag starts.
            _draggedTab = CanMoveTabs ? ContainerFromElement((DependencyObject)e.OriginalSource) as TabItem : null;
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            var target = ContainerFromElement((DependencyObject)e.OriginalSource) as TabItem;
            // A release on the tab that was pressed is a plain click, so nothing is reordered.
            if (_draggedTab != null && target != null && target != _draggedTab && ReorderTabsCommand != null)
            {
                // 显示位置：Items 是按 Index 排序的视图
                var reorder = new TabReorder(ItemContainerGenerator.IndexFromContainer(_draggedTab), ItemContainerGenerator.IndexFromContainer(target));
                // The command can turn the move down; in that case nothing happens.
                if (ReorderTabsCommand.CanExecute(reorder))
                {
                    ReorderTabsCommand.Execute(reorder);
                }
            }
            // The field is cleared on every release, so a later release without a press on a tab
            // can't reuse an old one.
            _draggedTab = null;
        }
    }
}
