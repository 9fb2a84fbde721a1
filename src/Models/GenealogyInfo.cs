using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;

namespace LorneTro.Models
{
    /// <summary>
    /// 保存族谱术数，版本等信息
    /// </summary>
    public class GenealogyInfo
    {
        /// <summary>
        /// 族谱术数
        /// </summary>
        public virtual string Category {
            get; set;
        }

        /// <summary>
        /// 系统版本号
        /// </summary>
        public virtual int Version {
            get; set;
        }

        /// <summary>
        /// 从JSON反序列化创建（当前始终返回 null）
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static GenealogyInfo FromJson(string json)
        {
            // The json argument is never read, so every caller gets null and must handle it.
            return null;
        }
    }
}
