// Stand-in for the vendor's web server that LorneTro's AppService and Api providers
// (UserProvider, RegionProvider, SourceProvider, AdvertisementProvider) call over HTTP/JSON.
// Listens on 127.0.0.1 only. Accounts, uploaded files and payment orders live in memory while it
// runs; regions, surnames, links, ads, sources, releases and seed accounts come from data.json
// beside it. Sign-in and ads are plain stand-ins. Billing answers unpaid: a QR order is paid only
// when POST /test/pay marks it, and a balance payment is refused when the balance is short.
// POST /test/release offers another program release to the update check.
// Usage: VendorServer [port (default 5080)] [data file]
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.WebUtilities;

// Builds one in-process web app whose handlers share the lists and counter declared in Create:
// every route registered through api accepts any HTTP method, merges its route values, query and
// body into a single dictionary via Fields, and runs under a lock on accounts, which also guards
// the upload store. Accounts, cloud files and orders draw their ids from the one nextId counter.
// Replies are small JSON objects with a code and msg, plus data where one is returned.
var server = VendorServer.StandIn.Create(args.Length > 0 ? int.Parse(args[0]) : 5080, args.Length > 1 ? args[1] : null);
server.Start();
Console.WriteLine("Vendor stand-in listening on " + server.Urls.First() + " (Ctrl+C stops it)");
server.WaitForShutdown();

namespace VendorServer
{
    public static class StandIn
    {
        class Account { public int Id; public string Name, Password, Province, City, Area, Street, Created; public decimal Money; }
        class CloudFile { public int Id, UserId; public string Name, Size, Path, Version, Created; }
        class Order { public int Id, UserId, BuyNum; public string No, PayType, Num, Status, Commit, Created; }

        static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAAAAAA6fptVAAAACklEQVR4nGP4DwABAQEAsTj2FAAAAABJRU5ErkJggg==");

        /// <summary>Builds the server on 127.0.0.1:port (0 picks a free port; read it from Urls after Start).</summary>
        public static WebApplication Create(int port, string dataFile = null)
        {
            var builder = WebApplication.CreateBuilder();
            builder.WebHost.UseUrls("http://127.0.0.1:" + port);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            var app = builder.Build();

            var data = JsonNode.Parse(File.ReadAllText(dataFile ?? Path.Combine(AppContext.BaseDirectory, "data.json")));
            var accounts = new List<Account>();
            var files = new List<CloudFile>();
            var orders = new List<Order>();
            var blobs = new Dictionary<string, byte[]>();
            var releases = data["releases"].DeepClone().AsArray();
            int nextId = 1;
            string now() => DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            foreach (var u in data["users"].AsArray())
                accounts.Add(new Account { Id = nextId++, Name = (string)u["name"], Password = (string)u["password"], Money = decimal.Parse((string)u["money"]), Created = now() });

            Account user(Dictionary<string, string> f, string key) => accounts.Find(a => a.Id == Int(f, key));
            JsonArray rows(string table, Func<JsonNode, bool> where) => new JsonArray(data[table].AsArray().Where(where).Select(n => n.DeepClone()).ToArray());
            object row(string table, Dictionary<string, string> f) => Data(rows(table, n => (int)n["id"] == Int(f, "id")).FirstOrDefault());
            object paged(string table, Dictionary<string, string> f)
            {
                var all = rows(table, n => true);
                int count = Math.Max(1, Int(f, "count"));
                return Data(new { total = all.Count, per_page = count, current_page = 1, last_page = (all.Count + count - 1) / count, data = all.Take(count).Select(n => n.DeepClone()) });
            }
            object page<T>(IEnumerable<T> items, Dictionary<string, string> f, Func<T, object> map)
            {
                int limit = Math.Max(1, Int(f, "limit", 20)), at = Math.Max(1, Int(f, "page", 1));
                return new { code = 0, msg = "", count = items.Count(), data = items.Skip((at - 1) * limit).Take(limit).Select(map) };
            }
            void api(string path, Func<Dictionary<string, string>, object> handle) =>
                app.Map(path, async (HttpRequest r) =>
                {
                    var f = await Fields(r);
                    lock (accounts) return Results.Json(handle(f));
                });

            // Accounts
            api("/register", f =>
            {
                var name = f.GetValueOrDefault("name")?.Trim();
                if (string.IsNullOrEmpty(name) || string.IsNullOrEmpty(f.GetValueOrDefault("password")))
                    return Status(400, "账号和密码不能为空");
                if (accounts.Exists(a => a.Name == name))
                    return Status(400, "账号已存在");
                accounts.Add(new Account { Id = nextId++, Name = name, Password = f["password"], Province = f.GetValueOrDefault("province_id"), City = f.GetValueOrDefault("city_id"), Area = f.GetValueOrDefault("area_id"), Street = f.GetValueOrDefault("street_id"), Created = now() });
                return Status(200, "注册成功");
            });
            api("/userLogin", f =>
            {
                var a = accounts.Find(x => x.Name == f.GetValueOrDefault("name"));
                return a != null && a.Password == f.GetValueOrDefault("password") ? Data(new { user_id = a.Id, name = a.Name }) : Status(400, "账号或密码错误");
            });
            api("/getUserInfo/{id}", f =>
            {
                var a = user(f, "id");
                return a == null ? Status(404, "用户不存在") : Data(new
                {
                    id = a.Id, name = a.Name, province_id = a.Province, city_id = a.City, area_id = a.Area, street_id = a.Street,
                    money = a.Money.ToString("f2"), create_date = a.Created, zp_num = files.Count(x => x.UserId == a.Id), ymzp_date = "0000-00-00"
                });
            });

            // Data-file lookups
            api("/www/address/getProvince", f => Data(rows("provinces", n => true)));
            foreach (var (path, table) in new[] { ("getCity", "cities"), ("getArea", "areas"), ("getStreet", "streets") })
                api("/www/address/" + path, f => Data(rows(table, n => (int)n["pid"] == Int(f, "pid"))));
            api("/www/xin/get_xin", f => Data(rows("surnames", n => string.IsNullOrEmpty(f.GetValueOrDefault("code")) || (string)n["code"] == f["code"])));
            foreach (var (prefix, table) in new[] { ("link", "links"), ("ad", "ads"), ("zy", "sources") })
            {
                api("/" + prefix + "List/{count}", f => paged(table, f));
                api("/" + prefix + "Info/{id}", f => row(table, f));
            }
            api("/www/user/get_ymzprj", f => Data(releases.DeepClone()));

            // Cloud files
            app.MapPost("/up_file", async (HttpRequest r) =>
            {
                var file = r.HasFormContentType ? (await r.ReadFormAsync()).Files.FirstOrDefault() : null;
                if (file == null)
                    return Results.Json(Status(1, "没有上传文件"));
                using var ms = new MemoryStream();
                await file.CopyToAsync(ms);
                var path = "/uploads/" + Guid.NewGuid().ToString("N") + ".zip";
                lock (accounts) blobs[path] = ms.ToArray();
                return Results.Json(new { code = 0, msg = "上传成功", data = path });
            });
            app.MapGet("/uploads/{name}", (string name) =>
            {
                lock (accounts) return blobs.TryGetValue("/uploads/" + name, out var bytes) ? Results.Bytes(bytes, "application/zip") : Results.NotFound();
            });
            api("/www/user/ymzp", f =>
            {
                var a = user(f, "uid");
                if (a == null) return Status(400, "请先登录");
                if (!blobs.ContainsKey(f.GetValueOrDefault("file_path") ?? "")) return Status(400, "文件不存在");
                files.Add(new CloudFile { Id = nextId++, UserId = a.Id, Name = f.GetValueOrDefault("file_name"), Size = f.GetValueOrDefault("file_size"), Path = f["file_path"], Version = f.GetValueOrDefault("version"), Created = now() });
                return Status(200, "保存成功");
            });
            api("/www/user/getUserFile", f =>
            {
                var id = Int(f, "user_id");
                var keyword = f.GetValueOrDefault("keyword");
                return page(files.Where(x => x.UserId == id && (string.IsNullOrEmpty(keyword) || x.Name.Contains(keyword))), f,
                    x => new { id = x.Id, file_name = x.Name, file_size = x.Size, file_path = x.Path, create_time = x.Created, version = x.Version });
            });
            api("/www/user/del_ymzp_file", f =>
            {
                var x = files.Find(c => c.Id == Int(f, "id") && c.UserId == Int(f, "uid"));
                if (x == null) return Status(404, "文件不存在");
                files.Remove(x);
                blobs.Remove(x.Path);
                return Status(200, "删除成功");
            });
            api("/www/user/disableUpload", f => Data(user(f, "user_id") == null ? "是" : "否"));

            // Billing
            api("/www/user/getUserYve", f => user(f, "user_id") is Account a ? Data(a.Money.ToString("f2")) : Status(404, "用户不存在"));
            api("/www/user/getUserOrder", f =>
            {
                var id = Int(f, "user_id");
                var keyword = f.GetValueOrDefault("keyword");
                return page(orders.Where(o => o.UserId == id && (string.IsNullOrEmpty(keyword) || o.No.Contains(keyword))).Reverse(), f,
                    o => new { id = o.Id, user_id = o.UserId.ToString(), order_no = o.No, buy_num = o.BuyNum, num = o.Num, pay_type = o.PayType, order_status = o.Status, commit = o.Commit, create_time = o.Created });
            });
            foreach (var (method, payType) in new[] { ("ali", "1"), ("wx", "2") })
            {
                api("/demo/" + method + "/qr", f =>
                {
                    var a = user(f, "user_id");
                    if (a == null || !decimal.TryParse(f.GetValueOrDefault("num"), out var amount) || amount <= 0)
                        return new { code = "", img = "" };
                    var o = new Order { Id = nextId++, UserId = a.Id, PayType = payType, Num = amount.ToString("f2"), BuyNum = Int(f, "buy_num"), Status = "0", Commit = f.GetValueOrDefault("commit"), Created = now() };
                    o.No = DateTime.Now.ToString("yyyyMMddHHmmss") + o.Id.ToString("D4");
                    orders.Add(o);
                    return new { code = o.No, img = "/qrcode/" + o.No + ".png" };
                });
                api("/demo/" + method + "/order", f =>
                    orders.Exists(o => o.No == f.GetValueOrDefault("order") && o.PayType == payType && o.Status == "1") ? Status(1, "已支付") : Status(0, "未支付"));
            }
            app.MapGet("/qrcode/{name}", (string name) => Results.Bytes(Png, "image/png"));
            api("/www/user/yve", f =>
            {
                var a = user(f, "user_id");
                if (a == null) return Status(400, "请先登录");
                if (!decimal.TryParse(f.GetValueOrDefault("num"), out var amount) || amount <= 0) return Status(400, "金额无效");
                if (a.Money < amount) return Status(400, "余额不足");
                a.Money -= amount;
                var o = new Order { Id = nextId++, UserId = a.Id, PayType = "3", Num = amount.ToString("f2"), Status = "1", Commit = f.GetValueOrDefault("commit"), Created = now() };
                o.No = DateTime.Now.ToString("yyyyMMddHHmmss") + o.Id.ToString("D4");
                orders.Add(o);
                return Status(200, "支付成功");
            });

            // Test-only: mark a QR order paid; offer another release to the update check
            api("/test/pay", f =>
            {
                var o = orders.Find(x => x.No == f.GetValueOrDefault("order"));
                if (o == null) return Status(404, "订单不存在");
                o.Status = "1";
                return Status(200, "");
            });
            api("/test/release", f =>
            {
                releases.Add(new JsonObject { ["version"] = f["version"], ["file_name"] = f.GetValueOrDefault("file_name"), ["file_path"] = f.GetValueOrDefault("file_path"), ["commit"] = f.GetValueOrDefault("commit"), ["create_time"] = now() });
                return Status(200, "");
            });
            return app;
        }

        static object Status(int code, string msg) => new { code, msg };

        static object Data(object data) => new { code = 200, msg = "", data };

        static int Int(Dictionary<string, string> f, string key, int fallback = 0) => int.TryParse(f.GetValueOrDefault(key), out var v) ? v : fallback;

        // Route values, query string and body (JSON object or url-encoded form, whatever the
        // declared content type; the program posts forms labelled text/html) as one dictionary.
        static async Task<Dictionary<string, string>> Fields(HttpRequest r)
        {
            var f = r.Query.ToDictionary(x => x.Key, x => x.Value.ToString());
            foreach (var v in r.RouteValues)
                f[v.Key] = v.Value?.ToString();
            var body = await new StreamReader(r.Body).ReadToEndAsync();
            if (body.TrimStart().StartsWith("{"))
                foreach (var p in JsonNode.Parse(body).AsObject())
                    f[p.Key] = p.Value?.ToString();
            else
                foreach (var p in QueryHelpers.ParseQuery(body))
                    f[p.Key] = p.Value.ToString();
            return f;
        }
    }
}
