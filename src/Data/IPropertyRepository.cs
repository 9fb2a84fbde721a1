/*
 * Key-based access to stored property values, read as strings, raw bytes or 64-bit integers and
 * written as bytes.
 */
using LorneTro.Models;

namespace LorneTro.Data
{
    /// <summary>
    /// 属性仓储接口
    /// </summary>
    public interface IPropertyRepository
    {
        string GetString(string key);

        byte[] GetBytes(string key);

        byte[] GetDouble(string key);

        long GetInt64(string key);

        void SetBytes(string key, byte[] value);
    }
}
