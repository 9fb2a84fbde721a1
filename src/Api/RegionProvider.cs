/*
 * Reads address hierarchy lists, site links and surnames from the app's HTTP API. Each method
 * builds a URL from the shared base, opens a blocking WebClient stream, reads the whole body as
 * text and deserializes it with Newtonsoft.Json. The address calls chain: a province's Id feeds
 * GetCities, a city's Id feeds GetAreas, and an area's Id feeds GetStreets, each passed as the pid
 * query value. Flat lists are read from a top-level "data" array, while link lists come wrapped in
 * a paged envelope.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Net;
using LorneTro.Api.Models;

namespace LorneTro.Api
{
    /// <summary>
    /// 地区提供器
    /// </summary>
    public class RegionProvider
    {
        /// <summary>
        /// Evaluated on each access, so every request uses the current base from AppService.
        /// </summary>
        private static string BaseURI => LorneTro.Services.AppService.BaseURI;

        /// <summary>
        /// 省列表URI模式
        /// </summary>
        private const string GetProvincesURI = "/www/address/getProvince";
        /// <summary>
        /// 市列表URI模式
        /// </summary>
        private const string GetCitiesURI = "/www/address/getCity";

        private const string GetAreasURI = "/www/address/getArea";

        private const string GetStreetsURI = "/www/address/getStreet";

        /// <summary>
        /// Path segment that is followed by "/{count}" for the link list.
        /// </summary>
        private const string GetLinksURI = "/linkList";

        private const string GetLinkInfoURI = "/linkInfo";

        /// <summary>
        /// Takes a "code" query value rather than a path segment.
        /// </summary>
        private const string GetSurnamesURI = "/www/xin/get_xin";


        /// <summary>
        /// 获取省份列表
        /// </summary>
        public IEnumerable<Province> GetProvinces()
        {
            string requestUri = BaseURI + GetProvincesURI;

            // A new client is created for each call and disposed with the using block, so calls
            // share no client state.
            using (WebClient web = new WebClient())
            {
                // OpenRead blocks until the response stream is available and throws a WebException
                // on network or HTTP errors.
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    // Only the "data" array is bound; "code" and "msg" on the same object are not
                    // part of this shape.
                    var result = JsonConvert.DeserializeObject<ArrayResult<Province>>(str);
                    return result.Data;
                }
            }
        }

        /// <summary>
        /// 获取指定省份的城市列表
        /// </summary>
        /// <param name="provinceId">省份ID</param>
        public IEnumerable<City> GetCities(int provinceId)
        {
            // GetCities(3) requests BaseURI + "/www/address/getCity?pid=3".
            string requestUri = BaseURI + GetCitiesURI + string.Format("?pid={0}", provinceId);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<ArrayResult<City>>(str);
                    return result.Data;
                }
            }
        }

        /// <summary>
        /// 获取指定城市的区域列表
        /// </summary>
        /// <param name="cityId">城市ID</param>
        public IEnumerable<Area> GetAreas(int cityId)
        {
            // Uses the same pid parameter as GetCities, here carrying a city Id.
            string requestUri = BaseURI + GetAreasURI + string.Format("?pid={0}", cityId);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<ArrayResult<Area>>(str);
                    return result.Data;
                }
            }
        }

        /// <summary>
        /// 获取指定区域的街道列表
        /// </summary>
        /// <param name="areaId">区域ID</param>
        public IEnumerable<Street> GetStreets(int areaId)
        {
            // The pid here is an area Id taken from GetAreas.
            string requestUri = BaseURI + GetStreetsURI + string.Format("?pid={0}", areaId);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<ArrayResult<Street>>(str);
                    return result.Data;
                }
            }
        }

        public IEnumerable<LinkInfo> GetLinks(int count)
        {
            // GetLinks(10) requests BaseURI + "/linkList/10", so the count is sent in the path.
            string requestUri = BaseURI + GetLinksURI + string.Format("/{0}", count);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<DataResult<PagedArrayResult<LinkInfo>>>(str);
                    // The envelope's "data" holds the page object, and its own "data" is the link
                    // array; total and paging fields are dropped.
                    return result.Data.Data;
                }
            }
        }

        public LinkInfo GetLinkInfo(int id)
        {
            string requestUri = BaseURI + GetLinkInfoURI + string.Format("/{0}", id);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    // create_time and update_time must parse as dates, because LinkInfo types them
                    // as DateTime.
                    var result = JsonConvert.DeserializeObject<DataResult<LinkInfo>>(str);
                    return result.Data;
                }
            }
        }

        public IEnumerable<Surname> GetSurnames(string code)
        {
            // For code "x" the URL ends in "/www/xin/get_xin?code=x", with the value joined as
            // given.
            string requestUri = BaseURI + GetSurnamesURI + "?code=" + code;

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<ArrayResult<Surname>>(str);
                    return result.Data;
                }
            }
        }
    }
}
