/*
 * Covers search, location info, saving places and the saved-places list against the maps
 * replacement that PhoneTest puts behind http_proxy. Search and InfoOfAPinAt chain screen
 * commands: search centres the map, a pin is added there and the third screen entry is tapped to
 * open its menu. Unreachable swaps the default web proxy for a dead loopback port for one action.
 * This exercises the app's failure messages, and the proxy is restored afterwards.
 */
using System;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace DistanceMap.Tests
{
    public class PlacesTests : PhoneTest
    {
        string Search(string address)
        {
            Do("tap search");
            Do("type txtSearch " + address);
            // The ok answers the dialog that follows Go, if one appears.
            return Do("tap go", "ok\n");
        }

        string InfoOfAPinAt(string address)
        {
            Search(address);
            Do("tap add pin");
            // Relies on the new pin being the third numbered entry, as in the map page tests.
            Do("tap 3");
            return Do("tap location info");
        }

        // The maps service can't be reached while the action runs: its requests go to a loopback port nothing listens on.
        static void Unreachable(Action action)
        {
            // Port 0 lets the system pick a free port. Stopping the listener right away leaves a
            // port where connections are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var proxy = WebRequest.DefaultWebProxy;
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            listener.Stop();
            try
            {
                action();
            }
            finally
            {
                // Restored even when the action's asserts fail, so later tests still reach the
                // maps replacement.
                WebRequest.DefaultWebProxy = proxy;
            }
        }

        [Fact]
        public void SearchCentresTheMapOnThePlaceAndClosesTheBox()
        {
            Start("ok\n");
            Assert.Contains("[txtSearch: _]", Do("tap search"));

            string screen = Search("eiffel tower");
            // The search result becomes the centre, and the search box is gone from the screen.
            Assert.Contains("map centre 48.858400,2.294500 zoom 15", screen);
            Assert.DoesNotContain("txtSearch", screen);
        }

        [Fact]
        public void AnUnknownAddressSaysNoResults()
        {
            Start("ok\n");
            string screen = Search("Atlantis");

            Assert.Contains("[Not Found] No Results Found", Output.ToString());
            // A failed search leaves the map where it was.
            Assert.Contains("map centre 47.609700,-122.333100", screen);

            Unreachable(() => screen = Search("london"));
            // The unreachable service gives the same "No Results Found" dialog, so the text
            // appears twice in Output.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(Output.ToString(), "No Results Found").Count);
            Assert.Contains("map centre 47.609700,-122.333100", screen);
        }

        [Fact]
        public void LocationInfoShowsThePinWithItsAltitudeBelowSeaLevel()
        {
            Start("ok\n");
            string info = InfoOfAPinAt("dead sea");

            Assert.Contains("==== LocationInfo", info);
            Assert.Contains("31.559000", info);
            Assert.Contains("35.473200", info);
            // The pin's altitude, −430 m, is shown in feet: 430 / 0.3048 ≈ 1,410.76.
            Assert.Contains("-1410.76 (ft)", info);
            Assert.Contains("Below Sea Level", info);

            Do("back");
            Do("tap settings");
            Do("pick lstDistanceUnit Meters");
            Do("tap save", "ok\n");
            Do("tap 3");
            // After saving Meters as the unit, the same altitude shows in metres.
            Assert.Contains("-430.00 (m)", Do("tap location info"));
        }

        [Fact]
        public void LocationInfoThatCannotReachTheServiceSaysSo()
        {
            Start("ok\n");
            Search("dead sea");
            Do("tap add pin");
            Do("tap 3");
            // When the service can't be reached, the app stays on the map page instead of opening
            // location info.
            Unreachable(() => Assert.Contains("==== MainPage", Do("tap location info")));

            Assert.Contains("[Not Found] Could not find altitude for this location", Output.ToString());
        }

        [Fact]
        public void SaveLocationStoresThePlaceUnderItsName()
        {
            Start("ok\n");
            InfoOfAPinAt("space needle");
            // The first input line names the place, and the second answers the "Saved" dialog.
            string screen = Do("tap Save Location", "Needle\nok\n");

            Assert.Contains("[Saved] Needle Saved", Output.ToString());
            Assert.DoesNotContain("Save Location", screen);
            // The place is stored as a file named after it in isolated storage.
            Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Needle.xml"));
        }

        [Fact]
        public void CancellingTheNameDialogSavesNothing()
        {
            Start("ok\n");
            InfoOfAPinAt("space needle");
            // An empty answer to the name dialog cancels, and the page stays on Save Location.
            string screen = Do("tap Save Location", "\n");

            Assert.Contains("[Location Name] Enter a name (default: New Location)", Output.ToString());
            Assert.Contains("[Save Location]", screen);
            Assert.Empty(IsolatedStorageFile.GetUserStoreForApplication().GetFileNames("*.xml"));

            screen = Do("tap Save Location", "Home/Work\nok\n");
            // A name containing "/" is refused, and nothing leaves the page.
            Assert.Contains("[Not Saved] Home/Work is not a valid name", Output.ToString());
            Assert.Contains("[Save Location]", screen);
        }

        [Fact]
        public void MyLocationsSaysSoWhenNoneIsSaved()
        {
            Start("ok\n");
            Assert.Contains("No Locations Saved", Do("tap my locations"));
        }

        [Fact]
        public void ASavedPlaceGoesBackOnTheMapAndCanBeDeleted()
        {
            Start("ok\n");
            InfoOfAPinAt("denver");
            Do("tap Save Location", "Denver\nok\n");
            Do("back");
            // Moves the map away, so adding Denver back can be seen re-centring it.
            Search("london");

            string list = Do("tap my locations");
            Assert.Contains("Denver", list);
            Assert.Contains("Lat: 39.739200, Lon:-104.990300", list);
            Do("hold Denver");
            string map = Do("tap add to map");
            Assert.Contains("map centre 39.739200,-104.990300", map);
            // The test expects this pin text twice on the map screen after adding the place back.
            Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(map, "from current location at 39.739200,-104.990300").Count);

            Do("tap my locations");
            Do("hold Denver");
            // Deleting the only saved place empties the list and removes its file.
            Assert.Contains("No Locations Saved", Do("tap delete"));
            Assert.False(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Denver.xml"));
        }
    }
}
