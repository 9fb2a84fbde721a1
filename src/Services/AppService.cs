/*
 * Wraps the family-tree web service's HTTP API for the desktop client. It covers registration and
 * login, user and balance lookups, cloud upload, listing, download and deletion of tree files,
 * update checks, QR-code payments and order queries, and lookup lists such as regions, links,
 * adverts and surnames. Every call builds a URL from BaseURI plus a path, sends it through the
 * HttpHelper held by the instance, and maps the JSON reply onto a result type. Calls made for the
 * signed-in user read Platform.User at call time, and many of them turn a failed status code into
 * a thrown Exception that carries the server's message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Ionic.Zip;

using LorneTro.Api;
using LorneTro.Api.Models;
using LorneTro.Utils;

namespace LorneTro.Services
{
    /// <summary>
    /// 与族谱网服务端通信。
    /// </summary>
    public class AppService
    {
        /// <summary>
        /// BaseURI is read on every access because the property is expression-bodied, so changing
        /// LORNETRO_SERVER_URL redirects later calls; when the variable is unset, a built-in
        /// default host is used. Every path below starts with a slash, so the value should not end
        /// with one.
        /// </summary>
        internal static string BaseURI => Environment.GetEnvironmentVariable("LORNETRO_SERVER_URL") ?? "http://www.familytree.example";
        /// <summary>
        /// These are paths relative to BaseURI; other endpoints are written inline in their
        /// methods.
        /// </summary>
        const string RegisterURI = "/register";
        const string LoginURI = "/userLogin";

        const string GetAdvertisementsURI = "/adList";
        const string GetAdvertisementURI = "/adInfo";
        const string GetProvincesURI = "/www/address/getProvince";
        const string GetCitiesURI = "/www/address/getCity";
        const string GetAreasURI = "/www/address/getArea";
        const string GetStreetsURI = "/www/address/getStreet";
        const string GetLinksURI = "/linkList";
        const string GetLinkInfoURI = "/linkInfo";
        const string GetSurnamesURI = "/www/xin/get_xin";

        /// <summary>
        /// All requests made through this instance share this one helper.
        /// </summary>
        private readonly HttpHelper http = new HttpHelper();

        /// <summary>
        /// The instance is created during type initialization, so Instance never returns null.
        /// </summary>
        private static readonly AppService _instance = new AppService();

        /// <summary>
        /// 获取单件服务引用。
        /// </summary>
        public static AppService Instance
        {
            get { return _instance; }
        }

        // 如果操作结果不成功，抛出异常
        private void EnsureResultSuccess(StatusResult result)
        {
            if (result.Code != 200)
            {
                throw new Exception(result.Message);
            }
        }

        /// <summary>
        /// 核查账号是否可以上传
        /// </summary>
        /// <returns></returns>
        public bool CheckIfUploadDisabled()
        {
            // When no user is signed in, the null user id formats as an empty string, so the
            // server receives an empty user_id.
            var url = string.Format("{0}/www/user/disableUpload?user_id={1}", BaseURI, Platform.User?.UserId);
            var result = this.http.Get<DataResult<string>>(url);
            if (result.Code != 200)
            {
                throw new Exception(result.Message);
            }
            // The server answers with the text 是 when uploads are disabled. Any other text,
            // including null, yields false.
            return string.Compare(result.Data, "是") == 0;
        }

        /// <summary>
        /// 获取用户上传的族谱文件
        /// </summary>
        /// <param name="keyword"></param>
        /// <param name="page"></param>
        /// <param name="pageSize"></param>
        /// <param name="totals"></param>
        /// <returns></returns>
        public IEnumerable<CloudFileInfo> GetFileList(string keyword, int page, int pageSize, out int totals)
        {
            var url = string.Format("{0}/www/user/getUserFile?user_id={1}&page={2}&limit={3}", BaseURI, Platform.User?.UserId, page, pageSize);
            // The file_name filter is added only when a keyword is given; otherwise every file on
            // the requested page is listed.
            if (!string.IsNullOrEmpty(keyword))
            {
                url = url + "&field=file_name&keyword=" + keyword;
            }
            var result = this.http.Get<PagedArrayStatusResult<CloudFileInfo>>(url);
            // totals receives the count field of the reply.
            totals = result.count;
            return result.Data;
        }

        /// <summary>
        /// 下载文件
        /// </summary>
        /// <param name="url"></param>
        /// <param name="fileName"></param>
        /// <param name="downloadProgressChangedEvent"></param>
        public void DownloadFile(string url, string fileName, DownloadProgressChangedEventHandler downloadProgressChangedEvent)
        {
            // Progress reports go to the supplied handler.
            this.http.DownloadFile(url, fileName, downloadProgressChangedEvent);
        }

        /// <summary>
        /// 核查更新
        /// </summary>
        /// <param name="packageInfo"></param>
        /// <returns></returns>
        public bool CheckForUpdate(out AppPackageInfo packageInfo)
        {
            // packageInfo starts as null, so callers see null whenever no package list is
            // returned.
            packageInfo = null;
            string url = BaseURI + "/www/user/get_ymzprj";
            var result = this.http.Get<DataResult<AppPackageInfo[]>>(url);
            if (result.Code != 200)
            {
                throw new Exception(result.Message);
            }
            if (result.Data != null && result.Data.Length > 0)
            {
                // The package with the highest version is picked by string ordering of the
                // server's version text.
                packageInfo = result.Data.OrderByDescending(x => x.version).FirstOrDefault();
                if (packageInfo == null) return false;
                var version = new Version(ThisAssembly.AssemblyVersion);
                var localVersion = $"{version.Major}.{version.Minor.ToString().PadLeft(2, '0')}.{version.Build.ToString().PadLeft(4, '0')}";
                if (string.Compare(packageInfo.version, localVersion) > 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 删除文件
        /// </summary>
        /// <param name="fileId"></param>
        public void DeleteFile(int fileId)
        {
            string url = BaseURI + "/www/user/del_ymzp_file";
            var args = new Dictionary<string, string>();
            args.Add("uid", Platform.User?.UserId.ToString());
            args.Add("id", fileId.ToString());
            // uid and the file id are sent as form fields, and any status other than 200 throws.
            var result = this.http.Post<StatusResult>(url, args);
            if (result.Code != 200)
            {
                throw new Exception(result.Message);
            }
        }

        /// <summary>
        /// 上传文件
        /// </summary>
        /// <param name="fileName"></param>
        public void UploadFile(string fileName)
        {
            // 先压缩
            var zipFileName = Path.GetTempFileName();
            // Path.GetTempFileName creates an empty file, and Save writes the archive over it.
            // AddFile with an empty directory path puts the tree file at the archive root, and
            // UTF-8 keeps non-ASCII file names intact.
            using (var zip = new ZipFile(Encoding.UTF8))
            {
                zip.AddFile(fileName, string.Empty);
                zip.Save(zipFileName);
            }
            // This is the size of the compressed archive, and it is what file_size reports below.
            long fileLength = new FileInfo(zipFileName).Length;


            // 上传压缩文件
            // zp文件一般较小，同步上传
            var urlFile = BaseURI + "/up_file";
            var resp = this.http.Upload<DataResult<string>>(urlFile, zipFileName);
            // The upload endpoint signals success with code 0, unlike the save call below, which
            // expects 200. Its Data is the server-side path of the stored archive.
            if (resp.Code != 0)
            {
                throw new Exception(resp.Message);
            }
            var filePath = resp.Data;

            // 提交后台完成保存
            urlFile = BaseURI + "/www/user/ymzp";
            // This second step registers the uploaded archive for the user and needs the path
            // returned by the first step, so the two steps must run in this order. A source file
            // family.zp is recorded as family.zip.
            var args = new Dictionary<string, string>();
            args.Add("uid", Platform.User?.UserId.ToString());
            args.Add("file_name", Path.GetFileNameWithoutExtension(fileName) + ".zip");
            args.Add("file_size", fileLength.ToString());
            // The client's assembly version is stored alongside the file.
            args.Add("version", ThisAssembly.AssemblyVersion);
            args.Add("file_path", filePath);
            var saveResult = this.http.Post<StatusResult>(urlFile, args);
            if (saveResult.Code != 200)
            {
                throw new Exception(saveResult.Message);
            }
        }


        /// <summary>
        /// 获取支付宝支付二维码连接
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public QrcodeResult GetAlipayQrcode(float amount)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            // pay_type is 1 here and 2 in GetWechatQrcode, and buy_num is 0 here and 1 there; the
            // other fields match.
            args.Add("type", "9");
            args.Add("pay_type", "1");
            args.Add("user_id", Platform.User?.UserId.ToString());
            args.Add("id", "0");
            args.Add("buy_num", "0");
            // The amount is formatted with two decimals, so 12.5 is sent as 12.50.
            args.Add("num", amount.ToString("f2"));
            args.Add("order_status", "0");
            args.Add("commit", "输出PDF/XPS");
            var url = BaseURI + "/demo/ali/qr"; 
            var result = http.Post<QrcodeResult>(url, args);
            // img comes back as a server-relative path and is made absolute. An empty img counts
            // as a failure, and the reply code is put into the message.
            if (!string.IsNullOrEmpty(result.img))
            {
                result.img = BaseURI + result.img;
                return result;
            }
            else
            {
                throw new Exception("获取QR Code失败(" + result.code + ")");
            }
        }

        /// <summary>
        /// 查询支付宝订单是否已经完成支付
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool QueryAlipayOrder(string code)
        {
            // A null code throws before any request is sent. The order counts as paid only when
            // the reply code is 1, not 200; any other code returns false instead of throwing.
            if (code == null) throw new ArgumentNullException("code");
            var url = BaseURI + "/demo/ali/order";
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("order", code);
            args.Add("type", "9");
            var result = this.http.Post<StatusResult>(url, args);
            return result.Code == 1;
        }

        /// <summary>
        /// 查询微信订单是否已经完成支付
        /// </summary>
        /// <param name="code"></param>
        /// <returns></returns>
        public bool QueryWechatOrder(string code)
        {
            // The rule is the same as in QueryAlipayOrder: code 1 means paid, and anything else
            // returns false.
            if (code == null) throw new ArgumentNullException("code");
            var url = BaseURI + "/demo/wx/order";
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("order", code);
            args.Add("type", "9");
            var result = this.http.Post<StatusResult>(url, args);
            if (result.Code == 1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 获取微信支付二维码连接
        /// </summary>
        /// <param name="amount"></param>
        /// <returns></returns>
        public QrcodeResult GetWechatQrcode(float amount)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("type", "9");
            args.Add("pay_type", "2");
            args.Add("user_id", Platform.User?.UserId.ToString());
            args.Add("id", "0");
            args.Add("buy_num", "1");
            args.Add("num", amount.ToString("f2"));
            args.Add("order_status", "0");
            args.Add("commit", "输出PDF/XPS");
            var url = BaseURI + "/demo/wx/qr"; 
            var result = this.http.Post<QrcodeResult>(url, args);
            // As with GetAlipayQrcode, the relative image path is prefixed with BaseURI, and an
            // empty path throws.
            if (!string.IsNullOrEmpty(result.img))
            {
                result.img = BaseURI + result.img;
                return result;
            }
            else
            {
                throw new Exception("获取QR Code失败(" + result.code + ")");
            }
        }

        /// <summary>
        /// 支付账户余额
        /// </summary>
        /// <param name="amount"></param>
        public void PayWithBalance(float amount)
        {
            Dictionary<string, string> args = new Dictionary<string, string>();
            args.Add("type", "9");
            args.Add("user_id", Platform.User?.UserId.ToString());
            args.Add("num", amount.ToString("f2"));
            var url = BaseURI + "/www/user/yve";
            // Any status other than 200 throws, so a normal return means the server accepted the
            // balance payment.
            var result = this.http.Post<StatusResult>(url, args);
            if (result.Code != 200)
            {
                throw new Exception(result.Message);
            }
        }

        /// <summary>
        /// 获取账户余额
        /// </summary>
        /// <returns></returns>
        public string GetBalance()
        {
            string url = string.Format("{0}/www/user/getUserYve?user_id={1}", BaseURI, Platform.User?.UserId);
            // The balance comes back as text and is returned without parsing.
            var result = http.Get<DataResult<string>>(url);
            this.EnsureResultSuccess(result);
            return result.Data;
        }

        /// <summary>
        /// 获取订单信息
        /// </summary>
        /// <returns></returns>
        public IEnumerable<OrderInfo> GetOrders(int page, int pageSize, string keyword, out int pageCount)
        {
            pageCount = 0;
            string url = BaseURI + string.Format("/www/user/getUserOrder?user_id={0}&limit={1}&page={2}", 
                Platform.User?.UserId, pageSize, page);
            if (!string.IsNullOrEmpty(keyword))
            {
                url = url + "&keyword=" + keyword + "&field=order_no";
            }
            var result = http.Get<PagedArrayStatusResult<OrderInfo>>(url);
            // This endpoint uses the lowercase code and msg fields and treats 0 as success, unlike
            // EnsureResultSuccess.
            if (result.code != 0)
            {
                throw new Exception(result.msg);
            }
            pageCount = result.count;
            return result.Data;
        }

        /// <summary>
        /// This class has the same order and type fields that QueryAlipayOrder and QueryWechatOrder
        /// send as form arguments.
        /// </summary>
        public class GetOrdersRequest
        {
            public string order { get; set; }
            public int type { get; set; }
        }

        /// <summary>
        /// 获取用户信息服务。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public User GetUser(int id)
        {
            // The id becomes a trailing path segment, so id 7 gives /getUserInfo/7 after the base.
            string url = string.Concat(BaseURI, "/getUserInfo", string.Format("/{0}", id));
            var result = this.http.Get<DataResult<User>>(url);
            this.EnsureResultSuccess(result);
            var user = result?.Data;
            // avater is a server-relative path and is turned into an absolute URL; a null or empty
            // value is left as it is.
            if (user != null && !string.IsNullOrEmpty(user.avater))
            {
                user.avater = BaseURI + user.avater;
            }
            return user;
        }

        /// <summary>
        /// 注册用户服务。
        /// </summary>
        /// <param name="user">用户的注册信息。</param>
        public void Register(UserRegisterRequest user)
        {
            string url = string.Concat(BaseURI, RegisterURI);
            // The request object itself is posted rather than a form dictionary, and anything
            // other than 200 throws.
            var result = http.Post<StatusResult>(url, user);
            if (result.Code != 200)
            {
                throw new Exception(result.Message);
            }
        }

        /// <summary>
        /// 用户登录服务。
        /// </summary>
        /// <param name="request">登录信息。</param>
        /// <returns></returns>
        public LoginResult Login(UserLoginRequest request)
        {
            string url = string.Concat(BaseURI, LoginURI);
            // The login payload is returned only after EnsureResultSuccess confirms code 200.
            var result = http.Post<DataResult<LoginResult>>(url, request);
            this.EnsureResultSuccess(result);
            return result.Data;
        }

        /// <summary>
        /// 获取广告信息服务。
        /// </summary>
        /// <param name="id">广告ID。</param>
        /// <returns></returns>
        public Advertisement GetAdvertisement(int id)
        {
            string url = string.Concat(BaseURI, GetAdvertisementURI, string.Format("/{0}", id));
            var result = http.Get<DataResult<Advertisement>>(url);
            this.EnsureResultSuccess(result);
            return result?.Data;
        }

        /// <summary>
        /// 获取最新的广告服务。
        /// </summary>
        /// <param name="count"></param>
        /// <returns></returns>
        public IEnumerable<Advertisement> GetAdvertisements(int count)
        {
            string url = string.Concat(BaseURI, GetAdvertisementsURI, string.Format("/{0}", count));
            // The reply nests a paged list inside its data field, so the inner Data is returned;
            // count is sent as a path segment.
            var result = http.Get<DataResult<PagedArrayResult<Advertisement>>>(url);
            this.EnsureResultSuccess(result);
            return result?.Data?.Data;
        }

        /// <summary>
            /// 获取省市信息服务。
            /// </summary>
            /// <returns></returns>
        public IEnumerable<Province> GetProvinces()
        {
            string url = string.Concat(BaseURI, GetProvincesURI);
            // The region lookups skip the status check and return null when no result object comes
            // back.
            var result = http.Get<ArrayResult<Province>>(url);
            return result?.Data;
        }

        /// <summary>
        /// 获取地址信息服务。
        /// </summary>
        /// <param name="provinceId"></param>
        /// <returns></returns>
        public IEnumerable<City> GetCities(int provinceId)
        {
            // Each region level is queried with the id of the level above through pid: a province
            // id gives cities, a city id gives areas in GetAreas, and an area id gives streets in
            // GetStreets.
            string url = string.Concat(BaseURI, GetCitiesURI, string.Format("?pid={0}", provinceId));
            var result = http.Get<ArrayResult<City>>(url);
            return result?.Data;
        }

        public IEnumerable<Area> GetAreas(int cityId)
        {
            string url = string.Concat(BaseURI, GetAreasURI, string.Format("?pid={0}", cityId));
            var result = http.Get<ArrayResult<Area>>(url);
            return result?.Data;
        }

        public IEnumerable<Street> GetStreets(int areaId)
        {
            string url = string.Concat(BaseURI, GetStreetsURI, string.Format("?pid={0}", areaId));
            var result = http.Get<ArrayResult<Street>>(url);
            return result?.Data;
        }

        public IEnumerable<LinkInfo> GetLinks(int count)
        {
            string url = string.Concat(BaseURI, GetLinksURI, string.Format("/{0}", count));
            // Links use the same nested paged reply as the adverts, so the inner Data is returned.
            var result = http.Get<DataResult<PagedArrayResult<LinkInfo>>>(url);
            this.EnsureResultSuccess(result);
            return result?.Data?.Data;
        }

        public LinkInfo GetLinkInfo(int id)
        {
            string url = string.Concat(BaseURI, GetLinkInfoURI, string.Format("/{0}", id));
            var result = http.Get<DataResult<LinkInfo>>(url);
            this.EnsureResultSuccess(result);
            return result?.Data;
        }

        /// <summary>
        /// 获取姓氏信息服务。
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Surname> GetSurnames(string code)
        {
            // code is appended to the query exactly as given.
            string url = string.Concat(BaseURI, GetSurnamesURI, "?code=" + code);
            var result = http.Get<ArrayResult<Surname>>(url);
            return result?.Data;
        }

        public bool CheckIfUpdateAvailable()
        {
            // This method returns false without contacting the server; CheckForUpdate is the
            // method that queries for packages.
            return false;
        }
    }
}
