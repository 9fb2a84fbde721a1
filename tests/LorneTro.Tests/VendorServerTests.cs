using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using LorneTro.Api;
using LorneTro.Api.Models;
using LorneTro.Services;
using Xunit;

namespace LorneTro.Tests
{
    // AppService and the Api providers against the vendor stand-in (stubs/VendorServer), started once
    // on a free loopback port that LORNETRO_SERVER_URL points the program at.
    public class VendorServerTests
    {
        /// <summary>
        /// Url is declared before Service because static initializers run in textual order, so
        /// LORNETRO_SERVER_URL is set before AppService.Instance is first read.
        /// </summary>
        static readonly string Url = Start();
        static readonly AppService Service = AppService.Instance;

        static string Start()
        {
            // Port 0 leaves the choice of port to the system. Urls holds the real address only
            // after StartAsync has finished, which Wait blocks on.
            var app = VendorServer.StandIn.Create(0);
            app.StartAsync().Wait();
            Environment.SetEnvironmentVariable("LORNETRO_SERVER_URL", app.Urls.First());
            return app.Urls.First();
        }

        /// <summary>
        /// EnsureSuccessStatusCode throws on a non-success reply, so the test fails at the Mark
        /// call.
        /// </summary>
        static void Mark(string path, string key, string value) =>
            new HttpClient().PostAsync(Url + path, new FormUrlEncodedContent(new Dictionary<string, string> { [key] = value })).Result.EnsureSuccessStatusCode();

        // Registers a fresh account and signs it in the way the program does (Platform.Authenticate).
        static void SignIn(string name)
        {
            Service.Register(new UserRegisterRequest { Name = name, Password = "pw", ProvinceId = 1, CityId = 1, AreaId = 1, StreetId = 1 });
            // Authenticate is private, so it is called by reflection with the name and password
            // just registered.
            typeof(Platform).GetMethod("Authenticate", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { name, "pw" });
        }

        [Fact]
        public void LoginChecksPassword()
        {
            Assert.Equal("demo", new UserProvider().Login(new UserLoginRequest { Name = "demo", Password = "demo" }).Name);
            Assert.ThrowsAny<Exception>(() => new UserProvider().Login(new UserLoginRequest { Name = "demo", Password = "wrong" }));
        }

        [Fact]
        public void RegisterThenLogIn()
        {
            Service.Register(new UserRegisterRequest { Name = "alice", Password = "secret", ProvinceId = 2, CityId = 2, AreaId = 2, StreetId = 2 });
            var login = Service.Login(new UserLoginRequest { Name = "alice", Password = "secret" });
            Assert.Equal("alice", Service.GetUser(login.UserId).Name);
        }

        [Fact]
        public void UploadListDownloadDelete()
        {
            SignIn("bob");
            var dir = Directory.CreateTempSubdirectory().FullName;
            File.WriteAllBytes(Path.Combine(dir, "family.zpx"), new byte[] { 1, 2, 3, 4 });
            Service.UploadFile(Path.Combine(dir, "family.zpx"));
            var file = Assert.Single(Service.GetFileList("family", 1, 20, out int totals));
            // The uploaded .zpx is listed as family.zip, and the download is a zip whose
            // family.zpx entry holds the original four bytes.
            Assert.Equal("family.zip", file.file_name);
            Service.DownloadFile(Url + file.file_path, Path.Combine(dir, "copy.zip"), null);
            using (var zip = System.IO.Compression.ZipFile.OpenRead(Path.Combine(dir, "copy.zip")))
            using (var entry = new MemoryStream())
            {
                zip.GetEntry("family.zpx").Open().CopyTo(entry);
                Assert.Equal(new byte[] { 1, 2, 3, 4 }, entry.ToArray());
            }
            Service.DeleteFile(file.id);
            // After the delete, the unfiltered list is empty, since bob is a new account whose
            // only file was this one.
            Assert.Empty(Service.GetFileList(null, 1, 20, out totals));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void UpdateOfferedOnlyForNewerVersion()
        {
            Assert.False(Service.CheckForUpdate(out _));
            // No update is offered until /test/release sets version 99.00.0000 on the server.
            Mark("/test/release", "version", "99.00.0000");
            Assert.True(Service.CheckForUpdate(out AppPackageInfo package));
            Assert.Equal("99.00.0000", package.version);
        }

        [Fact]
        public void PaymentStaysUnpaidUntilMarked()
        {
            SignIn("carol");
            // A new account cannot pay 20 from its balance, and the WeChat order stays unpaid
            // until /test/pay marks it.
            Assert.ThrowsAny<Exception>(() => Service.PayWithBalance(20));
            var order = Service.GetWechatQrcode(20).code;
            Assert.False(Service.QueryWechatOrder(order));
            Mark("/test/pay", "order", order);
            Assert.True(Service.QueryWechatOrder(order));
        }
    }
}
