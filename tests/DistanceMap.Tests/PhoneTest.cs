using System;
using System.Device.Location;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DistanceMap.Tests
{
    // Starts Distance Map through the emulator's own host, in-process, on a cleared isolated store, with the maps
    // replacement behind http_proxy; dialogs take their answers from the given input lines.
    public abstract class PhoneTest
    {
        protected readonly StringWriter Output = new StringWriter();
        protected PhoneHost Host;

        /// <summary>
        /// Runs once per test process, so every test shares one maps server behind the same
        /// http_proxy.
        /// </summary>
        static PhoneTest()
        {
            Environment.SetEnvironmentVariable("http_proxy", MapsApi.MapsServer.Start().ProxyUrl);
        }

        protected PhoneTest()
        {
            // Files saved by earlier tests, such as saved locations, would otherwise show up in
            // this one.
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (var file in store.GetFileNames("*"))
            {
                store.DeleteFile(file);
            }
            // Dialogs print to the console, so tests read their titles from Output.
            Console.SetOut(Output);
        }

        // Starts the app with the GPS at the position (null: no fix); input holds the answers to its dialogs.
        protected string Start(string input, double? latitude = 47.6097, double? longitude = -122.3331)
        {
            Answer(input);
            // If a latitude is given, a longitude is needed too. longitude.Value throws when it is
            // null.
            Host = new PhoneHost(typeof(App).Assembly, latitude == null ? null : new GeoCoordinate(latitude.Value, longitude.Value));
            Host.Start();
            return Host.Screen();
        }

        protected string Do(string command, string input = "")
        {
            Answer(input);
            Host.Execute(command);
            return Host.Screen();
        }

        /// <summary>
        /// Each call replaces standard input. With "", any dialog sees end of input at once.
        /// </summary>
        protected static void Answer(string input) => Console.SetIn(new StringReader(input));
    }
}
