using System;
using System.Collections.Generic;
using System.Linq;
using VideoOS.Platform.Client;

namespace VelroRen.Client
{
    /// <summary>
    /// Keeps each image viewer that the client opens until it closes, so that the image a camera
    /// displays can be found from the camera's id.
    /// </summary>
    internal class ImageViewerAddOnCollection
    {
        private readonly List<ImageViewerAddOn> _imageViewerAddOns = new List<ImageViewerAddOn>();

        public static ImageViewerAddOnCollection Instance { get; } = new ImageViewerAddOnCollection();

        /// <summary>
        /// Listens for new image viewers; must run before any image viewer opens.
        /// </summary>
        public void Start()
        {
            ClientControl.Instance.NewImageViewerControlEvent += NewImageViewerControl;
        }

        public void Stop()
        {
            ClientControl.Instance.NewImageViewerControlEvent -= NewImageViewerControl;
            lock (_imageViewerAddOns) _imageViewerAddOns.Clear();
        }

        /// <summary>
        /// Returns an image viewer showing the camera, or null when none does.
        /// </summary>
        public ImageViewerAddOn GetImageViewerAddOn(Guid cameraId)
        {
            lock (_imageViewerAddOns) return _imageViewerAddOns.FirstOrDefault(a => a.CameraFQID?.ObjectId == cameraId);
        }

        private void NewImageViewerControl(ImageViewerAddOn imageViewerAddOn)
        {
            lock (_imageViewerAddOns) _imageViewerAddOns.Add(imageViewerAddOn);
            imageViewerAddOn.CloseEvent += ImageViewerClosed;
        }

        private void ImageViewerClosed(object sender, EventArgs e)
        {
            var imageViewerAddOn = (ImageViewerAddOn)sender;
            imageViewerAddOn.CloseEvent -= ImageViewerClosed;
            lock (_imageViewerAddOns) _imageViewerAddOns.Remove(imageViewerAddOn);
        }
    }
}
