using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using QuabeVan;
using VelroRen.Client;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;
using Xunit;

namespace BackEnd.Tests
{
    [Collection(nameof(StandIn))]
    public class PluginTests : IDisposable
    {
        private readonly VelroRenDefinition _definition = new VelroRenDefinition();
        private readonly ViewItemToolbarPlugin _toolbarPlugin;
        private readonly BarWatcher _bars = new BarWatcher();
        private readonly StandIn _standIn;

        public PluginTests(StandIn standIn)
        {
            _standIn = standIn;
            // Single throws unless the definition offers exactly one toolbar plug-in.
            _toolbarPlugin = _definition.ViewItemToolbarPlugins.Single();
        }

        /// <summary>
        /// Starts the plug-in as the client does, with a login for the stand-in already cached.
        /// </summary>
        private void Start(string cachedPassword = StandIn.Password)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(VelroRenDefinition.CredentialCachePath));
            new PelralinCredentialCache(VelroRenDefinition.CredentialCachePath).AddOrUpdate(_standIn.Server.Address, new NetworkCredential(StandIn.User, cachedPassword), _definition.Id.ToByteArray());
            _definition.Init();
            _toolbarPlugin.Init();
        }

        private ImageViewerAddOn AddCamera(string name, Bitmap displayedImage)
        {
            var camera = new Item { Name = name, FQID = new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.Camera } };
            // A button finds its camera only if it is registered here; otherwise Activate reports
            // an unknown id.
            Configuration.Instance.AddItem(camera);
            var viewer = new ImageViewerAddOn { CameraFQID = camera.FQID, DisplayedImage = displayedImage };
            // Announcing the viewer makes its DisplayedImage available to the plug-in.
            ClientControl.Instance.OnNewImageViewerControl(viewer);
            return viewer;
        }

        public void Dispose()
        {
            _bars.Dispose();
            // Closed in reverse order of Init.
            _toolbarPlugin.Close();
            _definition.Close();
            // Removes the cached login so the next test's Start caches its own password.
            new PelralinCredentialCache(VelroRenDefinition.CredentialCachePath).Remove(_standIn.Server.Address);
        }

        private ViewItemToolbarPluginInstance ButtonOn(Guid cameraId)
        {
            var viewItem = new Item();
            // The button locates its camera through this property, which holds the GUID as a
            // string.
            viewItem.Properties["CurrentCameraId"] = cameraId.ToString();
            var button = _toolbarPlugin.GenerateViewItemToolbarPluginInstance();
            button.Init(viewItem, null);
            return button;
        }

        [Fact]
        public void ButtonIsPlacedOnCameraViewItemsOfTheLivePlaybackAndVelroRenWorkSpaces()
        {
            Start();
            var place = _toolbarPlugin.ViewItemToolbarPlaceDefinition;

            Assert.Equal(VelroRenDefinition.VelroRenViewItemToolbarPluginId, _toolbarPlugin.Id);
            Assert.Equal(new[] { ViewAndLayoutItem.CameraBuiltinId }, place.ViewItemIds);
            // Live, playback and the plug-in's own workspace, in this order.
            Assert.Equal(new[] { ClientControl.LiveBuildInWorkSpaceId, ClientControl.PlaybackBuildInWorkSpaceId, VelroRenDefinition.VelroRenWorkSpacePluginId }, place.WorkSpaceIds);
            Assert.Equal(WorkSpaceState.Normal, Assert.Single(place.WorkSpaceStates));
            Assert.Equal(ToolbarPluginOverflowMode.AlwaysInOverflow, _toolbarPlugin.ToolbarPluginOverflowMode);
        }

        [Fact]
        public void ButtonIconFollowsTheTheme()
        {
            Start();
            ClientControl.Instance.Theme.ThemeType = ThemeType.Dark;
            var button = ButtonOn(Guid.NewGuid());
            Assert.Equal("Pelralin Intelligence", button.Title);
            Assert.Equal("Send to Pelralin", button.Tooltip);
            // The red channel of a middle pixel differs between the themes, so comparing it is
            // enough to tell the icons apart.
            Assert.Equal(0xE0, ((Bitmap)button.Icon).GetPixel(8, 8).R);

            ClientControl.Instance.Theme.ThemeType = ThemeType.Light;
            EnvironmentManager.Instance.PostMessage(new Message(MessageId.SmartClient.ThemeChangedIndication));
            Assert.Equal(0x20, ((Bitmap)button.Icon).GetPixel(8, 8).R);

            // After Close the button ignores theme changes and keeps the light-theme icon.
            button.Close();
            ClientControl.Instance.Theme.ThemeType = ThemeType.Dark;
            EnvironmentManager.Instance.PostMessage(new Message(MessageId.SmartClient.ThemeChangedIndication));
            Assert.Equal(0x20, ((Bitmap)button.Icon).GetPixel(8, 8).R);
        }

        [Fact]
        public void ActivateWithAnUnknownCameraShowsAnErrorNamingIt()
        {
            Start();
            var cameraId = Guid.NewGuid();

            ButtonOn(cameraId).Activate();

            // The id was never registered, so the error names the raw id.
            _bars.WaitFor(b => b.MessageType == SmartClientMessageDataType.Error && b.Message == "Pelralin Intelligence: Failed to find camera with id " + cameraId);
        }

        [Fact]
        public void ActivateWithNoDisplayedImageShowsAnError()
        {
            Start();
            // The only viewer of the camera has closed, so no image of it is displayed.
            var viewer = AddCamera("Back yard", new Bitmap(16, 12));
            viewer.Close();

            ButtonOn(viewer.CameraFQID.ObjectId).Activate();

            // The camera is known but has no open viewer, so the error names the camera.
            _bars.WaitFor(b => b.MessageType == SmartClientMessageDataType.Error && b.Message == "Pelralin Intelligence: Unable to retrieve image from Back yard");
        }

        [Fact]
        public void ActivateSendsTheDisplayedImageToPelralin()
        {
            Start();
            var camera = AddCamera("Front door", new Bitmap(16, 12)).CameraFQID;

            ButtonOn(camera.ObjectId).Activate();

            // The bar ends in Success, keeps the sending text and offers an Open button.
            _bars.WaitFor(b => b.TaskState == SmartClientMessageDataTaskState.Success && b.ButtonText == "Open" && b.Message == "Sending the image of Front door to Pelralin");
            var upload = _standIn.Server.Uploads.Values.Single(u => u.Metadata["cameraId"] == camera.ObjectId.ToString());
            Assert.Equal("Front door", upload.Metadata["cameraName"]);
            // Only the first two bytes are checked, not the full encoded image.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, upload.Image.Take(2));
        }

        [Fact]
        public void CachedLoginThatTheServiceRefusesIsRemoved()
        {
            // The cached password is wrong, so the service refuses the login attempted on
            // Activate.
            Start("wrong");
            var camera = AddCamera("Front door", new Bitmap(16, 12)).CameraFQID;

            ButtonOn(camera.ObjectId).Activate();

            _bars.WaitFor(b => b.TaskState == SmartClientMessageDataTaskState.Error && b.Message.EndsWith(": Wrong user name or password."));
            // After the refusal the login is gone from the cache file.
            Assert.Null(new PelralinCredentialCache(VelroRenDefinition.CredentialCachePath).GetCredential(_standIn.Server.Address, _definition.Id.ToByteArray()));
        }
    }
}
