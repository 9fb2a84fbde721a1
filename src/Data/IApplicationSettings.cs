using System;
namespace LorneTro.Data
{
    /// <summary>
    /// 软件设置接口
    /// </summary>
    public interface IApplicationSettings : IDisposable
    {
        /// <summary>
        /// 获取刻印模型仓储
        /// </summary>
        /// <value>The typographics.</value>
        ITypographicRepository Typographics { get; }

        /// <summary>
        /// 设置值
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        void SetString(string key, string value);

        /// <summary>
        /// 获取值
        /// </summary>
        /// <returns>The value.</returns>
        /// <param name="key">Key.</param>
        string GetString(string key);

        /// <summary>
        /// Sets the bytes.
        /// </summary>
        /// <param name="key">Key.</param>
        /// <param name="value">Value.</param>
        void SetBytes(string key, byte[] value);

        /// <summary>
        /// Gets the bytes.
        /// </summary>
        /// <returns>The bytes.</returns>
        /// <param name="key">Key.</param>
        byte[] GetBytes(string key);
    }
}
