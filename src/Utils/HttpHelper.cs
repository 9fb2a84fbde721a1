/*
 * Blocking HTTP helpers built on WebClient, each call creating and disposing its own client. GET
 * returns the body as text. The POST variants send an empty body, a key=value form body or JSON,
 * and decode the reply as UTF-8. The generic overloads run the text variant and deserialize with
 * Json.NET, returning default(TResult) when the reply is null or empty. Upload and DownloadFile
 * move whole files through WebClient.
 */
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace LorneTro.Utils
{
    class HttpHelper
    {
        public string Get(string url)
        {
            using (var client = new WebClient())
            {
                using (var stream = client.OpenRead(url))
                {
                    // StreamReader with its default encoding: UTF-8 unless a byte order mark says
                    // otherwise, whatever charset the response declares.
                    return new StreamReader(stream).ReadToEnd();
                }
            }
        }

        public TResult Get<TResult>(string url)
        {
            var response = Get(url);
            // A null or empty body returns default(TResult), null for reference types, without
            // calling Json.NET.
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<TResult>(response);
            }

            return default(TResult);
        }

        /// <summary>
        /// Http(POST)请求
        /// </summary>
        /// <param name="url"></param>
        /// <returns></returns>
        public string Post(string url)
        {
            using (var client = new WebClient())
            {
                // Posts a zero-length body and returns the reply decoded as UTF-8.
                var result = client.UploadData(url, "POST", new byte[0]);
                return Encoding.UTF8.GetString(result);
            }
        }

        public TResult Upload<TResult>(string url, string fileName)
        {
            using (var client = new WebClient())
            {
                var result = client.UploadFile(url, fileName);

                // The reply bytes are decoded as UTF-8 and handed to Json.NET; unlike
                // Get<TResult>, an empty reply is not handled separately.
                return JsonConvert.DeserializeObject<TResult>(Encoding.UTF8.GetString(result));
            }
        }

        public void DownloadFile(string url, string fileName, DownloadProgressChangedEventHandler downloadProgressChangedEvent)
        {
            using (var client = new WebClient())
            {
                // The handler is attached only when one is given, and it is released with the
                // client when the call returns.
                if (downloadProgressChangedEvent != null)
                {
                    client.DownloadProgressChanged += downloadProgressChangedEvent;
                }
                
                client.DownloadFile(url, fileName);
            }
        }

        /// <summary>
        /// Http(POST)请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public string Post(string url, IDictionary<string, string> values)
        {
            using (var client = new WebClient())
            {
                var stringBuilder = new StringBuilder();
                // Pairs are joined with & in dictionary enumeration order. Only values are escaped
                // with Uri.EscapeDataString; keys go in as given, and a null value yields key=.
                // For example, {a: "x y", b: null} gives a=x%20y&b=. A null or empty dictionary
                // sends an empty body.
                if (values != null && values.Count > 0)
                {
                    foreach (var keyValuePair in values)
                    {
                        if (stringBuilder.Length > 0)
                        {
                            stringBuilder.Append("&");
                        }
                        string str = keyValuePair.Value;
                        if (str != null)
                        {
                            str = System.Uri.EscapeDataString(str);
                        }
                        stringBuilder.Append(keyValuePair.Key + "=" + str);
                    }
                }
                var body = stringBuilder.ToString();
                var byteArray = Encoding.UTF8.GetBytes(body);
                client.Headers.Add("Content-Type", "text/html;charset=utf-8");
                var result = client.UploadData(url, "POST", byteArray);
                return Encoding.UTF8.GetString(result);
            }
        }

        /// <summary>
        /// Http(POST)请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public string Post(string url, object data)
        {
            using (var client = new WebClient())
            {
                // The object is serialized with Json.NET default settings, and its UTF-8 bytes
                // form the body.
                var text = JsonConvert.SerializeObject(data);
                var byteArray = Encoding.UTF8.GetBytes(text);
                client.Headers.Add("Content-Type", "application/json");
                client.Headers.Add("ContentLength", byteArray.Length.ToString());
                var result = client.UploadData(url, "POST", byteArray);
                text = Encoding.UTF8.GetString(result);
                return text;
            }
        }

        /// <summary>
        /// Http(POST)请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public TResult Post<TResult>(string url, object data)
        {
            // A null or empty reply gives default(TResult).
            var response = Post(url, data);
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<TResult>(response);
            }

            return default(TResult);
        }

        /// <summary>
        /// Http(POST)请求
        /// </summary>
        /// <typeparam name="TResult"></typeparam>
        /// <param name="url"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public TResult Post<TResult>(string url, IDictionary<string, string> values)
        {
            // Same empty-reply rule as the JSON overload, over the form-encoded post.
            var response = Post(url, values);
            if (!string.IsNullOrEmpty(response))
            {
                return JsonConvert.DeserializeObject<TResult>(response);
            }

            return default(TResult);
        }
    }
}
