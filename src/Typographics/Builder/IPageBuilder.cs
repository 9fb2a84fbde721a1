/*
 * Builds pages from a document builder context: SetContext returns the builder for chaining and
 * precedes Build.
 */
using System.Collections.Generic;
using LorneTro.Typographics.Models;

namespace LorneTro.Typographics.Builder
{
    public interface IPageBuilder
    {
        IPageBuilder SetContext(DocumentBuilderContext context);
        /// <summary>
        /// 生成目录
        /// </summary>
        /// <returns>The build.</returns>
        IEnumerable<IPage> Build();
    }
}
