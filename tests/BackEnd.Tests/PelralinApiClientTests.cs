using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using QuabeVan;
using QuabeVan.Models;
using Xunit;

namespace BackEnd.Tests
{
    [Collection(nameof(StandIn))]
    public class PelralinApiClientTests
    {
        private static readonly byte[] Jpeg = { 0xFF, 0xD8, 0xFF, 0xE0, 0x00, 0x10, 0xFF, 0xD9 };
        private readonly StandIn _standIn;
        private readonly PelralinApiClient _client = new PelralinApiClient();
        private readonly List<bool> _loginStates = new List<bool>();

        public PelralinApiClientTests(StandIn standIn)
        {
            _standIn = standIn;
            // Records every state change in order; the assertions check the whole sequence.
            _client.LoginStateChanged += (sender, loggedIn) => _loginStates.Add(loggedIn);
        }

        [Fact]
        public void LoginHoldsTokenApiKeyAndLinks()
        {
            _client.Login(new NetworkCredential(StandIn.User, StandIn.Password));

            Assert.True(_client.IsLoggedIn);
            Assert.Equal(new[] { true }, _loginStates);
            // The links are filled in from the service during login and carry the oemId it
            // returns.
            Assert.Equal(_standIn.Server.Address + "dashboard?oemId=velroren", _client.ApiUrls.AsiHomeUrl);
            // After login the landing link ends in a 32-digit hex user API key.
            Assert.Matches("userApiKey=[0-9a-f]{32}$", _client.CustomerLandingUrl);
        }

        [Fact]
        public void RefusedLoginThrowsTheServiceDescription()
        {
            var e = Assert.Throws<PelralinApiException>(() => _client.Login(StandIn.User, "wrong"));

            Assert.Equal("Wrong user name or password.", e.Response.Description);
            Assert.False(_client.IsLoggedIn);
            // A refused login raises no state change at all.
            Assert.Empty(_loginStates);
        }

        [Fact]
        public void RefusalWithAnEmptyBodyThrowsItsStatus()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(StandIn.FreeAddress());
            listener.Start();
            // The listener answers every request with 401 and no body, so the exception can only
            // report the status line; the loop ends when Stop makes GetContext throw.
            Task.Run(() => { while (true) { var context = listener.GetContext(); context.Response.StatusCode = 401; context.Response.Close(); } });

            var e = Assert.Throws<PelralinApiException>(() => _standIn.ClientAt(listener.Prefixes.First()).Login(StandIn.User, StandIn.Password));

            Assert.EndsWith(": 401 Unauthorized", e.Message);
            listener.Stop();
        }

        [Fact]
        public void LinksReadBeforeLoginAreFetchedAnonymously()
        {
            // With no login these links are still fetched, and the landing link carries no user
            // API key.
            Assert.Equal(_standIn.Server.Address + "register?oemId=velroren", _client.RegistrationUrl);
            Assert.Equal(_standIn.Server.Address + "dashboard?oemId=velroren", _client.DashboardUrl);
            Assert.DoesNotContain("userApiKey", _client.CustomerLandingUrl);
        }

        [Fact]
        public async Task UploadReturnsTheRedirectLinkWithKeyAndCameraName()
        {
            await _client.LoginAsync(new NetworkCredential(StandIn.User, StandIn.Password));

            var named = _client.UploadPhoto("camera-1", Jpeg, DateTime.UtcNow, "Front door");
            // Uploaded without a camera name, the link's cameraName falls back to the camera id.
            var unnamed = HttpUtility.ParseQueryString(new Uri(_client.UploadPhoto("camera-2", Jpeg, DateTime.UtcNow).RedirectUrl).Query);

            var query = HttpUtility.ParseQueryString(new Uri(named.RedirectUrl).Query);
            Assert.Equal("velroren", query["oemId"]);
            Assert.Equal("Front door", query["cameraName"]);
            Assert.Matches("^[0-9a-f]{32}$", query["userApiKey"]);
            Assert.Equal("camera-2", unnamed["cameraName"]);
            var stored = _standIn.Server.Uploads[new Uri(named.RedirectUrl).Segments.Last()];
            Assert.Equal(Jpeg, stored.Image);
            Assert.Equal("camera-1", stored.Metadata["cameraId"]);
        }

        [Fact]
        public void UploadOfNoJpegThrowsTheServiceMessage()
        {
            _client.Login(StandIn.User, StandIn.Password);

            var e = Assert.Throws<InvalidDataException>(() => _client.UploadPhoto("camera-1", Encoding.ASCII.GetBytes("text"), DateTime.UtcNow));

            // The service's rejection surfaces as InvalidDataException with its text prefixed by
            // "Response: ".
            Assert.Equal("Response: The upload is not a JPEG image.", e.Message);
        }

        [Fact]
        public void LogoutClearsTheLogin()
        {
            _client.Login(StandIn.User, StandIn.Password);

            _client.Logout();

            Assert.False(_client.IsLoggedIn);
            // Logout reports false after the earlier true.
            Assert.Equal(new[] { true, false }, _loginStates);
            Assert.DoesNotContain("userApiKey", _client.CustomerLandingUrl);
        }

        [Fact]
        public void LogoutWithTheServiceGoneStillTellsListeners()
        {
            var server = new PelralinServer.PelralinServer(StandIn.FreeAddress(), new[] { StandIn.User + ":" + StandIn.Password }, TextWriter.Null);
            server.Start();
            var client = _standIn.ClientAt(server.Address);
            client.LoginStateChanged += (sender, loggedIn) => _loginStates.Add(loggedIn);
            client.Login(StandIn.User, StandIn.Password);

            server.Stop();

            // Logout throws once the server is gone, yet listeners still receive the false state.
            Assert.ThrowsAny<Exception>(() => client.Logout());
            Assert.Equal(new[] { true, false }, _loginStates);
        }

        [Fact]
        public void CredentialCacheKeepsLoginsInItsFile()
        {
            var path = Path.GetTempFileName();
            // Only a free file name is wanted, so the cache has to create the file itself.
            File.Delete(path);
            var entropy = new byte[] { 1, 2, 3 };
            new PelralinCredentialCache(path).AddOrUpdate("server", new NetworkCredential("user", "secret"), entropy);

            var second = new PelralinCredentialCache(path);
            Assert.Equal("secret", second.GetCredential("server", entropy).Password);
            // The password is bound to its entropy: other entropy throws CryptographicException
            // rather than returning a different value.
            Assert.Throws<CryptographicException>(() => second.GetCredential("server", new byte[] { 9 }));

            second.Remove("server");
            // A fresh cache reading the same file sees the removal, so Remove persists it.
            Assert.Null(new PelralinCredentialCache(path).GetCredential("server", entropy));
            File.Delete(path);
        }

        [Fact]
        public void ExceptionTextListsTheFieldErrors()
        {
            var e = new PelralinApiException(new ErrorResponse
            {
                Description = "Invalid request",
                FieldErrors = new[] { new FieldError { ObjectName = "login", Field = "username", Violation = "NotBlank", Message = "must not be blank" } },
            });

            Assert.EndsWith(": Invalid request", e.Message);
            // ToString lists each field error's parts indented by four spaces, one per line.
            Assert.Contains("    Field: username" + Environment.NewLine + "    Violation: NotBlank", e.ToString());
        }
    }
}
