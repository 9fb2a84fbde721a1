/*
 * Fetches advertisements from the app's HTTP API with a blocking WebClient read and
 * Newtonsoft.Json, either one by id or a list unwrapped from a paged envelope.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;
using System.Net;
using LorneTro.Api.Models;

namespace LorneTro.Api
{
    public class AdvertisementProvider
    {
        private static string BaseURI => LorneTro.Services.AppService.BaseURI;

        private const string GetAdvertisementsURI = "/adList";

        private const string GetAdvertisementURI = "/adInfo";

        public Advertisement GetAdvertisement(int id)
        {
            // For id 5 this requests BaseURI + "/adInfo/5"; the base is read from AppService on
            // every call, so a changed base takes effect at once.
            string requestUri = BaseURI + GetAdvertisementURI + string.Format("/{0}", id);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    // The single item sits in the envelope's "data" field, and the status code is
                    // not inspected here.
                    var result = JsonConvert.DeserializeObject<DataResult<Advertisement>>(str);
                    return result.Data;
                }
            }
        }

        public IEnumerable<Advertisement> Get(int count)
        {
            string requestUri = BaseURI + GetAdvertisementsURI + string.Format("/{0}", count);

            using (WebClient web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<DataResult<PagedArrayResult<Advertisement>>>(str);
                    // The list is two levels deep: the envelope's "data" holds the page object,
                    // whose own "data" holds the array.
                    return result.Data.Data;
                }
            }
        }
    }
}
