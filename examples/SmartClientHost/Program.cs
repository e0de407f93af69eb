using System;
using System.Drawing;
using System.Threading;
using VelroRen.Client;
using VideoOS.Platform;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace SmartClientHost
{
    /// <summary>
    /// SmartClientHost.exe image.jpg: does the Smart Client's part for the VelroRen plug-in. It loads
    /// the plug-in, shows the JPEG file as the displayed image of one camera, presses the plug-in's
    /// toolbar button on that camera's view item and prints the message bars that follow.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            var outcome = new ManualResetEventSlim();
            string lastBar = null;
            EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) =>
            {
                var data = (SmartClientMessageData)message.Data;
                var bar = $"Message bar: {data.MessageType} {data.TaskState} \"{data.Message}\" button \"{data.ButtonText}\"";
                // The indeterminate progress bar posts the same bar again and again; each is printed once.
                if (bar != Interlocked.Exchange(ref lastBar, bar))
                    Console.WriteLine(bar);
                if (data.MessageType == SmartClientMessageDataType.Error || (data.MessageType == SmartClientMessageDataType.Task && data.TaskState >= SmartClientMessageDataTaskState.Success))
                    outcome.Set();
                return null;
            }, new MessageIdFilter("SmartClient.SmartClientMessageCommand"));
            // Live view: there is no playback time.
            EnvironmentManager.Instance.RegisterReceiver((message, destination, sender) => null, new MessageIdFilter("SmartClient.GetCurrentPlaybackTimeRequest"));

            var definition = new VelroRenDefinition();
            definition.Init();
            var toolbarPlugin = definition.ViewItemToolbarPlugins[0];
            toolbarPlugin.Init();

            var camera = new Item { Name = "Front door", FQID = new FQID { ObjectId = Guid.NewGuid(), Kind = Kind.Camera } };
            Configuration.Instance.AddItem(camera);
            ClientControl.Instance.OnNewImageViewerControl(new ImageViewerAddOn { CameraFQID = camera.FQID, DisplayedImage = new Bitmap(args[0]) });

            var viewItem = new Item { Name = "Camera view item" };
            viewItem.Properties["CurrentCameraId"] = camera.FQID.ObjectId.ToString();
            var button = toolbarPlugin.GenerateViewItemToolbarPluginInstance();
            button.Init(viewItem, null);
            Console.WriteLine("Button: " + button.Title);
            Console.WriteLine("Tooltip: " + button.Tooltip);

            button.Activate();
            var finished = outcome.Wait(TimeSpan.FromMinutes(2));

            button.Close();
            toolbarPlugin.Close();
            definition.Close();
            return finished ? 0 : 1;
        }
    }
}
