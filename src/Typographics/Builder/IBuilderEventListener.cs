using System.Collections.Generic;
using LorneTro.Typographics.Elements;
using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder
{
    /// <summary>
    /// Receives build callbacks. SetModel and SetCellSize return the listener, so they chain before
    /// building.
    /// </summary>
    public interface IBuilderEventListener
    {
        /// <summary>
        /// 设置模型
        /// </summary>
        /// <param name="model">Model.</param>
        IBuilderEventListener SetModel(TypographicElement model);

        /// <summary>
        /// 设置单元格大小
        /// </summary>
        /// <param name="cellSize">Cell size.</param>
        IBuilderEventListener SetCellSize(System.Windows.Size cellSize);

        /// <summary>
        /// 目录完成
        /// </summary>
        /// <param name="page">Page.</param>
        void LevelsAdded(Page page);

        /// <summary>
        /// 标题完成
        /// </summary>
        /// <param name="page">Page.</param>
        void TitleAdded(Page page);

        /// <summary>
        /// Each node arrives together with the one added before it.
        /// </summary>
        void NodeAdded(Node node, Node lastNode);

        /// <summary>
        /// Called for every page added after the first.
        /// </summary>
        void PageAppended(Page page);
        /// <summary>
        /// 完成事件
        /// </summary>
        /// <param name="pages">Pages.</param>
        /// <param name="lastPage">Last page.</param>
        void Finished(IEnumerable<Page> pages, Page lastPage);

        /// <summary>
        /// Notifies the group done.
        /// </summary>
        /// <param name="group">Group.</param>
        /// <param name="lastPage">Last page.</param>
        void NotifyGroupDone(MemberGroup group, Page lastPage);
    }
}
