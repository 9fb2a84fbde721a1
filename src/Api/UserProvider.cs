/*
 * Talks to the user endpoints of the app's HTTP API: a GET for a user's profile, and JSON POSTs
 * for registration and login. The POST methods serialize the request with Newtonsoft.Json, send it
 * as UTF-8, decode the UTF-8 reply and read its status envelope. Any code other than 200 becomes
 * an exception that carries the server's message.
 */
using System;
using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Text;
using LorneTro.Api.Models;

namespace LorneTro.Api
{
    public class UserProvider
    {
        private static string BaseURI => LorneTro.Services.AppService.BaseURI;

        private const string RegisterURI = "/register";

        private const string LoginURI = "/userLogin";

        public void Pay()
        {
            
        }
        /// <summary>
        /// The profile comes from BaseURI + "/getUserInfo/{id}", and the envelope code is not
        /// consulted.
        /// </summary>
        public User GetUser(int id)
        {
            //根据会员编号获取
            string requestUri = BaseURI + "/getUserInfo" + string.Format("/{0}", id);

            using (var web = new WebClient())
            {
                using (var sm = web.OpenRead(requestUri))
                {
                    var sr = new StreamReader(sm);
                    string str = sr.ReadToEnd();
                    var result = JsonConvert.DeserializeObject<DataResult<User>>(str);
                    return result.Data;
                }
            }
        }

        public void Register(UserRegisterRequest user)
        {
            string requestUri = BaseURI + RegisterURI;

            using (WebClient web = new WebClient())
            {
                string postdata = JsonConvert.SerializeObject(user);

                byte[] bytes = Encoding.UTF8.GetBytes(postdata);

                web.Headers.Add("Content-Type", "application/json");
                web.Headers.Add("ContentLength", bytes.Length.ToString());

                // UploadData sends the bytes as the POST body and returns the raw response bytes.
                var result = web.UploadData(requestUri, "POST", bytes);

                postdata = Encoding.UTF8.GetString(result);

                var data = JsonConvert.DeserializeObject<StatusResult>(postdata);

                // Any non-200 code surfaces as System.Exception with the server's msg text, so
                // callers must catch it.
                if (data.Code != 200)
                    throw new System.Exception(data.Message);
            }
        }

        public LoginResult Login(UserLoginRequest request)
        {
            string requestUri = BaseURI + LoginURI;

            using (WebClient web = new WebClient())
            {
                string postdata = JsonConvert.SerializeObject(request);

                byte[] bytes = Encoding.UTF8.GetBytes(postdata);

                web.Headers.Add("Content-Type", "application/json");
                web.Headers.Add("ContentLength", bytes.Length.ToString());

                var result = web.UploadData(requestUri, "POST", bytes);

                postdata = Encoding.UTF8.GetString(result);

                // On success the reply's "data" carries user_id and name, which are bound into
                // LoginResult.
                var data = JsonConvert.DeserializeObject<DataResult<LoginResult>>(postdata);

                if (data.Code != 200)
                    throw new System.Exception(data.Message);

                return data.Data;
            }
        }
    }
}
