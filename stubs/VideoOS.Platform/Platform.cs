// Plain stand-in for the host's VideoOS.Platform SDK, which no registry serves: only the members
// that the VelroRen plug-in, its tests and the host example call. It passes messages in-process and
// holds what the host sets (cameras, theme, image viewers); nothing of the host itself is here.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using VideoOS.Platform.Client;
using VideoOS.Platform.Messaging;

namespace VideoOS.Platform
{
    public class FQID
    {
        public Guid ObjectId { get; set; }
        public Guid Kind { get; set; }
    }

    public class Item
    {
        public string Name { get; set; }
        public FQID FQID { get; set; }
        public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
    }

    public static class Kind
    {
        public static readonly Guid Camera = new Guid("5135ba21-f1dc-4321-806a-6ce2017343c0");
    }

    public static class ViewAndLayoutItem
    {
        public static readonly Guid CameraBuiltinId = new Guid("7a7c3d1e-0f3b-4f4e-9a7e-2f0c61d0b6a1");
    }

    public enum WorkSpaceState
    {
        Normal
    }

    public class PathNotFoundMIPException : Exception
    {
        public PathNotFoundMIPException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// The items the host knows; the host adds them.
    /// </summary>
    public class Configuration
    {
        private readonly List<Item> _items = new List<Item>();

        public static Configuration Instance { get; } = new Configuration();

        public void AddItem(Item item)
        {
            lock (_items) _items.Add(item);
        }

        public Item GetItem(Guid id, Guid kind)
        {
            lock (_items) return _items.FirstOrDefault(i => i.FQID.ObjectId == id && i.FQID.Kind == kind);
        }
    }

    /// <summary>
    /// In-process message bus: a message goes to every receiver registered for its id, on the
    /// caller's thread.
    /// </summary>
    public class EnvironmentManager
    {
        private readonly List<Tuple<MessageReceiver, string>> _receivers = new List<Tuple<MessageReceiver, string>>();

        public static EnvironmentManager Instance { get; } = new EnvironmentManager();

        public object RegisterReceiver(MessageReceiver receiver, MessageIdFilter filter)
        {
            var registration = Tuple.Create(receiver, filter.MessageId);
            lock (_receivers) _receivers.Add(registration);
            return registration;
        }

        public void UnRegisterReceiver(object registration)
        {
            lock (_receivers) _receivers.Remove((Tuple<MessageReceiver, string>)registration);
        }

        public void PostMessage(Message message)
        {
            SendMessage(message);
        }

        /// <summary>
        /// Returns the receivers' answers as a Collection&lt;object&gt;, or null when none is registered.
        /// </summary>
        public object SendMessage(Message message)
        {
            List<MessageReceiver> receivers;
            lock (_receivers) receivers = _receivers.Where(r => r.Item2 == message.MessageId).Select(r => r.Item1).ToList();
            if (receivers.Count == 0)
                return null;
            return new Collection<object>(receivers.Select(receiver => receiver(message, null, null)).ToList());
        }
    }

    /// <summary>
    /// What a plug-in offers the host, which creates it and calls Init and Close.
    /// </summary>
    public abstract class PluginDefinition
    {
        public abstract Guid Id { get; }
        public abstract string Name { get; }
        public virtual List<ViewItemToolbarPlugin> ViewItemToolbarPlugins => new List<ViewItemToolbarPlugin>();

        public abstract void Init();
        public abstract void Close();
    }
}
