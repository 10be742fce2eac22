// Starts a FakeGps and prints each status and position until its route ends (about 32 seconds).
using System;
using System.Globalization;
using System.Windows;
using AllaLix;

var gps = new FakeGps();
gps.StatusChanged += (sender, e) => Console.WriteLine("status " + e.Status);
gps.PositionChanged += (sender, e) => Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "position {0:0.000000},{1:0.000000} course {2} speed {3:0.00} m/s",
    e.Position.Location.Latitude, e.Position.Location.Longitude, e.Position.Location.Course, e.Position.Location.Speed));
gps.Start();
Deployment.Current.Dispatcher.RunUntilIdle();
Console.WriteLine("route ended");
