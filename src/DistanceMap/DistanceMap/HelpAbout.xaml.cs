using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;

namespace DistanceMap
{
    public partial class PanoramaPage1 : PhoneApplicationPage
    {
        // Constructor
        public PanoramaPage1()
        {
            InitializeComponent();
            string r = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            string[] ee = r.Split('=');
            string br = ee[1];
            string[] ooo = br.Split(',');
            string FirstPart = ooo[0];

            txtVersion.Text = FirstPart;
        }

        
    }
}
