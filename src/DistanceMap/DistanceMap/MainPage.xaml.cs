/*
 * Shows a map page that measures distances from either the GPS position or a user-placed starting
 * pin to every other pin on the map control. The location watcher moves the locator pin and calls
 * RefreshDistance, which rewrites each pin's label using ConvertDistance and the unit and mode
 * read from isolated storage by ReadUserSettings. ReadUserSettings runs in the constructor and
 * again on every navigation back to the page. In TotalDistance mode, GetTotalDistance also draws a
 * polyline through the pins in the order they were added and shows the summed length. Compass
 * readings rotate an image, and two Google web service calls (address search and elevation) return
 * XML that is read with XmlReader in their completion handlers. The handlers share
 * CurrentDistanceSetting, SelectedDistanceUnit, StartingPoint and SelectedPin.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using Microsoft.Devices.Sensors;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using System.Device.Location;


namespace DistanceMap
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// High-accuracy position source. Its Position supplies MyLocation distances and moves the
        /// locator pin, and ReadUserSettings stops or starts it according to the EnableLocation
        /// setting.
        /// </summary>
        GeoCoordinateWatcher watcher;
        /// <summary>
        /// The pin most recently tapped, set only in NewPushpin_MouseLeftButtonDown. It is the
        /// target of the Delete and Get Info menu items.
        /// </summary>
        Pushpin SelectedPin;
        /// <summary>
        /// Cleared either by the first position fix, which centres the map, or by the Loaded
        /// handler, whichever runs first. After that, fixes no longer move the view.
        /// </summary>
        bool firstload = true;
        /// <summary>
        /// Holds default(DistanceUnit), which is Feet, until a saved unit is read.
        /// </summary>
        DistanceUnit SelectedDistanceUnit;
        /// <summary>
        /// Holds default(DistanceSetting), which is Mylocation, until ReadUserSettings finds a
        /// saved mode.
        /// </summary>
        DistanceSetting CurrentDistanceSetting;
        /// <summary>
        /// Location of the first pin added in PointToPoint or TotalDistance mode. It stays null
        /// until such a pin exists.
        /// </summary>
        GeoCoordinate StartingPoint;
        /// <summary>
        /// Stays null on devices without a compass, so every Start and Stop call on it is guarded.
        /// </summary>
        Compass compass;

        /// <summary>
        /// Toggle states for the compass-size and full-screen animations, flipped by their tap
        /// handlers.
        /// </summary>
        bool CompassEnlarged = false;
        bool FullScreenMode=false;

        // Constructor
        public MainPage()
        {
            // Must run first because every named element used below is created here.
            InitializeComponent();

            // The connectivity warning is only informational, and construction continues either
            // way.
            if (CheckInternetConnection() == false)
            {
                MessageBox.Show("DistanceMap requires an internet connection to display maps and function correctly. Please check your connection.", "No Connection", MessageBoxButton.OK);
            }

            // Visible when the light theme is active. This is checked below to give the search
            // panel a white background.
            var currentTheme = (System.Windows.Visibility)Resources["PhoneLightThemeVisibility"];

            // The watcher must exist before ReadUserSettings, which may stop or start it.
            watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High); 
            mapView.ZoomBarVisibility = System.Windows.Visibility.Visible;

            // Starts without asking for permission and waits at most one second for the start to
            // complete.
            watcher.TryStart(false, TimeSpan.FromSeconds(1));
            watcher.PositionChanged += new EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>>(OnPositionChanged);
            watcher.StatusChanged += new EventHandler<GeoPositionStatusChangedEventArgs>(watcher_StatusChanged);


            // May show the location permission prompt and may clear pins when the saved mode
            // differs from the current one.
            ReadUserSettings();

            // Centres the locator pin's visual on its coordinate instead of anchoring it by the
            // tip.
            bingMapLocator.PositionOrigin = PositionOrigin.Center;
            if (Microsoft.Devices.Sensors.Compass.IsSupported)
            {
                if (compass == null)
                {
                    compass = new Microsoft.Devices.Sensors.Compass();
                    // Gives at most ten readings per second to the rotation handler.
                    compass.TimeBetweenUpdates = TimeSpan.FromMilliseconds(100);
                    compass.CurrentValueChanged += new EventHandler<SensorReadingEventArgs<CompassReading>>(compass_CurrentValueChanged);
                    compass.Start();

                }
            }
            if(currentTheme == System.Windows.Visibility.Visible)
            {
                this.grdSearch.Background = new SolidColorBrush(System.Windows.Media.Colors.White);
            }


        }
        bool CheckInternetConnection()
        {
            
            return NetworkInterface.GetIsNetworkAvailable();
          
        }

        /// <summary>
        /// Invalid readings are ignored. Sensor events arrive off the UI thread, so the rotation is
        /// marshalled through the Dispatcher.
        /// </summary>
        void compass_CurrentValueChanged(object sender, SensorReadingEventArgs<CompassReading> e)
        {
            if (compass.IsDataValid)
            {
                // UI thread
                this.Dispatcher.BeginInvoke(() =>
                {
                    CompassTop.RenderTransformOrigin = new System.Windows.Point(.5, .5);
                    // Rotates the compass image by the true heading in degrees, clockwise. For
                    // example, a heading of 90 turns the image a quarter turn.
                    CompassTop.RenderTransform = new CompositeTransform()
                    {
                        CenterX = .5,
                        CenterY = .5,
                        Rotation = e.SensorReading.TrueHeading
                    };


                });

            }



        }
        void touch_Tick(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Mylocation measures from the GPS position. PointToPoint and TotalDistance measure from
        /// the starting pin, and TotalDistance also sums the path through all pins.
        /// </summary>
        enum DistanceSetting
        {
            Mylocation, PointToPoint, TotalDistance
        }
        /// <summary>
        /// The unit is saved in settings as an int, so the member order is the persisted value
        /// (Feet=0 … NauticalMiles=5). Reordering the members would change what existing saved
        /// settings mean.
        /// </summary>
        enum DistanceUnit
        {
            Feet, Yards, Miles, Meters, Kilometers, NauticalMiles
        }
        /// <summary>
        /// Multiplies or divides meters by a fixed factor. For example, 1000 m gives 3280.84 ft,
        /// 1093.61 yd, 0.621 mi, 1 km or 0.54 nautical miles (1000/1852). A unit with no case
        /// returns 0.
        /// </summary>
        double ConvertDistance(double meters,DistanceUnit type)
        {
            double NewDistance=0;

            switch (type)
            {
                case DistanceUnit.Feet:
                    NewDistance = meters*3.2808399;
                    break;
                case DistanceUnit.Yards:
                    NewDistance = meters*1.0936133;
                    break;
                case DistanceUnit.Meters:
                    NewDistance = meters;
                    break;
                case DistanceUnit.Miles:
                    NewDistance = meters * .000621371192;
                    break;
                case DistanceUnit.Kilometers:
                    NewDistance = meters * .001;
                    break;
                case DistanceUnit.NauticalMiles:
                    NewDistance = meters / 1852;
                    break;
                
            }
           
            return NewDistance;
        }

        void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Displays the status enum name, such as Ready or Initializing.
            txtGPSStatus.Text = "GPS Status: " + watcher.Status.ToString();
            
        }
        /// <summary>
        /// The first fix centres the map at zoom 15 once. Every fix moves the locator and relabels
        /// the pins, so MyLocation distances follow the user as they move.
        /// </summary>
        void OnPositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {                    
                if (firstload)
                {
                    mapView.SetView(e.Position.Location, 15.0);
                    firstload = false;
                }                       
                bingMapLocator.Location = e.Position.Location;

                RefreshDistance();
        }

        /// <summary>
        /// Any tap on the map hides the search panel.
        /// </summary>
        private void mapView_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            grdSearch.Visibility = System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Converts a viewport point to a coordinate using the current view. In PointToPoint or
        /// TotalDistance mode, the first user pin becomes the start; its Name keeps it out of
        /// distance labelling, and its location is kept in StartingPoint. In Mylocation mode, the
        /// first pin is an ordinary measured pin.
        /// </summary>
        private void Add_Pin(System.Windows.Point NewPoint)
        {
            //add a new pushpin
            Pushpin NewPin = new Pushpin();            

            GeoCoordinate desiredLocation = mapView.ViewportPointToLocation(NewPoint);             
            NewPin.Location = desiredLocation;

            // Counted before the new pin is added, and the count excludes the locator, so 0 means
            // no user pins exist yet.
            if (GetPinCount() == 0)
            {
                if (CurrentDistanceSetting == DistanceSetting.PointToPoint || CurrentDistanceSetting == DistanceSetting.TotalDistance)
                {
                    NewPin.Content = "Starting Point";
                    NewPin.Name = "StartingPoint";
                    this.StartingPoint = NewPin.Location;
                    txtMessage.Visibility = System.Windows.Visibility.Collapsed;
                }
            }

            SetPinStyle(NewPin);
            mapView.Children.Add(NewPin);
            // Labels the new pin. In TotalDistance mode with at least two pins, this also rebuilds
            // the path and total.
            RefreshDistance();
            // handledEventsToo is true, so the tap reaches this handler even if the pushpin has
            // already marked the event handled.
            NewPin.AddHandler(UIElement.MouseLeftButtonDownEvent, new MouseButtonEventHandler(NewPushpin_MouseLeftButtonDown), true);
           
        }

        /// <summary>
        /// Opens the shared context menu on the tapped pin. Delete is hidden for the starting pin
        /// and for every pin in TotalDistance mode. Get Info is hidden when offline because the
        /// elevation lookup needs the network.
        /// </summary>
        private void NewPushpin_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            this.SelectedPin  =(Pushpin)sender;
           
            if (CurrentDistanceSetting == DistanceSetting.TotalDistance || SelectedPin.Content.Equals("Starting Point"))
            {
                this.mnuDelete.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                this.mnuDelete.Visibility = System.Windows.Visibility.Visible ;
                
            }

            if (CheckInternetConnection() == false)
            {
                mnuGetInfo.Visibility = System.Windows.Visibility.Collapsed;
                
            }
            else
            {
                this.mnuGetInfo.Visibility = System.Windows.Visibility.Visible;
               
            }
            
            ContextMenuService.SetContextMenu(SelectedPin, ctxDelete);

            // If opening the menu throws, it is closed, reattached to the map, and the tap is
            // marked handled.
            try
            {
                ctxDelete.IsOpen = true;
            }
            catch (Exception)
            {
                ctxDelete.IsOpen = false;
                ContextMenuService.SetContextMenu(this.mapView, ctxDelete);
                e.Handled = true;
            }
        }


        /// <summary>
        /// Removes every pushpin except the locator, including the starting pin, then removes
        /// polylines. ToList takes a snapshot because removing from Children while enumerating it
        /// would throw.
        /// </summary>
        private void RemoveAllPins()
        {
            //remove all the pins from the map
            List<Pushpin> AllPins = ((mapView.Children).OfType<Pushpin>()).ToList();

            foreach (Pushpin pin in AllPins)
            {
                if (pin.Name != "bingMapLocator")
                {
                mapView.Children.Remove(pin);
                
                }
            }

            RemovePolyLine();
        }
       /// <summary>
       /// Returns -1 when either coordinate is unknown or no network is reported. Callers treat any
       /// negative result as failure. Otherwise the meters from GetDistanceTo are converted to the
       /// selected unit.
       /// </summary>
       double  CalulateDistance(GeoCoordinate Start,GeoCoordinate End)
        {
            if (Start.IsUnknown == true || End.IsUnknown == true)
            {
               
                return -1;
            }
            if (CheckInternetConnection() == false)
            {
                
                return -1;
            }
            double distanceMeters = Start.GetDistanceTo(End);

            distanceMeters = ConvertDistance(distanceMeters, SelectedDistanceUnit);

           return distanceMeters;
        }
        /// <summary>
        /// Relabels each pin except the locator and starting pin. In Mylocation mode, distance is
        /// from the watcher's position; in the other modes, it is from StartingPoint. The
        /// "#,###,###.00" format turns 1234.5 into "1,234.50" but 0.5 into ".50", because #
        /// suppresses a leading zero.
        /// </summary>
        void RefreshDistance()
        { //works out the distance of each pin
            double currentDistance;
            List<Pushpin> AllPins = ((mapView.Children).OfType<Pushpin>()).ToList();
            foreach (Pushpin NewPin in AllPins)
            {
                if (NewPin.Name != "bingMapLocator" && NewPin.Name != "StartingPoint")
                {


                    switch (CurrentDistanceSetting)
                    {
                        case DistanceSetting.Mylocation:
                            currentDistance = CalulateDistance(watcher.Position.Location, NewPin.Location);
                            if (currentDistance >= 0)
                            {
                                NewPin.Content = currentDistance.ToString("#,###,###.00") + GetDistanceUnitDisplay() + Environment.NewLine + "from current location";
                            }
                            else
                            {
                                NewPin.Content = "Distance could not be found" + Environment.NewLine + "Check your internet connection and try again";
                            }
                            SetPinStyle(NewPin);
                            break;
                        case DistanceSetting.PointToPoint:
                            currentDistance = CalulateDistance(StartingPoint, NewPin.Location);
                            if (currentDistance >= 0)
                            {
                                NewPin.Content = currentDistance.ToString("#,###,###.00") + GetDistanceUnitDisplay() + Environment.NewLine + "from Starting Point";
                            }
                            else
                            {
                                NewPin.Content = "Distance could not be found" + Environment.NewLine + "Check your internet connection and try again";
                            }
                            SetPinStyle(NewPin);
                            break;
                        case DistanceSetting.TotalDistance:
                            currentDistance = CalulateDistance(StartingPoint, NewPin.Location);
                            if (currentDistance >= 0)
                            {
                                NewPin.Content = currentDistance.ToString("#,###,###.00") + GetDistanceUnitDisplay() + Environment.NewLine + "from Starting Point";
                            }
                            else
                            {
                                NewPin.Content = "Distance could not be found" + Environment.NewLine + "Check your internet connection and try again";
                            }
                            SetPinStyle(NewPin);
                            break;
                    }
                }
            }
            //work out Total Distance
            if (CurrentDistanceSetting == DistanceSetting.TotalDistance  && GetPinCount() > 1)
            {
                GetTotalDistance();

            }

        }
        /// <summary>
        /// Returns the unit name padded with spaces on both sides so it sits between the number and
        /// the following text. A unit with no case yields an empty string.
        /// </summary>
        string GetDistanceUnitDisplay()
        {
            string s="";
            switch (SelectedDistanceUnit)
            {
                case DistanceUnit.Feet:
                    s = " Feet ";
                    break;

                case DistanceUnit.Yards:
                    s = " Yards ";
                    break;

                case DistanceUnit.Meters:
                    s = " Meters ";
                    break;

                case DistanceUnit.Miles:
                    s = " Miles ";
                    break;

                case DistanceUnit.Kilometers:
                    s = " Kilometers ";
                    break;

                case DistanceUnit.NauticalMiles:
                    s = " Nautical Miles ";
                    break;

            }
            return s;
        }
        void SetPinStyle(Pushpin NewPin)
        {
            // Uses the page's PushpinTemplate resource. BottomCenter anchors the pin's tip on its
            // coordinate.
            NewPin.Template = this.Resources["PushpinTemplate"] as ControlTemplate;
            NewPin.PositionOrigin = PositionOrigin.BottomCenter;
            NewPin.Background = new SolidColorBrush(System.Windows.Media.Colors.Black);
        }

        private void mnuGetInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (SelectedPin != null)
            {
                // The progress bar is hidden again in the finally block of
                // AltitudeClient_OpenReadCompleted.
                performanceProgressBar1.Visibility = System.Windows.Visibility.Visible;
                getElevation(SelectedPin.Location);
                
            }
            
        }

        private void mnuDelete_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            ctxDelete.IsOpen = false;
            // Removes only the selected pin. Other labels are not recomputed here.
            mapView.Children.Remove(SelectedPin);

        }

        private void tbAddPin_Click(object sender, EventArgs e)
        {
            // Converts the map centre to a viewport point because Add_Pin takes screen coordinates
            // and converts them back.
            Add_Pin(mapView.LocationToViewportPoint(mapView.Center));
        }

        private void tbsettings_Click(object sender, EventArgs e)
        {
            // Coming back from Settings triggers OnNavigatedTo, which rereads the settings and
            // applies them.
            this.NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }
        /// <summary>
        /// Runs on every arrival at this page. It reapplies the settings and labels, then, if the
        /// locations page left a selection on App, pins it. The selection is cleared so it is
        /// pinned only once, and the map is centred on it at the current zoom. The latitude and
        /// longitude strings are parsed with the current culture.
        /// </summary>
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            ReadUserSettings();
            RefreshDistance();

            if (((App)Application.Current).MyLocationsSelection != null)
            {
                Location MyLocationsPin = ((App)Application.Current).MyLocationsSelection;
                GeoCoordinate Coordinates = new GeoCoordinate( Double.Parse(MyLocationsPin.Latitude), Double.Parse(MyLocationsPin.Longitude));


                // The point is computed from the current view before SetView moves the map, so it
                // may lie outside the visible area.
                Add_Pin(mapView.LocationToViewportPoint(Coordinates));
                ((App)Application.Current).MyLocationsSelection = null;
                //set the center of the map
                mapView.SetView(Coordinates, mapView.ZoomLevel);

            }
            
        }
        /// <summary>
        /// Applies the saved map type, unit, distance mode and location permission to the page. A
        /// missing DistanceUnit key leaves the current unit unchanged. An unrecognised mode string
        /// leaves the mode unchanged.
        /// </summary>
        void ReadUserSettings()
        {


            //See if we have any settings

            IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;

            //Get the stored map mode 
            string key = "MapType";
            if (userSettings.Contains(key))
            {
                // Any stored value other than "Road" selects aerial imagery. A missing key falls
                // back to road.
                if (userSettings[key].Equals("Road"))
                {
                    mapView.Mode = new RoadMode();
                }
                else
                {
                    mapView.Mode = new AerialMode();
                }
            }
            else
            { //set the default
                mapView.Mode = new RoadMode();


            }
            // Get the DistanceUnit  
            key = "DistanceUnit";
            if (userSettings.Contains(key))
            {
                // The stored value must be a boxed int; the cast in GetValueOrDefault throws
                // otherwise.
                this.SelectedDistanceUnit = (DistanceUnit)GetValueOrDefault<int>(key, 0);
            }

            // Get the DistanceSetting 
            key = "DistanceSetting";
            if (userSettings.Contains(key))
            {
                // Settings spell the first mode "MyLocation", while the enum member is Mylocation.
                // This switch is the mapping between them.
                switch (GetValueOrDefault<string>(key, "MyLocation"))
                {
                    case "MyLocation":
                        // Pins are cleared only when the mode actually changes, because labels and
                        // the starting pin mean different things in each mode. On the first call
                        // the field is still Mylocation, so a saved PointToPoint clears an empty
                        // map.
                        if (CurrentDistanceSetting != DistanceSetting.Mylocation)
                        {
                            RemoveAllPins();
                        }
                        this.CurrentDistanceSetting = DistanceSetting.Mylocation;
                        this.bingMapLocator.Visibility = System.Windows.Visibility.Visible;
                        this.txtMessage.Visibility = System.Windows.Visibility.Collapsed;

                        break;
                    case "PointToPoint":
                        if (CurrentDistanceSetting != DistanceSetting.PointToPoint)
                        {
                            RemoveAllPins();
                        }
                        this.CurrentDistanceSetting = DistanceSetting.PointToPoint;
                        txtMessage.Text = "add a starting point";
                        txtMessage.Visibility = System.Windows.Visibility.Visible;
                        this.bingMapLocator.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    case "TotalDistance":
                        if (CurrentDistanceSetting != DistanceSetting.TotalDistance)
                        {
                            RemoveAllPins();
                        }

                        this.CurrentDistanceSetting = DistanceSetting.TotalDistance;
                        txtMessage.Text = "add a starting point";
                        txtMessage.Visibility = System.Windows.Visibility.Visible;
                        this.bingMapLocator.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                }
            }
            else
            { //set the default
                this.CurrentDistanceSetting = DistanceSetting.Mylocation;
                this.bingMapLocator.Visibility = System.Windows.Visibility.Visible;


            }

            // See if we are allowed to use location data
            key = "EnableLocation";
            if (userSettings.Contains(key))
            {
                // The value is saved as a bool, and bool.ToString() yields "False" or "True".
                if (userSettings[key].ToString().Equals("False"))
                {
                    watcher.Stop();
                    txtGPSStatus.Text = "GPS Status: Disabled";
                    txtGPSStatus.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    if (compass != null)
                    { 
                        compass.Stop();
                    }
                    // Mylocation needs GPS, so the page falls back to PointToPoint without saving
                    // that change.
                    if (CurrentDistanceSetting == DistanceSetting.Mylocation)
                    {
                        CurrentDistanceSetting = DistanceSetting.PointToPoint;
                    }
                }
                else
                {
                    watcher.Start();
                    txtGPSStatus.Foreground = new SolidColorBrush(System.Windows.Media.Colors.White);
                    if(compass!=null)
                    { 
                        compass.Start();
                    }
                }
            }
            else
            { //never asked if we can use it
                // The prompt appears only while the key is missing. The answer is saved, so it is
                // asked once.
                MessageBoxResult result = MessageBox.Show("DistanceMap uses your location. Do you wish to give it permission to use your location?",
         "User Location Data",
         MessageBoxButton.OKCancel);

                if (result == MessageBoxResult.Cancel)
                {
                    SaveOrUpdateValue("EnableLocation", false);
                    watcher.Stop();
                    txtGPSStatus.Text = "GPS Status: Disabled";
                    txtGPSStatus.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                    if (compass != null)
                    {
                        compass.Stop();
                    }

                    if (CurrentDistanceSetting == DistanceSetting.Mylocation)
                    {
                        CurrentDistanceSetting = DistanceSetting.PointToPoint;
                    }
                }
                else
                {
                    // No Start call is needed here, because the constructor already started the
                    // watcher with TryStart.
                    SaveOrUpdateValue("EnableLocation", true);
                }
            }
        }


        //Saves a setting... if it does not exist it creates it
        private void SaveOrUpdateValue(string Key, Object value)
        {
            //Use this method to change this setting's value
            //or create it if it doesn't exist
            IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
            if (userSettings.Contains(Key))
            {
                // != on object compares references, so a newly boxed bool or int always counts as
                // different and is rewritten with the same value.
                if (userSettings[Key] != value)
                {
                    userSettings[Key] = value;
                }
            }
            else
            {
                userSettings.Add(Key, value);
            }
            // Saves to isolated storage immediately rather than waiting for the app to close.
            userSettings.Save();
        }


        //Gets a setting...if it does not exist returns the given default
        private T GetValueOrDefault<T>(string Key, T defaultValue)
        {
            //NOTE: this method will fail with InvalidCastException if the stored value 
            //      cannot be converted to T
            IsolatedStorageSettings userSettings = IsolatedStorageSettings.ApplicationSettings;
            T value;
            if (userSettings.Contains(Key))
            {
                value = (T)userSettings[Key];
            }
            else
            {
                value = defaultValue;
            }
            return value;
        }

        /// <summary>
        /// Re-centres the crosshair in both directions after the page layout changes.
        /// </summary>
        void centercrosshair()
        {
            crosshair.VerticalAlignment = System.Windows.VerticalAlignment.Center ;
          crosshair.HorizontalAlignment =System.Windows.HorizontalAlignment.Center;
        }
        private void PhoneApplicationPage_OrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            centercrosshair();
        }

        private void tbTrash_Click(object sender, EventArgs e)
        {
            MessageBoxResult m = MessageBox.Show("Delete All Pins?", "Confirm", MessageBoxButton.OKCancel);
            
            if (m == MessageBoxResult.OK)
            {
                RemovePolyLine();
                RemoveAllPins();

                // Modes that measure from a start pin prompt the user to place one again.
                if (this.CurrentDistanceSetting == DistanceSetting.TotalDistance  || CurrentDistanceSetting == DistanceSetting.PointToPoint)
                {
                    this.txtMessage.Text = "Add a starting point";
                    this.txtMessage.Visibility = System.Windows.Visibility.Visible;
                }
            }
            
        }
        /// <summary>
        /// Counts every pushpin except the locator, so the starting pin is included.
        /// </summary>
        int GetPinCount()
        {
            List<Pushpin> AllPins = ((mapView.Children).OfType<Pushpin>()).ToList();


            int PinCount = 0;
            foreach (Pushpin pin in AllPins)
            {
                if (pin.Name != "bingMapLocator")
                {
                    PinCount++;
                }
            }

            return PinCount;
        }


        /// <summary>
        /// Walks pins in Children order, which is the order they were added. The first non-start
        /// pin is measured from StartingPoint and each later pin from the one before it. For start
        /// S and pins A and B, the total is |SA|+|AB| and the points list becomes S, A, B, B, which
        /// draws S→A→B.
        /// </summary>
        double GetTotalDistance()
        {
            double CalculatedDistance = 0;
            GeoCoordinate OldPin = null;
            bool FirstPin=true;
            List<Pushpin> AllPins = ((mapView.Children).OfType<Pushpin>()).ToList();
            MapPolyline pl = new MapPolyline();
            pl.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Blue);
            pl.StrokeThickness = 5;
            pl.Opacity = 0.7;
            LocationCollection locs = new LocationCollection();
            
            // Clears the previous path so only one polyline exists after each refresh.
            RemovePolyLine();
            
            foreach (Pushpin NewPin in AllPins)
            {
                if (NewPin.Name != "bingMapLocator"  && NewPin.Name!="StartingPoint")
                {
                    if (FirstPin==true)
                    {
                        CalculatedDistance += CalulateDistance(StartingPoint, NewPin.Location);
                        OldPin = NewPin.Location;
                        FirstPin = false;
                        
                       
                        locs.Add(StartingPoint);
                        locs.Add(NewPin.Location);                        
                    }
                    else
                    {
                        CalculatedDistance += CalulateDistance(OldPin, NewPin.Location);
                        OldPin = NewPin.Location;

                        locs.Add(OldPin);
                        locs.Add(NewPin.Location);
                    }
                    
                    }
                }
            // "{0:0,0.00}" keeps at least two integer digits and groups thousands: 5 becomes
            // "05.00" and 1234.5 becomes "1,234.50". The unit is appended by its enum name, such
            // as NauticalMiles.
            txtMessage.Text = "Total Distance " + string.Format("{0:0,0.00}", CalculatedDistance) + " " + SelectedDistanceUnit;
            txtMessage.Visibility = System.Windows.Visibility.Visible;

            pl.Locations = locs;
            // The line is added after the pins, so it would draw over them.
            mapView.Children.Add(pl);

            try
            {
                // Removing and re-adding each pin puts it above the polyline. Any exception during
                // this reordering is swallowed.
                foreach (Pushpin NewPin in AllPins)
                {
                    if (NewPin.Name != "bingMapLocator")
                    {
                        mapView.Children.Remove(NewPin);
                        mapView.Children.Add(NewPin);
                    }

                }
            }
            catch (Exception ex)
            {
            }
           
            return CalculatedDistance;
        }
        void RemovePolyLine()
        {
            
            // Snapshot first, so Children is not modified while it is being enumerated.
            List<MapPolyline> AllLines = ((mapView.Children).OfType<MapPolyline>()).ToList();

            foreach (MapPolyline line in AllLines)
            {
                mapView.Children.Remove(line);

            }
        }
         
        /// <summary>
        /// If location is disabled or has no data, the user is warned, the locator is hidden, the
        /// page switches to PointToPoint without saving that, and the map zooms out to level 3.
        /// firstload is cleared in every case, so later fixes never recentre the map.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            if (watcher.Status == GeoPositionStatus.Disabled || watcher.Status == GeoPositionStatus.NoData)
            {
                MessageBox.Show("Location services are disabled. Your location can not be found", "Location", MessageBoxButton.OK);
                bingMapLocator.Visibility = System.Windows.Visibility.Collapsed;

                txtGPSStatus.Foreground = new SolidColorBrush(System.Windows.Media.Colors.Red);
                CurrentDistanceSetting = DistanceSetting.PointToPoint;
              
                mapView.SetView(bingMapLocator.Location, 3.0); 
            }

            
            this.firstload = false;

        }

        private void tbMylocation_Click(object sender, EventArgs e)
        {
            if (watcher.Status != GeoPositionStatus.Disabled)
            {
                // Recentres on the latest fix while keeping the current zoom.
                mapView.SetView(watcher.Position.Location, mapView.ZoomLevel);
            }
        }

        /// <summary>
        /// Each search uses a new WebClient. Its result is handled in webClient_OpenReadCompleted.
        /// </summary>
        private void BeginSearch(string URL)
        {
       
        WebClient webClient = new System.Net.WebClient();
        webClient.OpenReadAsync(new Uri(URL));
       
        webClient.OpenReadCompleted += new OpenReadCompletedEventHandler(webClient_OpenReadCompleted);
    }

        /// <summary>
        /// Reads the whole response, then takes the first lat and lng elements and parses them with
        /// invariant culture, since the service uses a dot decimal separator. Any failure lands in
        /// the catch and shows "No Results Found", including a network error raised when reading
        /// e.Result or a missing element. A cancelled request returns before the search panel is
        /// collapsed.
        /// </summary>
        void webClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
    {
        string lat="";
        string lon="";
        string resXML="";
        GeoCoordinate geo = new GeoCoordinate();
    
        if (e.Cancelled)
        {
            return;
        }
   
            try
            {
        using (StreamReader reader = new StreamReader(e.Result))
        {
            resXML = reader.ReadToEnd();
        }
                using (XmlReader MyData = XmlReader.Create(new StringReader(resXML)))
                {

                    MyData.ReadToFollowing("lat");
                    lat = MyData.ReadElementContentAsString();

                    MyData.ReadToFollowing("lng");
                    lon = MyData.ReadElementContentAsString();
                    geo.Latitude = double.Parse(lat, CultureInfo.InvariantCulture);
                    geo.Longitude = double.Parse(lon, CultureInfo.InvariantCulture);

                }
                mapView.SetView(geo, mapView.ZoomLevel);
            }
            catch
            {
                MessageBox.Show("No Results Found", "Not Found", MessageBoxButton.OK);
            }
            grdSearch.Visibility = System.Windows.Visibility.Collapsed;
   }



        void SearchMap(string SearchString)
        {
    string url = "http://maps.googleapis.com/maps/api/geocode/xml?address=**REPLACE**&sensor=false";
    // A null search string becomes empty. The text is escaped so spaces and symbols survive inside
    // the query string.
    string urlreplaced =url.Replace("**REPLACE**",Uri.EscapeDataString(SearchString ?? "")) ;
    BeginSearch(urlreplaced);
}    

        private void tbSearch_Click_1(object sender, EventArgs e)
        {
            // The search panel is shown only when a network is reported.
            if (CheckInternetConnection() == false)
            {
                MessageBox.Show("No internet connection detected. Check your connection and try again", "Connection", MessageBoxButton.OK);
            }
            else
            {
                this.grdSearch.Visibility = Visibility.Visible;
                this.txtSearch.Focus();
            }
        }

        private void btnGo_Click(object sender, RoutedEventArgs e)
        {
            // The geocoding result is handled asynchronously. Until it arrives, the search panel
            // stays open.
            SearchMap(txtSearch.Text);
        }

        /// <summary>
        /// Fills the Lat and Lon placeholders with invariant-culture numbers, so the decimal
        /// separator is always a dot. The reply goes to AltitudeClient_OpenReadCompleted.
        /// </summary>
        void getElevation(GeoCoordinate Location)
        {
    string url = "http://maps.googleapis.com/maps/api/elevation/xml?locations=Lat,Lon&sensor=false";
            string urlreplaced = url.Replace("Lat",Location.Latitude.ToString(CultureInfo.InvariantCulture));
            urlreplaced = urlreplaced.Replace("Lon",Location.Longitude.ToString(CultureInfo.InvariantCulture));

    WebClient webClientElevation = new System.Net.WebClient();
    webClientElevation.OpenReadAsync(new Uri(urlreplaced));
    webClientElevation.OpenReadCompleted += new OpenReadCompletedEventHandler(AltitudeClient_OpenReadCompleted);
}

        /// <summary>
        /// Takes the first elevation value (meters) and converts it to feet or keeps meters,
        /// depending on GetAltitudeDisplay. For example, 100 in a Miles setting gives "328.08 (ft)
        /// ". On success it opens the info page with altitude and coordinates, which are formatted
        /// with the current culture. An empty value shows nothing, and the progress bar is always
        /// hidden.
        /// </summary>
        void AltitudeClient_OpenReadCompleted(object sender, OpenReadCompletedEventArgs e)
{
    string resXML="";
    string strElevation="";

    if (e.Cancelled)
    {
        return;
    }
   
        try
        {
    using (StreamReader reader = new StreamReader(e.Result))
    {
        resXML = reader.ReadToEnd();
    }
          
            using (XmlReader MyData = XmlReader.Create(new StringReader(resXML)))
            {
                MyData.ReadToFollowing("elevation");
                strElevation = MyData.ReadElementContentAsString();
            }

            if (strElevation.Length > 0)
            {
                // The suffix string doubles as the unit selector, so changing the " (ft) " text
                // means changing this comparison as well.
                strElevation = string.Format("{0:0.00}", ConvertDistance(double.Parse(strElevation, CultureInfo.InvariantCulture), GetAltitudeDisplay() == " (ft) " ? DistanceUnit.Feet : DistanceUnit.Meters)) + GetAltitudeDisplay();
                this.NavigationService.Navigate(new Uri("/LocationInfo.xaml?Altitude="+strElevation+"&Latitude="+SelectedPin.Location.Latitude.ToString()+"&Longitude="+SelectedPin.Location.Longitude.ToString(), UriKind.Relative));
            
            }
        
}
catch
{
    MessageBox.Show("Could not find altitude for this location", "Not Found", MessageBoxButton.OK);
}
finally
{ 
performanceProgressBar1.Visibility = System.Windows.Visibility.Collapsed;

}
}

        /// <summary>
        /// Feet, Yards, Miles and NauticalMiles report altitude in feet. Meters and Kilometers
        /// report it in meters.
        /// </summary>
        string GetAltitudeDisplay()
        {
            string s = "";
            switch (SelectedDistanceUnit)
            {
                case DistanceUnit.Feet:
                    s = " (ft) ";
                    break;

                case DistanceUnit.Yards:
                    s = " (ft) ";
                    break;

                case DistanceUnit.Meters:
                    s = " (m) ";
                    break;

                case DistanceUnit.Miles:
                    s = " (ft) ";
                    break;

                case DistanceUnit.Kilometers:
                    s = " (m) ";
                    break;

                case DistanceUnit.NauticalMiles:
                    s = " (ft) ";
                    break;

            }
            return s;
        }

        private void tbBook_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/MyLocations.xaml", UriKind.Relative));
        }

        private void tbHelp_Click(object sender, EventArgs e)
        {
            this.NavigationService.Navigate(new Uri("/HelpAbout.xaml", UriKind.Relative));
        }

        private void CompassTop_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Plays the enlarge or shrink storyboard according to the current state, then flips
            // the flag.
            if (CompassEnlarged == false)
            {
                EnlargeCompass.Begin();
                CompassEnlarged = true;
            }
            else
            {
                DecreaseCompassSize.Begin(); ;
                CompassEnlarged = false;
            }
        }

        private void FullScreen_Tap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Entering full screen plays the animation, swaps the icon to the exit image and
            // minimises the application bar. Leaving restores all three.
            if (FullScreenMode == false)
            {
                FullscreenAnimation.Begin();
                FullScreenMode = true;
                FullScreen.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/fullscreenexit.png", UriKind.Relative));
                ApplicationBar.Mode = ApplicationBarMode.Minimized;

            }
            else
            {
                ExitFullScreenAnimation.Begin();
                FullScreenMode = false;
                FullScreen.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("/Images/fullscreen.png", UriKind.Relative));
                ApplicationBar.Mode = ApplicationBarMode.Default;

            }
        }
    }
}
