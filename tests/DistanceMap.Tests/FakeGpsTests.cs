/*
 * Starts a FakeGps, pumps the dispatcher until idle and checks what it reports: statuses NoData
 * then Ready, 60 positions along its route ending at the last point with a fixed course, and
 * Disabled after Stop. It also checks that the starting point reads the same under a culture whose
 * decimal separator is a comma.
 */
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.Linq;
using System.Windows;
using AllaLix;
using Xunit;

namespace DistanceMap.Tests
{
    public class FakeGpsTests
    {
        [Fact]
        public void ReplaysItsRouteFromTheFirstPointToTheLastThenStops()
        {
            var gps = new FakeGps();
            var statuses = new List<GeoPositionStatus>();
            var positions = new List<GeoCoordinate>();
            gps.StatusChanged += (sender, e) => statuses.Add(e.Status);
            gps.PositionChanged += (sender, e) => positions.Add(e.Position.Location);

            gps.Start();
            // Drains every queued update, so all 60 positions have arrived before the asserts run.
            Deployment.Current.Dispatcher.RunUntilIdle();

            Assert.Equal(new[] { GeoPositionStatus.NoData, GeoPositionStatus.Ready }, statuses);
            Assert.Equal(60, positions.Count);
            // The first reported point is already one sixtieth of the way along: 36.56679 +
            // 0.00064 / 60 ≈ 36.5668007, compared to 9 decimal places.
            Assert.Equal(36.56679 + (36.56743 - 36.56679) / 60, positions[0].Latitude, 9);
            Assert.Equal(36.56743, positions.Last().Latitude, 9);
            Assert.Equal(-121.94761, positions.Last().Longitude, 9);
            Assert.All(positions, p => Assert.Equal(298.6, p.Course));
            gps.Stop();
            Assert.Equal(GeoPositionStatus.Disabled, gps.Status);
        }

        [Fact]
        public void ReadsItsRouteAlikeWhereTheDecimalSeparatorIsAComma()
        {
            var culture = CultureInfo.CurrentCulture;
            // Under de-DE, "36.56679" would not read as intended, so this catches route text
            // parsed with the current culture.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                var gps = new FakeGps();
                gps.Start();
                // Read straight after Start, without pumping, so the starting point has to be
                // there at once.
                Assert.Equal(36.56679, gps.Position.Location.Latitude, 9);
                Assert.Equal(-121.94615, gps.Position.Location.Longitude, 9);
            }
            finally
            {
                // Put back so later tests run under the culture they started with.
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
