/*
 * Lists every Location saved as an .xml file in isolated storage and offers per-item menu actions.
 * LoadSavedLocations rebuilds the list from the files, and the delete action removes a file and
 * reloads. The add-to-map action stores the chosen Location on the App object, which outlives this
 * page, before navigating back.
 */
using System;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace DistanceMap
{
    public partial class MyLocations : PhoneApplicationPage
    {
        public MyLocations()
        {
            InitializeComponent();
            LoadSavedLocations();
        }

        private void MainListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void LoadSavedLocations()
        {
            lstLocations.Items.Clear();
            IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();

            // Any .xml file in the store is treated as a saved Location; when there are none, a
            // single disabled placeholder entry is shown instead.
            string[] filenames = iso.GetFileNames("*.xml");
            if (filenames.Length == 0)
            {
                Location l = new Location();
                l.Name = "No Locations Saved";
                lstLocations.Items.Add(l);
                lstLocations.IsEnabled = false;
            }
            else
            {
                for (int n = 0; n != filenames.Length; n++)
                {
                    // A file that fails to deserialize is skipped, so one bad file doesn't empty
                    // the list.
                    try
                    {
                        Location l = IsolatedStorageCacheManager<Location>.Retrieve(filenames[n]);
                        lstLocations.Items.Add(l);
                    }
                    catch (Exception e)
                    {
                        ;
                    }
                }
            }
        }

        private void mnuAddToMap_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.MenuItem menu = sender as Microsoft.Phone.Controls.MenuItem;
            if (menu != null)
            {
                (Application.Current as App).MyLocationsSelection = (Location)menu.DataContext;
            }
            // Navigates back even when the sender isn't a MenuItem, leaving the selection
            // unchanged.
            this.NavigationService.GoBack();
        }

        private void mnuDeleteLocation_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Phone.Controls.MenuItem menu = sender as Microsoft.Phone.Controls.MenuItem;
            if (menu != null)
            {
                IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication();
                Location l = (Location)menu.DataContext;

                // The file name is rebuilt from Name, matching how LocationInfo names the file
                // when saving.
                iso.DeleteFile(l.Name + ".xml");
                LoadSavedLocations();
            }
        }
    }
}

/// <summary>
/// Plain data written and read by DataContractSerializer through IsolatedStorageCacheManager;
/// Details holds display text built at save time.
/// </summary>
public class Location
{
    public string Name { get; set; }
    public string Latitude { get; set; }
    public string Longitude { get; set; }
    public string Details { get; set; }
}
