/*
 * Talks to the service's REST API through one RestClient built from app.config settings in the
 * constructor. Login posts the credentials for a bearer token, uses that token to fetch a per-user
 * API key and the session links, then raises LoginStateChanged; NewRestRequestWithAuth copies
 * Token and the key onto each later request, so UploadPhoto depends on that state. Every typed
 * call goes through SubmitRequest<T>, which logs the request with secrets masked and turns failed
 * replies into exceptions via ErrorOf and PelralinApiException. Logout clears the token and key,
 * notifies listeners and refetches the links anonymously.
 */
using System;
using System.IO;
using System.Web;
using RestSharp;
using System.Text;
using System.Net;
using System.Threading.Tasks;
using System.Reflection;
using QuabeVan.Models;
using Newtonsoft.Json;
using QuabeVan.Logging;
using System.Diagnostics;

namespace QuabeVan
{
    public class PelralinApiClient
    {
        private string _oemId;
        /// <summary>
        /// Per-user key from Login, cleared by Logout; while non-empty it is appended as userApiKey
        /// to authenticated requests, the landing link and upload redirect links.
        /// </summary>
        private string _apiKey;
        private Uri _baseUri;
        private readonly RestClient _client;
        string _userName = null;

        public Uri BaseUri { get { return new Uri(_baseUri.ToString()); } }
        public string OemId { get { return _oemId; } }
        /// <summary>
        /// Filled by Login or lazily by the two getters below; Logout fetches the links without
        /// storing them, so this keeps the last stored value.
        /// </summary>
        public SessionUrls ApiUrls { get; private set; }
        public string DashboardUrl
        {
            get
            {
                // A failed fetch throws out of this getter and leaves ApiUrls null, so the next
                // read tries again.
                if (ApiUrls == null) ApiUrls = GetApiUrls();
                return ApiUrls.AsiHomeUrl;
            }
        }
        public string RegistrationUrl
        {
            get
            {
                if (ApiUrls == null) ApiUrls = GetApiUrls();
                return ApiUrls.RegisterUrl;
            }
        }
        public bool IsLoggedIn { get { return !string.IsNullOrWhiteSpace(Token); } }

        /// <summary>
        /// Carries IsLoggedIn at the moment of raising: true after a completed Login, false after
        /// Logout.
        /// </summary>
        public event EventHandler<bool> LoginStateChanged;

        /// <summary>
        /// Url, after a user has logged in, to where Pelralin users are redirected.
        /// </summary>
        public string CustomerLandingUrl
        {
            get
            {
                // Setting Path replaces any path in the base address. The query is concatenated
                // without URL encoding, and the userApiKey pair appears only once Login has stored
                // a key.
                var landingUrl = new UriBuilder(_baseUri)
                {
                    Path = "redirect",
                    Query = "page=customerLanding&oemId=" + _oemId + (string.IsNullOrEmpty(_apiKey) ? "" : "&userApiKey=" + _apiKey)
                };

                return landingUrl.Uri.ToString();
            }
        }
        private string _authenticateUrl;
        private string _apiKeyUrl;
        private string _uploadPhotoUrl;
        private string _apiUrls;

        /// <summary>
        /// Token obtained when user signs in via the API
        /// </summary>
        public string Token { get; private set; }
        private DefaultLogger logger = new DefaultLogger();

        public PelralinApiClient()
        {
            // Each ConfigurationSettings getter reloads app.config; a missing baseUrl key yields
            // null and the Uri constructor throws here.
            _oemId = QuabeVan.Utilities.ConfigurationSettings.OEMID;
            _baseUri = new Uri(QuabeVan.Utilities.ConfigurationSettings.BaseUrl);

            _client = new RestClient(_baseUri);
            _client.AddHandler("application/json", () => new CustomJsonSerializer());

            _authenticateUrl = QuabeVan.Utilities.ConfigurationSettings.Authenticate;
            _apiKeyUrl = QuabeVan.Utilities.ConfigurationSettings.ApiKey;
            _uploadPhotoUrl = QuabeVan.Utilities.ConfigurationSettings.Upload;
            _apiUrls = QuabeVan.Utilities.ConfigurationSettings.ApiUrls;

            logger.Information(new LogInfo { message = String.Format("oemid: {0} | baseUrl: {1}", _oemId, _baseUri) });
        }

        /// <summary>
        /// Runs three requests in order: credentials for a token, the API key with that token, then
        /// the session links; only after all three does it raise LoginStateChanged. Any exception
        /// is logged with the user name and rethrown.
        /// </summary>
        public void Login(string user, string pass)
        {
            string className = this.GetType().Name;
            string methodName = MethodBase.GetCurrentMethod().Name;

            try
            {
                _userName = user;
                logger.Information(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|Login Method Invoked." });
                var request = new RestRequest(_authenticateUrl);
                request.AddParameter("username", user);
                // The password travels only in the JSON body, and SubmitRequest logs body
                // parameters as ***.
                request.AddJsonBody(new { username = user, password = pass });
                var response = SubmitRequest<TokenResponse>(request);

                // Must precede NewRestRequestWithAuth below, which copies Token into the
                // Authorization header. If a later step throws, Token stays set, so IsLoggedIn
                // reads true though the event was not raised.
                Token = response.Token;

                logger.Information(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|API Response: Token " + (string.IsNullOrEmpty(response.Token) ? "missing" : "received") });

                var apiKeyRequest = NewRestRequestWithAuth(_apiKeyUrl);
                var apiKeyResponse = SubmitRequest<ApiKeyResponse>(apiKeyRequest, "GET");
                _apiKey = apiKeyResponse.ApiKey;
                logger.Information(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|API Response: ApiKey " + (string.IsNullOrEmpty(apiKeyResponse.ApiKey) ? "missing" : "received") });
                ApiUrls = GetApiUrls();
                OnLoginStateChanged();
                logger.Information(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|User LoggedIn Successfully." });
            }
            catch (Exception exp)
            {
                logger.Error(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|Error occured during user login.", exception = exp });
                throw exp;
            }
        }

        public void Login(NetworkCredential nc)
        {
            Login(nc.UserName, nc.Password);
        }

        public async Task LoginAsync(NetworkCredential nc)
        {
            // Runs the blocking Login on a pool thread; with ConfigureAwait(false) the
            // continuation need not return to the caller's context, and LoginStateChanged is
            // raised on that pool thread.
            await Task.Run(() => Login(nc.UserName, nc.Password)).ConfigureAwait(false);
        }

        private IRestRequest NewRestRequestWithAuth(string resource)
        {
            // With Token null the header still goes out, as the bare word Bearer followed by a
            // space.
            var request = new RestRequest(resource) { RequestFormat = DataFormat.Json };
            request.AddHeader("Authorization", "Bearer " + Token);

            if (!string.IsNullOrEmpty(_apiKey))
            {
                request.AddQueryParameter("userApiKey", _apiKey);
            }

            return request;
        }

        /// <summary>
        /// method must be exactly "POST" or "GET", case-sensitive; any other value sends nothing,
        /// and reading response.IsSuccessful then throws NullReferenceException. A failed reply is
        /// handled in order: a transport exception is rethrown as is, a RedirectResponse body that
        /// parses is returned as data, and the rest goes through ErrorOf below.
        /// </summary>
        private T SubmitRequest<T>(IRestRequest request, string method = "POST") where T : new()
        {
            string className = this.GetType().Name;
            string methodName = MethodBase.GetCurrentMethod().Name;

            IRestResponse<T> response = null;

            if (method == "POST")
            {
                logger.Information(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|API Request: " + _client.BaseUrl + request.Resource });

                foreach (var param in request.Parameters)
                {
                    // Body parameters (the password during Login), the Authorization header and
                    // userApiKey are logged as *** instead of their values.
                    var paramValue = (param.Type == ParameterType.RequestBody || param.Name == "Authorization" || param.Name == "userApiKey") ? "***" : param.Value;
                    logger.Information(new LogInfo { username = _userName, message = string.Format("className:{0}|methodName:{1}|API Request Parameters: {2} - {3} - {4}", className, methodName, param.Name, paramValue, param.Type) });
                }

                // Built only to render the full URL for the log; GetLeftPart(Path) drops the query
                // string, so userApiKey is not printed.
                RestClient newClient = new RestClient(_baseUri);
                logger.Information(new LogInfo { username = _userName, message = string.Format("API Request Full URL: {0}", newClient.BuildUri(request).GetLeftPart(UriPartial.Path)) });

                response = _client.Post<T>(request);
            }

            if (method == "GET")
            {
                logger.Information(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|API Request: " + _client.BaseUrl + request.Resource });

                response = _client.Get<T>(request);
            }

            if (response.IsSuccessful)
            {
                // Token and key replies are masked; every other payload is logged in full as JSON.
                var loggedData = (response.Data is TokenResponse || response.Data is ApiKeyResponse) ? "***" : JsonConvert.SerializeObject(response.Data);
                logger.Information(new LogInfo { username = _userName, message = "API Response: " + loggedData });

                return response.Data;
            }

            // Check for quick low level exceptions like name resolution error while sending request
            if (response.ErrorException != null)
            {
                logger.Error(new LogInfo { username = _userName, message = "className:" + className + "|methodName:" + methodName + "|Error Occured In SubmitRequest Method", exception = response.ErrorException });
                throw response.ErrorException;
            }

            // For upload replies an error status whose body parses is returned as a normal
            // RedirectResponse, so UploadPhoto can read its Message; a parse exception is
            // swallowed and the generic error path below runs.
            if (typeof(T) == typeof(RedirectResponse))
                try { return JsonConvert.DeserializeObject<T>(response.Content); } catch { }

            // A parseable error body becomes a PelralinApiException; an empty or null body becomes
            // one describing the status. Non-JSON content, such as an HTML error page, becomes a
            // plain Exception carrying the raw content.
            try
            {
                // The throw sits inside the try so that a JsonReaderException raised by ErrorOf's
                // parse can be caught; PelralinApiException itself passes out of the method.
                throw new PelralinApiException(ErrorOf(response));
            }
            catch (JsonReaderException)
            {
                logger.Error(new LogInfo { username = _userName, message = "Error from SubmitRequest catch block", exception = response.ErrorException });
                throw new Exception(response.Content);
            }
        }

        /// <summary>
        /// Untyped counterpart returning the raw IRestResponse: no logging, no transport-exception
        /// rethrow and no RedirectResponse case, so a failed send reaches ErrorOf with whatever
        /// Content it has.
        /// </summary>
        private IRestResponse SubmitRequest(IRestRequest request, string method = "POST")
        {
            IRestResponse response = null;

            if (method == "POST") response = _client.Post(request);
            if (method == "GET") response = _client.Get(request);

            if (response.IsSuccessful)
            {
                return response;
            }

            try
            {
                throw new PelralinApiException(ErrorOf(response));
            }
            catch (JsonReaderException)
            {
                throw new Exception(response.Content);
            }
        }

        /// <summary>
        /// The reply's error body, or one describing its status when the body is empty or null.
        /// </summary>
        private static ErrorResponse ErrorOf(IRestResponse response)
        {
            // Example: a 404 with an empty body and reason phrase Not Found gives Message "Not
            // Found" and Description "404 Not Found".
            return JsonConvert.DeserializeObject<ErrorResponse>(response.Content)
                ?? new ErrorResponse { Message = response.StatusDescription, Description = (int)response.StatusCode + " " + response.StatusDescription };
        }

        private SessionUrls GetApiUrls()
        {
            logger.Information(new LogInfo { username = _userName, message = "className:" + this.GetType().Name + "|methodName:" + MethodBase.GetCurrentMethod().Name + "|GetApiUrls Method Invoked." });

            // Replaces every occurrence of the exact, case-sensitive text oemId in the configured
            // path; for a path links/oemId and id 42 the request goes to links/42.
            var url = _apiUrls.Replace("oemId", _oemId);
            // Authenticated when a token is held, anonymous otherwise, so it works both before
            // Login and after Logout.
            var request = IsLoggedIn ? NewRestRequestWithAuth(url) : new RestRequest(url);

            return SubmitRequest<SessionUrls>(request, "GET");
        }

        /// <summary>
        /// Posts the raw JPEG bytes with camera metadata in the query string and expects a redirect
        /// link back. A reply without a RedirectUrl, including an error reply that parsed as
        /// RedirectResponse, throws InvalidDataException carrying the service's message. The link
        /// is returned with userApiKey and cameraName set in its query, cameraName falling back to
        /// cameraId when none is given.
        /// </summary>
        public UploadPhotoResponse UploadPhoto(string cameraId, byte[] photo, DateTime utcTimeStamp, string cameraName = null)
        {
            string className = this.GetType().Name;
            string methodName = MethodBase.GetCurrentMethod().Name;

            logger.Information(new LogInfo
            {
                username = _userName,
                cameraId = cameraId,
                message = "className:" + className + "|methodName:" + methodName + "|UploadPhoto method Invoked."
            });

            var cname = cameraName == null ? cameraId : cameraName;

            var request = NewRestRequestWithAuth(_uploadPhotoUrl);
            request.AddHeader("Content-Type", "image/jpeg");
            request.AddQueryParameter("oemId", _oemId);
            request.AddQueryParameter("closingText", "Please upload the image again");
            request.AddQueryParameter("metadata-cameraId", cameraId);
            request.AddQueryParameter("metadata-cameraName", cameraName);
            // Formatted with the invariant culture's default DateTime format, whatever the machine's culture.
            request.AddQueryParameter("metadata-utcTimestamp", utcTimeStamp.ToString(System.Globalization.CultureInfo.InvariantCulture));
            // For a RequestBody parameter RestSharp uses the name as the body's content type.
            request.AddParameter("image/jpeg", photo, ParameterType.RequestBody);

            logger.Information(new LogInfo { username = _userName, cameraId = cameraId, message = "className:" + className + "|methodName:" + methodName + "|API Request: " + request.Resource });
            // POST by default; error replies that parse come back here too, so the RedirectUrl
            // check below is what rejects them.
            var response = SubmitRequest<RedirectResponse>(request);

            logger.Information(new LogInfo { username = _userName, cameraId = cameraId, message = "className:" + className + "|methodName:" + methodName + "|API Response for Redirect URL: " + response.RedirectUrl });

            if (string.IsNullOrWhiteSpace(response.RedirectUrl))
            {
                logger.Error(new LogInfo { username = _userName, cameraId = cameraId, message = "Error occured in UploadPhoto", exception = new InvalidDataException($"Response: {response.Message}") });
                throw new InvalidDataException($"Response: {response.Message}");
            }

            var redirectLink = new UriBuilder(response.RedirectUrl);
            // ParseQueryString decodes the existing pairs and ToString re-encodes them; setting a
            // key already present replaces its value. Example: a link with query id=7 comes back
            // with id=7&userApiKey=K&cameraName=Front.
            var parameters = HttpUtility.ParseQueryString(redirectLink.Query);

            parameters["userApiKey"] = _apiKey;
            parameters["cameraName"] = cname;
            redirectLink.Query = parameters.ToString();

            return new UploadPhotoResponse
            {
                RedirectUrl = redirectLink.Uri.ToString(),
                Message = response.Message
            };
        }

        /// <summary>
        /// Replaces each character the platform forbids in file names with a hyphen; on Windows
        /// a/b:c becomes a-b-c.
        /// </summary>
        private string MakeFileNameFriendly(string s)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                s = s.Replace(c, '-');
            }

            return s;
        }

        /// <summary>
        /// Logout user with Pelralin. Sets the Token Received after logging in to null and reset API key.
        /// </summary>
        public void Logout()
        {
            // LoginStateChanged is raised and the links refetched on every call, even when already
            // logged out; with Token null the refetch goes without authentication.
            logger.Information(new LogInfo { username = _userName, message = "className:" + this.GetType().Name + "|methodName:" + MethodBase.GetCurrentMethod().Name + "|Msg: User Logged out Successfully." });

            if (IsLoggedIn)
            {
                Token = null;
                _apiKey = null;
            }

            // Listeners are told first, as the links request below throws when the service is
            // unreachable.
            OnLoginStateChanged();
            GetApiUrls();
        }

        protected virtual void OnLoginStateChanged()
        {
            LoginStateChanged?.Invoke(this, IsLoggedIn);
        }
    }

    /// <summary>
    /// Wraps the service's structured error body, or one describing the status when the body was
    /// empty or null. Message and ToString read Response, so it is never null from the client.
    /// </summary>
    public class PelralinApiException : Exception
    {
        /// <summary>
        /// Message and ToString dereference this, so a null here makes both throw
        /// NullReferenceException.
        /// </summary>
        public ErrorResponse Response { get; }

        public PelralinApiException(ErrorResponse response)
        {
            Response = response;
        }

        /// <summary>
        /// The base Exception gets no message text; this override builds it from Description, e.g.
        /// QuabeVan.PelralinApiException: 404 Not Found.
        /// </summary>
        public override string Message => this.GetType().FullName + ": " + Response.Description;

        public override string ToString()
        {
            StringBuilder message = new StringBuilder();
            message.AppendLine($"DateTime: {Response.DateTime}");
            message.AppendLine("Message: " + Response.Message);
            message.AppendLine("Description: " + Response.Description);

            if (Response.FieldErrors != null)
            {
                message.AppendLine("FieldErrors: [");
                foreach (var field in Response.FieldErrors)
                {
                    message.AppendLine("  {");
                    message.AppendLine("    ObjectName: " + field.ObjectName);
                    message.AppendLine("    Field: " + field.Field);
                    message.AppendLine("    Violation: " + field.Violation);
                    message.AppendLine("    Message: " + field.Message);
                    message.AppendLine("  },");
                }
                message.AppendLine("]");
            }
            else
            {
                message.AppendLine("FieldErrors: []");
            }

            // StackTrace is null until the exception has been thrown, and AppendLine then adds
            // only a line break.
            message.AppendLine(StackTrace);
            return message.ToString();
        }
    }
}
