using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace DistanceMap
{
    public partial class BlinkingLocation : UserControl
    {
        #region Private Methods

        /// <summary>
        /// Constructor for blinking location object. Starts the story board on object initialization.
        /// </summary>
        public BlinkingLocation()
        {
            InitializeComponent();
            // InitializeComponent must run first because BlinkingStoryBoard is defined in the
            // XAML; blinking starts on creation.
            BlinkingStoryBoard.Begin();
        }

        #endregion  Private Methods
    }
}
