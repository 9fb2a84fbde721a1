/*
 * Fetches resource records from the app's HTTP API, one by id or a list sized by count, using the
 * same blocking WebClient and Newtonsoft.Json pattern as the other providers.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Net;
using LorneTro.Api.Models;

namespace LorneTro.Api
{
    /// <summary>
    /// 资源提供器
    /// </summary>
    public class SourceProvider
    {
        /// <summary>
        /// Read from AppService on every access.
        /// </summary>
        private static string BaseURI => LorneTro.Services.AppService.BaseURI;

        /// <summary>
        /// 获取列表URI模式
        /// </summary>
        private const string GetItemsURI = "/zyList";

        private const string GetDetailsURI = "/zyInfo";

        public SourceInfo GetDetails(int id)
        {
            // GetDetails(7) requests BaseURI + "/zyInfo/7".
            string requestUri = BaseURI + GetDetailsURI + string.Format("/{0}", id);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    // Fields map through the zy_ keys on SourceInfo, and list_order stays a string
                    // there.
                    var result = JsonConvert.DeserializeObject<DataResult<SourceInfo>>(str);
                    return result.Data;
                }
            }
        }

        /// <summary>
        /// 获取列表
        /// </summary>
        public IEnumerable<SourceInfo> GetItems(int count)
        {
            // The count is a path segment: GetItems(20) requests BaseURI + "/zyList/20".
            string requestUri = BaseURI + GetItemsURI + string.Format("/{0}", count);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<DataResult<PagedArrayResult<SourceInfo>>>(str);
                    // Unwraps the envelope's "data", then the page's "data" array; paging totals
                    // are discarded.
                    return result.Data.Data;
                }
            }
        }
    }
}
