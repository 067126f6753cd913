/*
 * Carries one drag move as two display indices; ChromeTabControl builds it and hands it to its
 * ReorderTabsCommand.
 */
namespace Whiskey.Browser.Ding.Tab
{
    /// <summary>
    /// 标签页的移动：从显示位置 FromIndex 移到显示位置 ToIndex。
    /// </summary>
    public class TabReorder
    {
        public TabReorder(int fromIndex, int toIndex)
        {
            FromIndex = fromIndex;
            ToIndex = toIndex;
        }

        public int FromIndex { get; private set; }

        public int ToIndex { get; private set; }
    }
}
