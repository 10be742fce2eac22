// The start: a console phone that runs Distance Map, with the maps replacement (stubs/MapsApi) on loopback.
// Usage: dotnet run --project stubs/Emulator -- [LAT LON]
using System;

namespace Emulator
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            var maps = MapsApi.MapsServer.Start();
            Environment.SetEnvironmentVariable("http_proxy", maps.ProxyUrl);
            Console.WriteLine("Distance Map on the console phone. Commands: " + Microsoft.Phone.PhoneHost.Commands);
            return Microsoft.Phone.PhoneHost.Run(typeof(DistanceMap.App).Assembly, args);
        }
    }
}
