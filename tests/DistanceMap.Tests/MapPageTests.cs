/*
 * Drives the map page through PhoneTest's Do, which runs one command and returns the printed
 * screen, and asserts on those screen lines and on the dialog text written to Output.
 * Start("ok\n") answers the app's first dialog with ok. Set opens settings, applies the given taps
 * and picks, and saves, answering the save dialog with ok. It returns the map screen that follows,
 * so the settings' effect can be checked straight away.
 */
using Xunit;

namespace DistanceMap.Tests
{
    public class MapPageTests : PhoneTest
    {
        string Set(params string[] taps)
        {
            // "save" and "settings" are matched by label text, so these names must stay unique
            // enough on their screens.
            Do("tap settings");
            foreach (var tap in taps)
            {
                Do(tap);
            }
            return Do("tap save", "ok\n");
        }

        [Fact]
        public void PinFromMyLocationReadsTheGreatCircleDistanceAndFollowsTheGps()
        {
            Start("ok\n");
            // A pin added at the GPS position measures zero from it.
            Assert.Contains("pin .00 Feet  / from current location at 47.609700,-122.333100", Do("tap add pin"));

            // Moving the GPS 0.009° north is about 1,000.75 m on a 6,371 km sphere, or 1,000.75 /
            // 0.3048 ≈ 3,283.31 ft. The pin's text is recomputed while its location stays put.
            Assert.Contains("pin 3,283.31 Feet  / from current location at 47.609700,-122.333100", Do("gps 47.6187 -122.3331"));
        }

        [Fact]
        public void PointToPointMeasuresFromTheStartingPointWhoseMenuCannotDeleteIt()
        {
            Start("ok\n");
            Set("tap Point to point", "pick lstDistanceUnit Meters");
            // In point-to-point mode the first pin becomes the starting point, not a distance.
            Assert.Contains("pin StartingPoint Starting Point at 47.609700,-122.333100", Do("tap add pin"));
            Do("gps 47.6187 -122.3331");
            Do("tap my location");
            // The same 0.009° leg as above, now in metres.
            Assert.Contains("pin 1,000.75 Meters  / from Starting Point at 47.618700,-122.333100", Do("tap add pin"));

            string menu = Do("tap Starting Point");
            Assert.Contains("-- menu --", menu);
            Assert.Contains("location info", menu);
            // The starting point's menu offers location info but no delete.
            Assert.DoesNotContain("delete pin", menu);
        }

        [Fact]
        public void TotalDistanceAddsTheLegsAndDrawsALineThroughThePins()
        {
            Start("ok\n");
            Set("tap Total distance", "pick lstDistanceUnit Kilometers");
            Do("tap add pin");
            Do("gps 47.6187 -122.3331");
            Do("tap my location");
            Do("tap add pin");
            Do("gps 47.6097 -122.3331");
            Do("tap my location");
            string screen = Do("tap add pin");

            // Two legs of about 1.00075 km, north and back, sum to 2.0015, shown as 02.00.
            Assert.Contains("Total Distance 02.00 Kilometers", screen);
            // Only the first two points are asserted. The third lies on the first, so the line's
            // text is a prefix check.
            Assert.Contains("line through 47.609700,-122.333100  47.618700,-122.333100", screen);
        }

        [Fact]
        public void DeletePinRemovesTheTappedPin()
        {
            Start("ok\n");
            // Moves the view off the GPS point before adding the pin. "tap 3" below relies on the
            // new pin being the third numbered entry on the screen, and tapping a pin opens its
            // menu.
            Do("drag 100 0");
            Do("tap add pin");
            Assert.Contains("location info", Do("tap 3"));

            string screen = Do("tap delete pin");
            Assert.DoesNotContain("from current location", screen);
            // Deleting from the menu also closes it.
            Assert.DoesNotContain("-- menu --", screen);
        }

        [Fact]
        public void DeleteAllAsksAndKeepsThePinsOnCancelAndTheMarkerOnOk()
        {
            Start("ok\n");
            Do("tap add pin");
            Assert.Contains("from current location", Do("tap delete all", "cancel\n"));
            // The confirm dialog's title and text are printed as "[title] text" into Output.
            Assert.Contains("[Confirm] Delete All Pins?", Output.ToString());

            string screen = Do("tap delete all", "ok\n");
            Assert.DoesNotContain("from current location", screen);
            // Delete all removes the distance pins but keeps the blinking location marker.
            Assert.Contains("pin bingMapLocator (BlinkingLocation)", screen);
        }

        [Fact]
        public void MyLocationCentresTheMapOnTheGps()
        {
            Start("ok\n");
            // The drag first moves the centre away, so the next assert proves my location
            // re-centres the map.
            Assert.DoesNotContain("map centre 47.609700,-122.333100", Do("drag 200 300"));

            Assert.Contains("map centre 47.609700,-122.333100 zoom 15", Do("tap my location"));
        }

        [Fact]
        public void CompassTurnsWithTheHeadingAndGrowsAndShrinksWhenTapped()
        {
            Start("ok\n");
            // A heading of 90 turns the compass top image by 90°.
            Assert.Contains("image CompassTop /Images/compasstop.png 80x80 Left/Top rotated 90°", Do("heading 90"));

            string enlarged = Do("tap CompassTop");
            Assert.Contains("compassbottom.png 200x200", enlarged);
            Assert.Contains("compasstop.png 200x200", enlarged);
            // A second tap returns both images to 80x80.
            Assert.Contains("compasstop.png 80x80", Do("tap CompassTop"));
        }

        [Fact]
        public void FullScreenMinimisesTheAppBarAndFadesTheGpsStatusUntilTappedAgain()
        {
            Start("ok\n");
            string full = Do("tap FullScreen");
            Assert.Contains("/Images/fullscreenexit.png", full);
            Assert.Contains("-- app bar (minimized) --", full);
            // In full screen the GPS status text is faded to nothing or hidden, so the screen no
            // longer lists it.
            Assert.DoesNotContain("GPS Status", full);

            string back = Do("tap FullScreen");
            Assert.Contains("/Images/fullscreen.png", back);
            Assert.Contains("-- app bar --", back);
            Assert.Contains("GPS Status: Ready", back);
        }

        [Fact]
        public void RotateKeepsTheCrosshairCentred()
        {
            Start("ok\n");
            string screen = Do("rotate");

            // Rotating switches the page to landscape while the crosshair keeps centred alignment.
            Assert.Contains("==== MainPage (LandscapeLeft)", screen);
            Assert.Contains("image crosshair /Images/crosshair.png 48x48 Center/Center", screen);
        }

        [Fact]
        public void SavedSettingsApplyOnTheMapAndAModeChangeClearsThePins()
        {
            Start("ok\n");
            Do("tap add pin");
            // The pin added above lets the mode change show that pins are cleared.
            string screen = Set("tap Aerial", "tap Point to point", "pick lstDistanceUnit Nautical Miles");

            Assert.Contains("zoom 15 aerial", screen);
            Assert.Contains("add a starting point", screen);
            Assert.DoesNotContain("from current location", screen);
            Do("tap add pin");
            // Moves the view so the second pin lies some distance from the starting point.
            Do("drag 0 -400");
            Assert.Contains("Nautical Miles  / from Starting Point", Do("tap add pin"));
            Do("tap settings");
            // Host.Screen() re-reads the settings page without running a command, to see the saved
            // unit kept.
            Assert.Contains("Distance Unit: Nautical Miles", Host.Screen());
        }

        [Fact]
        public void CancelledSettingsChangeNothing()
        {
            Start("ok\n");
            Do("tap settings");
            Do("tap Aerial");
            Do("pick lstDistanceUnit Miles");
            // Leaves settings without saving, so Aerial and Miles must not take effect.
            Do("tap cancel");

            Assert.Contains("zoom 15 road", Host.Screen());
            Assert.Contains("Feet  / from current location", Do("tap add pin"));
            Do("tap settings");
            Assert.Contains("(o) Road", Host.Screen());
            Assert.Contains("Distance Unit: Feet", Host.Screen());
        }

        [Fact]
        public void LocationOffStopsTheGpsAndDisablesFromMyLocation()
        {
            Start("ok\n");
            // Tapping the toggle flips Use my location off before saving.
            string map = Set("tap Use my location");

            Assert.Contains("GPS Status: Disabled", map);
            Assert.Contains("[Location] Location services are disabled", Output.ToString());
            Do("tap settings");
            // With location off, "From my location" is unchecked and disabled, and the mode falls
            // back to point to point.
            Assert.Contains("( ) From my location (disabled)", Host.Screen());
            Assert.Contains("(o) Point to point", Host.Screen());
            Assert.Contains("Use my location: Off", Host.Screen());
        }
    }
}
