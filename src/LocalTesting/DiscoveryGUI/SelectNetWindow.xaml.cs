/*
 * Dialog that records the picked network option in choice and closes with a true result on OK.
 */
using System.Windows;

namespace DiscoveryGUI
{
    /// <summary>
    /// Interaction logic for SelectNetWindow.xaml
    /// </summary>
    public partial class SelectNetWindow : Window
    {
        public int choice;

        public SelectNetWindow()
        {
            InitializeComponent();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            // If neither is checked, or nic3 has no content, choice keeps its prior value, which
            // is 0 by default.
            if (nic2.IsChecked == true)
                choice = 1;
            else if (nic3.IsChecked == true && nic3.Content != null)
                choice = 2;
            DialogResult = true;
        }
    }
}
