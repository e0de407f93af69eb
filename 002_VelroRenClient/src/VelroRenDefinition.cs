using System;
using System.Collections.Generic;
using VideoOS.Platform;
using VideoOS.Platform.Client;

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

        private readonly List<ViewItemToolbarPlugin> _viewItemToolbarPlugins = new List<ViewItemToolbarPlugin> { new SendToPelralinButton() };

        public override Guid Id => VelroRenPluginId;

        public override string Name => "VelroRen";

        public override List<ViewItemToolbarPlugin> ViewItemToolbarPlugins => _viewItemToolbarPlugins;

        public override void Init()
        {
            ImageViewerAddOnCollection.Instance.Start();
        }

        public override void Close()
        {
            ImageViewerAddOnCollection.Instance.Stop();
        }
    }
}
