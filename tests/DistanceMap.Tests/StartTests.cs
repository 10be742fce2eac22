/*
 * Each test calls Start with scripted answers to the prompts, then checks both the returned screen
 * text and the accumulated Output log. The tests cover granting location permission, refusing it,
 * starting with two null arguments, and opening help before going back.
 */
using System.IO.IsolatedStorage;
using Xunit;

namespace DistanceMap.Tests
{
    public class StartTests : PhoneTest
    {
        [Fact]
        public void StartWithAFixAsksOnceThenCentresTheMapThere()
        {
            string screen = Start("ok\n");

            Assert.Contains("[User Location Data] DistanceMap uses your location.", Output.ToString());
            Assert.Contains("GPS Status: Ready", screen);
            Assert.Contains("map centre 47.609700,-122.333100 zoom 15 road", screen);
            // Granting permission and getting a position must not also log the disabled-location
            // message.
            Assert.DoesNotContain("Location services are disabled", Output.ToString());
        }

        [Fact]
        public void RefusedPermissionDisablesTheGpsAndIsStored()
        {
            string screen = Start("cancel\n");

            Assert.Contains("GPS Status: Disabled", screen);
            // The refusal must be stored as false under EnableLocation in the application
            // settings, not only shown on screen.
            Assert.Equal(false, IsolatedStorageSettings.ApplicationSettings["EnableLocation"]);
            Assert.Contains("[Location] Location services are disabled", Output.ToString());
        }

        [Fact]
        public void StartWithoutAFixSaysLocationServicesAreDisabled()
        {
            // Two "ok" answers are scripted here, against one in the first test, and the expected
            // map falls back to zoom 3.
            string screen = Start("ok\nok\n", null, null);

            Assert.Contains("[Location] Location services are disabled", Output.ToString());
            Assert.Contains("zoom 3", screen);
        }

        [Fact]
        public void HelpAboutShowsTheVersionAndBackReturnsToTheSameMap()
        {
            Start("ok\n");
            // Keeping this reference lets Assert.Same show that back returns to this same page
            // object rather than an equal new one.
            var map = Host.Page;

            string help = Do("tap help / about");
            Assert.Contains("==== PanoramaPage1", help);
            Assert.Contains("Version", help);
            Assert.Contains("1.0.0.0", help);

            Do("back");
            Assert.Same(map, Host.Page);
        }
    }
}
