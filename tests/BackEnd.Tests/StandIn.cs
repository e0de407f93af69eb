using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Xml;
using QuabeVan;
using QuabeVan.Utilities;
using Xunit;

namespace BackEnd.Tests
{
    /// <summary>
    /// Shared by every test class: points the app.config beside QuabeVan.dll at an in-process
    /// Pelralin stand-in on a free port and turns both kinds of logging on, before any test reads
    /// the settings (the logging flags are read once).
    /// </summary>
    public class StandIn
    {
        public const string User = "demo", Password = "demo-password";

        public PelralinServer.PelralinServer Server { get; }
        public StringWriter ServerOutput { get; } = new StringWriter();

        public StandIn()
        {
            var address = FreeAddress();
            SetConfig("baseUrl", address);
            SetConfig("clientLogging", "true");
            SetConfig("serverLogging", "true");
            Server = new PelralinServer.PelralinServer(address, new[] { User + ":" + Password }, TextWriter.Synchronized(ServerOutput));
            Server.Start();
        }

        public static string FreeAddress()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var address = "http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/";
            listener.Stop();
            return address;
        }

        /// <summary>
        /// A client built while app.config names another service address; the stand-in's is put back.
        /// </summary>
        public PelralinApiClient ClientAt(string address)
        {
            SetConfig("baseUrl", address);
            try { return new PelralinApiClient(); }
            finally { SetConfig("baseUrl", Server.Address); }
        }

        /// <summary>
        /// The folder of QuabeVan.dll as built; the test runner may load a shadow copy from elsewhere.
        /// </summary>
        public static string AssemblyFolder => Path.GetDirectoryName(new Uri(typeof(ConfigurationSettings).Assembly.CodeBase).LocalPath);

        public static void SetConfig(string key, string value)
        {
            var path = Path.Combine(AssemblyFolder, "app.config");
            var document = new XmlDocument();
            document.Load(path);
            ((XmlElement)document.SelectSingleNode($"//add[@key='{key}']")).SetAttribute("value", value);
            document.Save(path);
        }
    }

    [CollectionDefinition(nameof(StandIn))]
    public class StandInCollection : ICollectionFixture<StandIn>
    {
    }
}
