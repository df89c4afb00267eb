using System.Windows;

namespace DiscoveryGUI
{
    /// <summary>
    /// Interaction logic for UpdateProgressBar.xaml
    /// </summary>
    public partial class UpdateProgressBar : Window
    {
        public UpdateProgressBar()
        {
            InitializeComponent();
        }
    }
}
