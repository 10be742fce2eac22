/*
 * Simulates a GPS position watcher by replaying the route held in the ROUTE XML. The constructor
 * parses the timing settings and waypoints. For each waypoint but the last, it precomputes how
 * many timer ticks that waypoint lasts and the latitude and longitude step per tick. Start places
 * the position at the first waypoint, reports NoData and waits the pause interval. Each timer tick
 * then moves the position one step, raises PositionChanged and moves on to the next waypoint after
 * its tick count. The timer stops on reaching the last waypoint, which serves only as a target and
 * is never stepped from.
 */
using System.Linq;
using System.Xml.Linq;
using System.Device.Location;
using System.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Windows.Threading;

namespace AllaLix
{
    public class FakeGps : IGeoPositionWatcher<GeoCoordinate>
    {
        #region _sampleDocument
        /// <summary>
        /// update_interval and pause are milliseconds, and meters_per_second becomes every
        /// position's Speed. Each route's duration is in seconds, and the last point's duration and
        /// heading are not used for stepping.
        /// </summary>
        public const string ROUTE = @"
<?xml version='1.0' encoding='UTF-8' ?>
<routes update_interval='500' pause='2000' meters_per_second='4.94480781347827' >
   <route lat='36.56679' lon='-121.94615' duration='30.0' heading='298.6' />
   <route lat='36.56743' lon='-121.94761' duration='0.0' heading='0.0' />
</routes>
";
        #endregion

        private GeoCoordinate _currentPosition;
        private double _speed;
        private int _updateInterval;
        private int _pause;
        /// <summary>
        /// _currentWayPoint indexes _points for the segment in progress, and _currentIndex counts
        /// the ticks already spent in it.
        /// </summary>
        private int _currentWayPoint;
        private int _currentIndex = 0;
        /// <summary>
        /// Never set to anything but MinValue, so every reported timestamp is DateTime.MinValue.
        /// </summary>
        private DateTime _lastUpdate = DateTime.MinValue;

        private DispatcherTimer _timer;
        private GeoPositionStatus _currentStatus = GeoPositionStatus.Disabled;

        private class RoutePoint
        {
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public double Duration { get; set; }
            public double Heading { get; set; }
            public int TimesToFire { get; set; }
            public double LatDelta { get; set; }
            public double LonDelta { get; set; }
        }

        /// <summary>
        /// Route points read from the route document
        /// </summary>
        private List<RoutePoint> _points = new List<RoutePoint>();

        /// <summary>
        /// Status Event
        /// </summary>
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged = delegate { };

        /// <summary>
        /// PositionChanged event
        /// </summary>
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged = delegate { };

        /// <summary>
        /// Check configuration
        /// </summary>
        /// <exception cref="System.Xml.XmlException" />
        /// <exception cref="System.NullReferenceException" />
        /// <exception cref="System.FormatException" />
        /// <exception cref="System.OverflowException" />
        public FakeGps()
        {
            _timer = new DispatcherTimer();
            _timer.Tick += new EventHandler(_timer_Tick);

            using (var reader = new StringReader(ROUTE.Trim()))
            {
                var routeData = XDocument.Load(reader);

                // Each setting is read from the root element; First throws if there is no "routes"
                // root, and a missing attribute throws NullReferenceException.
                _updateInterval = (from waypoint in routeData.Elements("routes")
                                   select Convert.ToInt32(waypoint.Attribute("update_interval").Value, CultureInfo.InvariantCulture)).First();

                _pause = (from waypoint in routeData.Elements("routes")
                          select Convert.ToInt32(waypoint.Attribute("pause").Value, CultureInfo.InvariantCulture)).First();

                _speed = (from waypoint in routeData.Elements("routes")
                          select Convert.ToDouble(waypoint.Attribute("meters_per_second").Value, CultureInfo.InvariantCulture)).First();

                _points = (from waypoint in routeData.Element("routes").Elements("route")
                           select new RoutePoint
                                      {
                                          Duration = Convert.ToDouble(waypoint.Attribute("duration").Value, CultureInfo.InvariantCulture),
                                          Heading = Convert.ToDouble(waypoint.Attribute("heading").Value, CultureInfo.InvariantCulture),
                                          Latitude = Convert.ToDouble(waypoint.Attribute("lat").Value, CultureInfo.InvariantCulture),
                                          Longitude = Convert.ToDouble(waypoint.Attribute("lon").Value, CultureInfo.InvariantCulture),
                                          TimesToFire = Convert.ToInt32((Convert.ToDouble(waypoint.Attribute("duration").Value, CultureInfo.InvariantCulture) * 1000) / _updateInterval)
                                      }).ToList<RoutePoint>();

                // The deltas split the gap to the next point evenly, e.g. (36.56743 - 36.56679) /
                // 60 ≈ 0.0000107 degrees of latitude per tick; the last point has no successor and
                // keeps zero deltas.
                for (int x = 0; x < _points.Count - 1; x++)
                {
                    var p = _points[x];
                    var n = _points[x + 1];
                    _points[x].LatDelta = (n.Latitude - p.Latitude) / _points[x].TimesToFire;
                    _points[x].LonDelta = (n.Longitude - p.Longitude) / _points[x].TimesToFire;
                }
            }
        }

        void _timer_Tick(object sender, EventArgs e)
        {
            _lastUpdate = DateTime.MinValue;
            // The first tick after Start ends the pause: it switches to the regular update
            // interval and reports Ready before the first position.
            if (_currentStatus == GeoPositionStatus.NoData)
            {
                _timer.Interval = TimeSpan.FromMilliseconds(_updateInterval);
                _currentStatus = GeoPositionStatus.Ready;
                StatusChanged(this, new GeoPositionStatusChangedEventArgs(_currentStatus));
            }

            // A new GeoCoordinate is built each tick, so earlier PositionChanged arguments keep
            // their own values; after TimesToFire steps the position reaches the next waypoint, up
            // to rounding.
            _currentPosition = new GeoCoordinate(_currentPosition.Latitude + _points[_currentWayPoint].LatDelta, _currentPosition.Longitude + _points[_currentWayPoint].LonDelta);
            _currentPosition.Course = _points[_currentWayPoint].Heading;
            _currentPosition.Speed = _speed;

            PositionChanged(this, new GeoPositionChangedEventArgs<GeoCoordinate>(new GeoPosition<GeoCoordinate>(_lastUpdate, _currentPosition)));

            // After a segment's last tick, move on to the next waypoint; reaching the final point
            // stops the timer, so the two-point sample ends after 60 ticks, 30 s after the pause.
            if (++_currentIndex == _points[_currentWayPoint].TimesToFire)
            {
                _currentIndex = 0;
                _currentWayPoint++;
                if (_currentWayPoint == _points.Count - 1)
                {
                    _timer.Stop();
                }
            }
        }

        /// <summary>
        /// Only rewinds the waypoint; the position, tick count, timer and status are left as they
        /// are.
        /// </summary>
        public void Reset()
        {
            _currentWayPoint = 0;
        }

        /// <summary>
        /// Start fake gps hardware
        /// </summary>
        /// <param name="suppressPermissionPrompt"></param>
        public void Start(bool suppressPermissionPrompt)
        {
            Start();
        }

        /// <summary>
        /// Try starting fake gps hardware
        /// </summary>
        /// <param name="suppressPermissionPrompt"></param>
        /// <param name="timeout"></param>
        /// <returns>true</returns>
        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            // Starts at once and reports success; neither argument is used.
            Start();
            return true;
        }

        /// <summary>
        /// Start fake gps hardware
        /// </summary>
        public void Start()
        {
            // Always restarts the route from the first waypoint, whether or not it is already
            // running.
            _currentStatus = GeoPositionStatus.NoData;

            _currentWayPoint = 0;
            _currentIndex = 0;
            _currentPosition = new GeoCoordinate(_points[_currentWayPoint].Latitude, _points[_currentWayPoint].Longitude);

            // Listeners get NoData now and Ready on the first tick, once the pause has passed.
            StatusChanged(this, new GeoPositionStatusChangedEventArgs(_currentStatus));
            _timer.Interval = TimeSpan.FromMilliseconds(_pause);
            _timer.Start();
        }

        /// <summary>
        /// Stop fake gps hardware
        /// </summary>
        public void Stop()
        {
            _currentStatus = GeoPositionStatus.Disabled;
            _timer.Stop();
            StatusChanged(this, new GeoPositionStatusChangedEventArgs(_currentStatus));
        }

        /// <summary>
        /// Position property
        /// </summary>
        public GeoPosition<GeoCoordinate> Position
        {
            // Builds a fresh GeoPosition from the current coordinate on each read; before the
            // first Start the location is null.
            get { return new GeoPosition<GeoCoordinate> { Location = _currentPosition, Timestamp = _lastUpdate }; }
        }

        /// <summary>
        /// Status prpoerty
        /// </summary>
        public GeoPositionStatus Status
        {
            get { return _currentStatus; }
        }
    }
}
