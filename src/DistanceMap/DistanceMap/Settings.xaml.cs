using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using System.IO.IsolatedStorage;

namespace DistanceMap
{
    public partial class Settings : PhoneApplicationPage
    {
        #region Private Methods

        /// <summary>
        /// Constructor to create new instance of the Settings page
        /// </summary>
        public Settings()
        {
            InitializeComponent();

            // DistanceUnit is stored as an index into this array, so reordering or inserting items
            // changes the meaning of saved values.
            string[] Items = { "Feet", "Yards", "Miles", "Meters", "Kilometers", "Nautical Miles" };

            lstDistanceUnit.ItemsSource = Items;
            lstDistanceUnit.FullModeHeader = "Distance Units";
            LoadSettings();

        }

        /// <summary>
        /// Loads the saved settings from isolated storage and updates the UI as per the saved values
        /// </summary>
        void LoadSettings()
        {
            // Only "Road" selects the road option; any other stored value, including "Arial",
            // selects aerial.
            string MapType = GetValueOrDefault<string>("MapType", "Road");
            switch (MapType)
            {
                case "Road":
                    rbRoad.IsChecked = true;
                    break;
                default:
                    rbArial.IsChecked = true;
                    break;
            }
            switch (GetValueOrDefault<string>("DistanceSetting", "MyLocation"))
            {
                case "MyLocation":
                    rbMyLocation.IsChecked = true;
                    break;
                case "PointToPoint":
                    rbPointtoPoint.IsChecked = true;
                    break;
                // Covers "TotalDistance" and any unrecognised stored value.
                default:
                    rbTotalDistance.IsChecked = true;
                    break;
            }
            // Index into Items; the default 0 is "Feet".
            lstDistanceUnit.SelectedIndex = GetValueOrDefault<int>("DistanceUnit", 0);
            toggle.IsChecked = GetValueOrDefault<bool>("EnableLocation", true);

            // Mirrors toggle_Unchecked so "MyLocation" is never left selected or enabled while
            // location is off.
            if (toggle.IsChecked == false)
            {
                if (rbMyLocation.IsChecked == true)
                {
                    rbPointtoPoint.IsChecked = true;
                }
                rbMyLocation.IsEnabled = false;
            }


        }

        //
        // This code is executed when the CliK event of Cancel Button is triggered
        //
        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.NavigationService.GoBack();
        }

        //
        // This code is executed when the CliK event of Save Button is triggered
        //
        private void btnSave_Click(object sender, EventArgs e)
        {
            // Navigation is requested first; the settings below are still written within this same
            // handler.
            this.NavigationService.GoBack();

            if (rbRoad.IsChecked == true)
                SaveOrUpdateValue("MapType", "Road");

            if (rbArial.IsChecked == true)
                SaveOrUpdateValue("MapType", "Arial");

            if (rbMyLocation.IsChecked == true)
                SaveOrUpdateValue("DistanceSetting", "MyLocation");

            if (rbPointtoPoint.IsChecked == true)
                SaveOrUpdateValue("DistanceSetting", "PointToPoint");

            if (rbTotalDistance.IsChecked == true)
                SaveOrUpdateValue("DistanceSetting", "TotalDistance");

            // Saves the position in Items, not the unit name.
            SaveOrUpdateValue("DistanceUnit", lstDistanceUnit.SelectedIndex);

            SaveOrUpdateValue("EnableLocation", toggle.IsChecked);
        }

        //
        // This code is executed when the value have  to stored in the isolated storage
        //
        void SaveOrUpdateValue(string Key, object value)
        {
            var IS = IsolatedStorageSettings.ApplicationSettings;

            if (IS.Contains(Key))
            {
                if (IS[Key] != value)
                {
                    IS[Key] = value;
                }
            }
            else
            {
                IS.Add(Key, value);
            }
            // Persists after every single key, so each call writes storage.
            IS.Save();
        }

        //
        // This code is executed when the value have to be fetch from Isolated storage
        //
        T GetValueOrDefault<T>(string Key, T defaultValue)
        {
            T value;
            var IS = IsolatedStorageSettings.ApplicationSettings;

            if (IS.Contains(Key))
            {
                // The stored value must be of type T, or this cast throws.
                value = (T)IS[Key];
            }
            else
                value = defaultValue;
            return value;
        }

        //
        // This code is executed when the triggers when the Location is Off
        //
        private void toggle_Unchecked(object sender, RoutedEventArgs e)
        {
            // Moves the selection to point-to-point so a disabled option is not left checked.
            if (rbMyLocation.IsChecked == true)
            {
                rbPointtoPoint.IsChecked = true;
            }
            rbMyLocation.IsEnabled = false;
        }

        //
        // This code is executed when the triggers when the Location is On
        //
        private void toggle_Checked(object sender, RoutedEventArgs e)
        {
            rbMyLocation.IsEnabled = true;
        }

        #endregion  Private Methods
    }
}
