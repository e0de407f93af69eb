/*
 * Adds an overflow toolbar action to camera view items that sends the frame currently shown for
 * the item's camera, stamped with the playback time, as an upload request message.
 * SendToPelralinButton sets where the action may appear and returns a new
 * SendToPelralinButtonInstance each time the platform asks for one. The instance registers a
 * theme-change receiver in Init, swaps its icon whenever the theme changes, and unregisters its
 * receivers in Close. Any failure during Activate is reported to the user as an error message bar
 * instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace VelroRen.Client
{

    public class SendToPelralinButtonInstance : ViewItemToolbarPluginInstance
    {
        private Item _viewItemInstance;

        public override void Init(Item viewItemInstance, Item window)
        {
            _viewItemInstance = viewItemInstance;
            Title = "Pelralin Intelligence";
            Tooltip = Properties.Resources.SendToPelralin;

            // The registration object is kept so that Close can pass it to UnRegisterReceiver.
            _messageRegistrationObjects.Add(EnvironmentManager.Instance.RegisterReceiver(
                new MessageReceiver(ThemeChangedReceiver),
                new MessageIdFilter(MessageId.SmartClient.ThemeChangedIndication)));

            SetIcon();
        }

        private void SetIcon()
        {
            switch (ClientControl.Instance.Theme.ThemeType)
            {
                case ThemeType.Dark:
                    Icon = Properties.Resources.PelralinLogoDark.ToBitmap();
                    break;
                case ThemeType.Light:
                    Icon = Properties.Resources.PelralinLogoLight.ToBitmap();
                    break;
                default:
                    // Only Dark and Light have logos; any other theme type throws here, both from
                    // Init and from the theme-change receiver.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private object ThemeChangedReceiver(Message message, FQID destination, FQID sender)
        {
            SetIcon();
            return null;
        }

        public override void Activate()
        {
            // The work runs on a thread-pool thread so the click returns at once; since nothing
            // awaits the returned task, every exception must be caught inside.
            Task.Run(() =>
            {
                try
                {
                    // There is no ViewItemInstance.ViewItemConfiguration anymore, so we extract the Camera ID from the properties:
                    string cameraId = _viewItemInstance.Properties["CurrentCameraId"];
                    // A malformed id makes Guid.Parse throw; like the camera-not-found case, that
                    // ends in the catch and becomes an error message bar.
                    Item cameraItem = Configuration.Instance.GetItem(Guid.Parse(cameraId), Kind.Camera);
                    if (cameraItem == null)
                        throw new PathNotFoundMIPException(string.Format(Properties.Resources.FailedToFindCameraWithId, cameraId));

                    // Get the image loaded by the camera. Does not seem to be an elegant way to do this in the MIP SDK, sadly.
                    var imageViewerAddOn = ImageViewerAddOnCollection.Instance.GetImageViewerAddOn(cameraItem.FQID.ObjectId);

                    // Get the time stamp for when the image was captured. If there is no time stamp available (e.g. live view), fall back to .NET DateTime.UtcNow.
                    var timestampQueryReply = EnvironmentManager.Instance.SendMessage(
                        new Message("SmartClient.GetCurrentPlaybackTimeRequest"));
                    // A null reply or a null first entry falls back to UtcNow, while a reply of
                    // another shape throws InvalidCastException and lands in the catch.
                    var timestamp = (DateTime?)((Collection<object>)timestampQueryReply)?[0]
                                    ?? DateTime.UtcNow;

                    var uploadRequestData = new ImageUploadRequestData()
                    {
                        CameraItem = cameraItem,
                        UtcTimestamp = timestamp,
                        Image = imageViewerAddOn?.GetCurrentDisplayedImageAsBitmap(),
                    };
                    // Image is null both when the camera has no image viewer add-on and when the
                    // add-on returns no bitmap.
                    if (uploadRequestData.Image == null)
                        throw new Exception("Unable to retrieve image from " + cameraItem.Name);

                    // Good to go.
                    EnvironmentManager.Instance.PostMessage(
                        new Message("VelroRen.PelralinUploadRequestData", uploadRequestData));
                }
                catch (Exception e)
                {
                    // The returned bar is not kept; it is closable by default, so the user
                    // dismisses it.
                    MessageBar.Error($"{Title}: {e.Message}");
                }
            });
        }
        
        public override void Close()
        {
            _messageRegistrationObjects.ForEach(o=> EnvironmentManager.Instance.UnRegisterReceiver(o));
        }

        private readonly List<object> _messageRegistrationObjects = new List<object>();
    }

    internal class SendToPelralinButton : ViewItemToolbarPlugin
    {
        #region Overrides of ViewItemToolbarPlugin

        public override Guid Id => VelroRenDefinition.VelroRenViewItemToolbarPluginId;

        public override string Name => Properties.Resources.SendToPelralin;

        public override ToolbarPluginOverflowMode ToolbarPluginOverflowMode => ToolbarPluginOverflowMode.AlwaysInOverflow;

        public override void Init()
        {
            // Restricts the button to built-in camera view items in the live, playback and plugin
            // workspaces, and only in the Normal workspace state.
            ViewItemToolbarPlaceDefinition.ViewItemIds = new List<Guid>() { ViewAndLayoutItem.CameraBuiltinId };
            ViewItemToolbarPlaceDefinition.WorkSpaceIds = new List<Guid>() { ClientControl.LiveBuildInWorkSpaceId, ClientControl.PlaybackBuildInWorkSpaceId, VelroRenDefinition.VelroRenWorkSpacePluginId };
            ViewItemToolbarPlaceDefinition.WorkSpaceStates = new List<WorkSpaceState>() { WorkSpaceState.Normal };
        }

        public override void Close() { }

        #endregion

        public override ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance()
        {
            return new SendToPelralinButtonInstance();
        }
    }

}
