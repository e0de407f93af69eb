// Plain stand-in for the host's VideoOS.Platform SDK (see Platform.cs): the client side.
using System;
using System.Collections.Generic;
using System.Drawing;

namespace VideoOS.Platform.Client
{
    public enum ThemeType
    {
        Dark,
        Light
    }

    public class Theme
    {
        public ThemeType ThemeType { get; set; }
    }

    public delegate void NewImageViewerControlHandler(ImageViewerAddOn imageViewerAddOn);

    public class ClientControl
    {
        public static readonly Guid LiveBuildInWorkSpaceId = new Guid("0b9c3f12-8a5e-4f2e-b6d4-3c1e7a9f0d21");
        public static readonly Guid PlaybackBuildInWorkSpaceId = new Guid("9e2d4a6b-1c3f-4b7a-8e5d-6f0a2c4b8d13");

        public static ClientControl Instance { get; } = new ClientControl();

        public Theme Theme { get; } = new Theme();

        public event NewImageViewerControlHandler NewImageViewerControlEvent;

        /// <summary>
        /// Called by the host when it opens an image viewer.
        /// </summary>
        public void OnNewImageViewerControl(ImageViewerAddOn imageViewerAddOn)
        {
            NewImageViewerControlEvent?.Invoke(imageViewerAddOn);
        }
    }

    /// <summary>
    /// An image viewer of the host; the host sets the camera and the image it displays.
    /// </summary>
    public class ImageViewerAddOn
    {
        public FQID CameraFQID { get; set; }
        public Bitmap DisplayedImage { get; set; }

        public event EventHandler CloseEvent;

        public Bitmap GetCurrentDisplayedImageAsBitmap()
        {
            return DisplayedImage == null ? null : new Bitmap(DisplayedImage);
        }

        public void Close()
        {
            CloseEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum ToolbarPluginOverflowMode
    {
        AsNeeded,
        AlwaysInOverflow
    }

    public class ViewItemToolbarPlaceDefinition
    {
        public List<Guid> ViewItemIds { get; set; }
        public List<Guid> WorkSpaceIds { get; set; }
        public List<WorkSpaceState> WorkSpaceStates { get; set; }
    }

    /// <summary>
    /// A toolbar button that the host places on view items; it makes one instance per view item.
    /// </summary>
    public abstract class ViewItemToolbarPlugin
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual ToolbarPluginOverflowMode ToolbarPluginOverflowMode => ToolbarPluginOverflowMode.AsNeeded;
        public ViewItemToolbarPlaceDefinition ViewItemToolbarPlaceDefinition { get; } = new ViewItemToolbarPlaceDefinition();

        public abstract void Init();
        public abstract void Close();
        public abstract ViewItemToolbarPluginInstance GenerateViewItemToolbarPluginInstance();
    }

    public abstract class ViewItemToolbarPluginInstance
    {
        public string Title { get; set; }
        public string Tooltip { get; set; }
        public Image Icon { get; set; }

        public abstract void Init(Item viewItemInstance, Item window);
        public abstract void Activate();
        public abstract void Close();
    }
}
