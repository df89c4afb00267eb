/*
 * Edits the IP list kept in a text file. On opening, the first four lines are set aside and the
 * rest is shown one per line. Saving cleans the text, passes it through the view model, puts the
 * four kept lines back in front, drops duplicates and blanks, and rewrites the file.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace DiscoveryGUI
{
    /// <summary>
    /// Interaction logic for EditSubnetsWindow.xaml
    /// </summary>
    public partial class EditSubnetsWindow : Window
    {
        DiscoveryVM discVM = new DiscoveryVM();
        string fileName = @"C:\DiscoveryTool\InputFile\InputIpRange.txt";
        string[] versionDetails;

        public EditSubnetsWindow()
        {
            InitializeComponent();
            LoadInputFile();
        }

        private void SaveSubnetRange_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Quotes, asterisks and spaces are trimmed only at the ends, while newlines and
                // commas become spaces. So "a,b" then a newline then "b" splits into a, b, b, and
                // runs of separators leave empty entries that the write step removes.
                string[] editedIps = (SubnetDetails.Text.Trim(' ', '*', '\"')).Replace(Environment.NewLine, " ").Replace(",", " ").Split(' ');
                editedIps = discVM.DisplayInvalidIP(editedIps);
                string[] finalIPList = versionDetails.Concat(editedIps).Distinct().ToArray();

                File.WriteAllLines(fileName, finalIPList.Where(lines => !string.IsNullOrWhiteSpace(lines)));
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private void CancelSubnet_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void LoadInputFile()
        {
            // The file must have at least four lines, or Array.Copy throws and the window's
            // constructor fails.
            versionDetails = new string[4];
            var ip = File.ReadAllLines(fileName);
            Array.Copy(ip, 0, versionDetails, 0, 4);
            string[] ipContent = new string[ip.Length - 4];
            Array.Copy(ip, 4, ipContent, 0, ip.Length - 4);
            SubnetDetails.Text = string.Join(Environment.NewLine, ipContent);
        }
    }
}
