using System;
using System.Drawing;
using System.Linq;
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

        public PluginTests()
        {
            _definition.Init();
            _toolbarPlugin = _definition.ViewItemToolbarPlugins.Single();
            _toolbarPlugin.Init();
        }

        public void Dispose()
        {
            _bars.Dispose();
            _toolbarPlugin.Close();
            _definition.Close();
        }

        private ViewItemToolbarPluginInstance ButtonOn(Guid cameraId)
        {
            var viewItem = new Item();
            viewItem.Properties["CurrentCameraId"] = cameraId.ToString();
            var button = _toolbarPlugin.GenerateViewItemToolbarPluginInstance();
            button.Init(viewItem, null);
            return button;
        }

        [Fact]
        public void ButtonIsPlacedOnCameraViewItemsOfTheLivePlaybackAndVelroRenWorkSpaces()
        {
            var place = _toolbarPlugin.ViewItemToolbarPlaceDefinition;

            Assert.Equal(VelroRenDefinition.VelroRenViewItemToolbarPluginId, _toolbarPlugin.Id);
            Assert.Equal(new[] { ViewAndLayoutItem.CameraBuiltinId }, place.ViewItemIds);
            Assert.Equal(new[] { ClientControl.LiveBuildInWorkSpaceId, ClientControl.PlaybackBuildInWorkSpaceId, VelroRenDefinition.VelroRenWorkSpacePluginId }, place.WorkSpaceIds);
            Assert.Equal(WorkSpaceState.Normal, Assert.Single(place.WorkSpaceStates));
            Assert.Equal(ToolbarPluginOverflowMode.AlwaysInOverflow, _toolbarPlugin.ToolbarPluginOverflowMode);
        }

        [Fact]
        public void ButtonIconFollowsTheTheme()
        {
            ClientControl.Instance.Theme.ThemeType = ThemeType.Dark;
            var button = ButtonOn(Guid.NewGuid());
            Assert.Equal("Pelralin Intelligence", button.Title);
            Assert.Equal("Send to Pelralin", button.Tooltip);
            Assert.Equal(0xE0, ((Bitmap)button.Icon).GetPixel(8, 8).R);

            ClientControl.Instance.Theme.ThemeType = ThemeType.Light;
            EnvironmentManager.Instance.PostMessage(new Message(MessageId.SmartClient.ThemeChangedIndication));
            Assert.Equal(0x20, ((Bitmap)button.Icon).GetPixel(8, 8).R);

            button.Close();
            ClientControl.Instance.Theme.ThemeType = ThemeType.Dark;
            EnvironmentManager.Instance.PostMessage(new Message(MessageId.SmartClient.ThemeChangedIndication));
            Assert.Equal(0x20, ((Bitmap)button.Icon).GetPixel(8, 8).R);
        }

        [Fact]
        public void ActivateWithAnUnknownCameraShowsAnErrorNamingIt()
        {
            var cameraId = Guid.NewGuid();

            ButtonOn(cameraId).Activate();

            _bars.WaitFor(b => b.MessageType == SmartClientMessageDataType.Error && b.Message == "Pelralin Intelligence: Failed to find camera with id " + cameraId);
        }

        [Fact]
        public void ActivateWithNoDisplayedImageShowsAnError()
        {
            var camera = new Item { Name = "Back yard", FQID = new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.Camera } };
            Configuration.Instance.AddItem(camera);
            ClientControl.Instance.OnNewImageViewerControl(new ImageViewerAddOn { CameraFQID = camera.FQID });

            ButtonOn(camera.FQID.ObjectId).Activate();

            _bars.WaitFor(b => b.MessageType == SmartClientMessageDataType.Error && b.Message == "Pelralin Intelligence: Unable to retrieve image from Back yard");
        }
    }
}
