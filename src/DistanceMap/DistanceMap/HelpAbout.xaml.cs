/*
 * Fills the help page's version text from the running assembly's own name when the page is
 * constructed.
 */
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
            string assemblyName = System.Reflection.Assembly.GetExecutingAssembly().FullName;
            // In an assembly full name the first '=' follows "Version", so the text after it, up
            // to the next comma, is the version number.
            string[] nameParts = assemblyName.Split('=');
            string versionPart = nameParts[1];
            string[] versionFields = versionPart.Split(',');
            string version = versionFields[0];

            txtVersion.Text = version;
        }

        
    }
}
