/*
 * Spins LoadingIcon continuously while the control is visible. Each linear 360-degree turn takes
 * 1.5 seconds and starts the next turn from its Complete handler, and any change in visibility
 * restarts the cycle. At design time the constructor returns early, so no animation is set up.
 */
using System.Windows;
using System.Windows.Controls;
using AbCommons.Helper;
using AbGui.Resources.Icons.Vector;
using Artefact.Animation;

namespace PrinoTia.View.Controls
{
    /// <summary>
    /// Interaction logic for WaitingControl.xaml
    /// </summary>
    public partial class WaitingControl : UserControl
    {
        public WaitingControl()
        {
            InitializeComponent();

            if (DebugHelper.IsDesignTime()) return;

            IsVisibleChanged += OnIsVisibleChanged;

            // Setting the origin to the centre (0.5, 0.5) makes the icon rotate about its middle
            // rather than its top-left corner.
            LoadingIcon.NormalizeTransformGroup();
            LoadingIcon.RenderTransformOrigin = new Point(0.5d, 0.5d);

            Rotate();
        }
        

        private void Rotate()
        {
            // A zero-duration rotation first snaps the angle back to 0, so every turn starts from
            // the same angle. When the control is hidden, no new turn is queued, and the chain
            // stops.
            LoadingIcon.RotateTo(0.0d, 0d, LinearEase);
            if (IsVisible)
            {
                LoadingIcon.RotateTo(360d, 1.5d, LinearEase).Complete += (eo, p) => Rotate();
            }
        }

        /// <summary>
        /// Identity easing: progress equals elapsed time, so the rotation speed stays constant.
        /// </summary>
        private static double LinearEase(double ellapsedTime)
        {
            return ellapsedTime;
        }

        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            Rotate();
        }
    }
}
