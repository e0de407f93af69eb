using System;
using System.Drawing;
using VideoOS.Platform;

namespace VelroRen.Client
{
    /// <summary>
    /// Sent with the message VelroRen.PelralinUploadRequestData: the camera, the time its image was
    /// captured and the image as displayed.
    /// </summary>
    public class ImageUploadRequestData
    {
        public Item CameraItem { get; set; }
        public DateTime UtcTimestamp { get; set; }
        public Bitmap Image { get; set; }
    }
}
