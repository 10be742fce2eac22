/*
 * Shows a position passed in the navigation query string and lets the user save it under a typed
 * name. OnNavigatedTo formats the coordinates and keeps them in two fields. The save button opens
 * the keyboard prompt, whose callback hands the name to SaveLocation. SaveLocation writes a
 * Location to isolated storage as name + ".xml".
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.GamerServices;

namespace DistanceMap
{
    public partial class LocationInfo : PhoneApplicationPage
    {
        /// <summary>
        /// Hold the six-decimal text shown on screen, so the saved values match the display; they
        /// stay empty if the query lacked the key.
        /// </summary>
        private string Latitude = "";
        private string Longitude = "";

        public LocationInfo()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("Altitude"))
            {
                txtAltitude.Text = NavigationContext.QueryString["Altitude"];
                // Any '-' in the altitude text, such as "-12", is taken as a position below sea
                // level.
                int i = txtAltitude.Text.IndexOf("-");
                if (i >= 0)
                {
                    txtSeaLevel.Text = "Below Sea Level";
                }
            }

            if (NavigationContext.QueryString.ContainsKey("Latitude"))
            {
                double lat = Convert.ToDouble(NavigationContext.QueryString["Latitude"]);
                txtLatitude.Text = string.Format("{0:0.000000}", lat);
                Latitude = txtLatitude.Text;
            }

            if (NavigationContext.QueryString.ContainsKey("Longitude"))
            {
                double lon = Convert.ToDouble(NavigationContext.QueryString["Longitude"]);
                txtLongitude.Text = string.Format("{0:0.000000}", lon);
                Longitude = txtLongitude.Text;
            }

            base.OnNavigatedTo(e);
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Guide.BeginShowKeyboardInput(Microsoft.Xna.Framework.PlayerIndex.One, "Location Name", "Enter a name", "New Location", GetName, null);
        }
        /// <summary>
        /// Runs as the keyboard prompt's completion callback; a null result skips the save.
        /// </summary>
        private void GetName(IAsyncResult res)
        {
            string name = Guide.EndShowKeyboardInput(res);
            if (name != null)
            {
                SaveLocation(name);
            }

        }

        private void SaveLocation(string LocationName)
        {
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();

            // The name becomes the file name, so characters the file system rejects stop the save;
            // the message box goes through the dispatcher because this runs from the prompt
            // callback.
            if (LocationName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                Deployment.Current.Dispatcher.BeginInvoke(() => MessageBox.Show(LocationName + " is not a valid name", "Not Saved", MessageBoxButton.OK));
                return;
            }

            // Saving under an existing name replaces that location's file.
            if (iso.FileExists(LocationName + ".xml"))
            {
                iso.DeleteFile(LocationName + ".xml");
            }

            Location l = new Location();
            l.Name = LocationName;
            l.Latitude = Latitude;
            l.Longitude = Longitude;
            l.Details = "Lat: " + Latitude + ", Lon:" + Longitude;
            IsolatedStorageCacheManager<Location>.Store(LocationName + ".xml", l);
            // UI updates are dispatched for the same reason as above; hiding the button after a
            // save leaves this page with no second save.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                MessageBox.Show(LocationName + " Saved", "Saved", MessageBoxButton.OK);
                btnSave.Visibility = System.Windows.Visibility.Collapsed;
            }
            );
        }
    }
}
