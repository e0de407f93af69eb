using System;
using System.IO;
using QuabeVan;

namespace QuabeVanExample
{
    /// <summary>
    /// QuabeVanExample.exe user password photo.jpg [cameraName]: signs in to the service that
    /// app.config names, uploads one JPEG snapshot and signs out.
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            var client = new PelralinApiClient();
            client.LoginStateChanged += (sender, loggedIn) => Console.WriteLine("Logged in: " + loggedIn);

            Console.WriteLine("Dashboard: " + client.DashboardUrl);
            Console.WriteLine("Registration: " + client.RegistrationUrl);

            client.Login(args[0], args[1]);
            Console.WriteLine("Customer landing: " + client.CustomerLandingUrl);

            var response = client.UploadPhoto("example-camera", File.ReadAllBytes(args[2]), DateTime.UtcNow, args.Length > 3 ? args[3] : null);
            Console.WriteLine("Result: " + response.RedirectUrl);

            client.Logout();
        }
    }
}
