using LorneTro.Typographics.Models;
using LorneTro.Typographics.Utils;

namespace LorneTro.Typographics.Builder
{
    /// <summary>
    /// 分页请求处理器
    /// </summary>
    public interface IPageRequestHandler
    {
        /// <summary>
        /// 请求新的一页
        /// </summary>
        /// <returns>新的页.</returns>
        /// <param name="node">指定的节点</param>
        /// <param name="last">最后一页</param>
        Page Request(Node node, Page last);
    }
}
