using System.Collections.Generic;
using System.Linq;
using LorneTro.Models;

namespace LorneTro.Data
{
    /// <summary>
    /// 刻印模型仓储
    /// </summary>
    public interface ITypographicRepository
    {
        /// <summary>
        /// 获取列表
        /// </summary>
        IList<Typographic> Get();

        /// <summary>
        /// Gets the categories.
        /// </summary>
        /// <returns>The categories.</returns>
        IList<string> GetCategories();

        /// <summary>
        /// 查找刻印模型
        /// </summary>
        /// <param name="id">编号</param>
        Typographic Find(int id);

        /// <summary>
        /// 添加刻印模型
        /// </summary>
        /// <param name="item">刻印模型</param>
        void Add(Typographic item);

        /// <summary>
        /// 更新刻印模型
        /// </summary>
        /// <param name="item">刻印模型</param>
        void Update(Typographic item);

        /// <summary>
        /// 删除刻印模型
        /// </summary>
        /// <param name="item">刻印模型</param>
        void Delete(Typographic item);

        /// <summary>
        /// Imports from resources.
        /// </summary>
        /// <param name="resourceNames">Resource names.</param>
        void ImportFromResources(string[] resourceNames);
    }
}
