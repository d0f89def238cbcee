/*
 * Content control with one boolean, ShowIndicator, stored as a dependency property so markup can
 * bind it. It starts at false, and the constructor loads the XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace EngineeringSoftwareCommon.WpfStyles.Components
{
    public partial class BusyIndicator : ContentControl
    {
        private static DependencyProperty _showIndicatorProperty = DependencyProperty.Register(nameof(ShowIndicator), typeof(bool), typeof(BusyIndicator));

        public bool ShowIndicator
        {
            get => (bool)GetValue(_showIndicatorProperty);
            set
            {
                SetValue(_showIndicatorProperty, value);
            }
        }

        public BusyIndicator()
        {
            InitializeComponent();
        }

    }
}
