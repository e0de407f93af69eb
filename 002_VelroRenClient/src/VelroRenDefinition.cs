using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.IO;
using System.Threading.Tasks;
using QuabeVan;
using QuabeVan.Models;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace VelroRen.Client
{
    /// <summary>
    /// The plug-in's definition, which the Smart Client loads: it starts the plug-in and offers the
    /// toolbar button that sends a camera's displayed image to Pelralin.
    /// </summary>
    public class VelroRenDefinition : PluginDefinition
    {
        public static readonly Guid VelroRenPluginId = new Guid("3f6d2c1a-8b4e-4d7f-9a2b-5c1e0f7d6a34");
        public static readonly Guid VelroRenViewItemToolbarPluginId = new Guid("b2e4f6a8-1c3d-4e5f-8a9b-0c1d2e3f4a5b");
        public static readonly Guid VelroRenWorkSpacePluginId = new Guid("6c8e0a2b-4d6f-4a1c-9e3b-7d5f1a3c5e7f");

        /// <summary>
        /// The logins that the Pelralin service accepted, kept for the current user.
        /// </summary>
        public static readonly string CredentialCachePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VelroRen", "PelralinCredentials.dat");

        private readonly List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin> { new SendToPelralinButton() };
        private PelralinApiClient _pelralinApiClient;
        private PelralinCredentialCache _credentialCache;
        private object _uploadRequestReceiver;

        public override Guid Id => VelroRenPluginId;

        public override string Name => "VelroRen";

        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins => _viewItemToolbarPlugins;

        public override void Init()
        {
            ImageViewerAddOnCollection.Instance.Start();
            _pelralinApiClient = new PelralinApiClient();
            Directory.CreateDirectory(Path.GetDirectoryName(CredentialCachePath));
            _credentialCache = new PelralinCredentialCache(CredentialCachePath);
            _uploadRequestReceiver = EnvironmentManager.Instance.RegisterReceiver(UploadRequestReceiver, new MessageIdFilter("VelroRen.PelralinUploadRequestData"));
        }

        public override void Close()
        {
            EnvironmentManager.Instance.UnRegisterReceiver(_uploadRequestReceiver);
            ImageViewerAddOnCollection.Instance.Stop();
        }

        private object UploadRequestReceiver(Message message, FQID destination, FQID sender)
        {
            var request = (ImageUploadRequestData)message.Data;
            MessageBar messageBar = null;
            // Started only once the bar is bound, so that the bar offers its Open button before it
            // shows success.
            var upload = new Task(() =>
            {
                var response = Upload(request);
                messageBar.Click += (s, e) => Process.Start(response.RedirectUrl);
                messageBar.ButtonText = "Open";
            });
            messageBar = MessageBar.FromTask("Sending the image of " + request.CameraItem.Name + " to Pelralin", upload);
            upload.Start();
            return null;
        }

        private UploadPhotoResponse Upload(ImageUploadRequestData request)
        {
            if (!_pelralinApiClient.IsLoggedIn)
                SignIn();

            using (var jpeg = new MemoryStream())
            {
                request.Image.Save(jpeg, ImageFormat.Jpeg);
                return _pelralinApiClient.UploadPhoto(request.CameraItem.FQID.ObjectId.ToString(), jpeg.ToArray(), request.UtcTimestamp, request.CameraItem.Name);
            }
        }

        /// <summary>
        /// Signs in with the login cached for the service, else with one the user gives, which is
        /// cached once the service accepts it. A cached login that the service refuses is removed.
        /// </summary>
        private void SignIn()
        {
            var key = _pelralinApiClient.BaseUri.ToString();
            var entropy = Id.ToByteArray();
            var login = _credentialCache.GetCredential(key, entropy);
            if (login != null)
            {
                try
                {
                    _pelralinApiClient.Login(login);
                }
                catch (PelralinApiException)
                {
                    _credentialCache.Remove(key);
                    throw;
                }
                return;
            }

            login = LoginDialog.Ask() ?? throw new OperationCanceledException();
            _pelralinApiClient.Login(login);
            _credentialCache.AddOrUpdate(key, login, entropy);
        }
    }
}
