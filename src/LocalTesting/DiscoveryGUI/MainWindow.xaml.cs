/*
 * Runs the main window of a tool that finds Ethernet 241 devices on the local network, lists them
 * in a grid and sends them configuration or firmware update requests. All network work goes
 * through the DiscoveryVM in discVM. Button handlers send a request, then poll its response lists
 * and flags with short sleeps, copying results into list241s (which feeds the grid) and into the
 * Details and Config text boxes. Updates run on a BackgroundWorker that matches each set-config
 * response to a grid row by IP address, reports progress to an optional progress window and
 * appends its log to the Config box when done. Each grid row keeps the index of the discovery
 * response it came from, and later per-device requests use that index.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Threading;
using Microsoft.Win32;
using System.Diagnostics;

namespace DiscoveryGUI
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Backs DataGrid241; each entry's ResponseIndex points back into discVM.discResponses
        /// rather than being its grid position.
        /// </summary>
        ObservableCollection<DeviceDescription> list241s = new ObservableCollection<DeviceDescription>();
        DiscoveryVM discVM = new DiscoveryVM();
        /// <summary>
        /// Progress window, created only for firmware updates and set back to null when the update
        /// worker completes.
        /// </summary>
        UpdateProgressBar bar = null;
        /// <summary>
        /// URLString and validURL are set on each grid selection and read by WebLinkRequest.
        /// </summary>
        string URLString;
        bool validURL;
        /// <summary>
        /// Number of update requests sent by the last Updater call; the worker uses it for its time
        /// limit and to know when every unit has answered.
        /// </summary>
        int unitsToUpdate;
        /// <summary>
        /// Log text built by the worker thread and appended to ConfigBox in worker_UpdateCompleted.
        /// </summary>
        string configText;

        public MainWindow()
        {
            InitializeComponent();

            // The window closes itself when another process with this process name, or either of
            // the two fixed names in PriorProcess, is already running.
            if (PriorProcess() != null)
            {
                MessageBox.Show("Another instance of the app is already running.");
                if (bar != null)
                    bar.Close();
                Close();
                return;
            }

            // Retrieve Assembly Version
            var infoVer = Assembly.GetEntryAssembly().GetCustomAttributes(false).Where(x => typeof(AssemblyInformationalVersionAttribute) == x.GetType()).Cast<AssemblyInformationalVersionAttribute>().ToArray();
            var copyRight = Assembly.GetEntryAssembly().GetCustomAttributes(false).Where(x => typeof(AssemblyCopyrightAttribute) == x.GetType()).Cast<AssemblyCopyrightAttribute>().ToArray();

            VersionField.Text = "Ver." + infoVer[0].InformationalVersion + " " + copyRight[0].Copyright;

            // Binding to an ObservableCollection lets Add and Clear on list241s refresh the grid
            // directly.
            DataGrid241.ItemsSource = list241s;

            // open & start listening
            if (discVM.InitializeSockets() == true)
            {
                // Both outcomes of InitializeSockets show discVM.detailsOutputText in the Details
                // box.
                DetailsBox.Text = discVM.detailsOutputText;
            }
            else
            {
                DetailsBox.Text = discVM.detailsOutputText;
            }
        }

        /// <summary>
        /// The current process name is checked first, then the two fixed names; the first match
        /// whose Id differs from the current process is returned.
        /// </summary>
        static Process PriorProcess()
        // Returns a System.Diagnostics.Process pointing to
        // a pre-existing process with the same name as the
        // current one, if any; or null if the current process
        // is unique.
        {
            Process curr = Process.GetCurrentProcess();
            Process[] oProcesses = Process.GetProcessesByName(curr.ProcessName);

            foreach (Process p in oProcesses)
            {
                if (p.Id != curr.Id) // Ignore the current process
                    return p;
            }

            // old version
            oProcesses = Process.GetProcessesByName("DiscoveryGUI");
            foreach (Process p in oProcesses)
            {
                if (p.Id != curr.Id) // Ignore the current process
                    return p;
            }
            oProcesses = Process.GetProcessesByName("DiscoveryTest"); // previous build name
            foreach (Process p in oProcesses)
            {
                if (p.Id != curr.Id)
                    return p;
            }
            return null;
        }

        public void AddDataGrid241Entry(byte version, string mac, string ipaddr, string location, int index)
        {
            list241s.Add(new DeviceDescription()
            {
                IsToBeUpgraded = false,
                IsUpgraded = false,
                Type241 = (version == 2) ? " 241C" : " 241B",
                MacAddr = mac,
                IpAddr = ipaddr,
                Location = location,
                ResponseIndex = index,
            });
        }
        private void SelectAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (DeviceDescription device in list241s)
                {
                    device.IsToBeUpgraded = true;
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.ToString());
            }
        }
        private void SelectNone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                foreach (DeviceDescription device in list241s)
                {
                    device.IsToBeUpgraded = false;
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.ToString());
            }
        }
        private void ToBeUpgraded_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checkbox's Tag must hold the row's DeviceDescription; otherwise device is
                // null and the resulting exception is shown in a message box.
                DeviceDescription device = ((CheckBox)sender).Tag as DeviceDescription;
                if (device.IsToBeUpgraded == true)
                    device.IsToBeUpgraded = false;
                else
                    device.IsToBeUpgraded = true;
            }
            catch (Exception error)
            {
                MessageBox.Show(error.ToString());
            }
        }
        // ----------
        private void Updater(bool isFirmware)
        {
            // must first load a configuration file, set the path for the file, Then continue and download
            if (discVM.SetUpdateURI(ConfigFilePath.Text, isFirmware) == true)
            {
                // Reached only when discVM accepts the path in ConfigFilePath; the log box and
                // counter are reset for the new run.
                ConfigBox.Text = "";
                unitsToUpdate = 0;
                // Sends a request to each selected device that supports config requests and counts
                // it; every row's IsUpgraded is reset, selected or not.
                foreach (DeviceDescription device in list241s)
                {
                    if (device.IsToBeUpgraded == true)
                    {
                        if (discVM.SupportsConfigRequest(device.ResponseIndex) == true)
                        {
                            ConfigBox.Text += ("Updating " + device.IpAddr + System.Environment.NewLine);
                            discVM.SendUpdateRequest(device.ResponseIndex, isFirmware);
                            unitsToUpdate++;
                        }
                        else
                            ConfigBox.Text += ("Cannot update " + device.IpAddr + ", updates not supported" + System.Environment.NewLine);
                    }
                    device.IsUpgraded = false;
                }

                // With nothing sent, no worker starts and no progress window is shown.
                if (unitsToUpdate == 0)
                {
                    ConfigBox.Text += ("No units selected for update " + System.Environment.NewLine);
                    return;
                }

                // Only firmware runs create the progress window; configuration runs leave bar
                // null, which the progress handler checks for.
                if (bar == null)
                {
                    if (isFirmware)
                        bar = new UpdateProgressBar();
                }
                // start update handler
                {

                    // DoWork runs on a pool thread, while ProgressChanged and RunWorkerCompleted
                    // are raised back on the UI thread that started the worker.
                    BackgroundWorker updatewk = new BackgroundWorker();

                    updatewk.DoWork += new DoWorkEventHandler(worker_DoUpdateWork);
                    updatewk.WorkerReportsProgress = true;
                    updatewk.ProgressChanged += new ProgressChangedEventHandler(worker_UpdateProgressChanged);
                    updatewk.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_UpdateCompleted);

                    if (isFirmware)
                    {
                        bar.Show();
                    }

                    updatewk.RunWorkerAsync();
                }
            }
            else
                ConfigBox.Text = "Error with configuration file path name " + System.Environment.NewLine;
        }

        private void worker_DoUpdateWork(object sender, DoWorkEventArgs e)
        {
            bool bDone = false;
            int iteration = 0;
            int devcount = 0;
            configText = ("");
            // Pauses 1.5 s before polling for the first set-config response.
            Thread.Sleep(1500);

            // Limit counted in idle 100 ms polls: with 3 units, CountTime = 1200 + 300 = 1500,
            // about 150 s of waiting with no responses.
            int CountTime = 1200 + 100 * unitsToUpdate;  // 2 min for firmware?
            int msgboxcount = 0;
            while (bDone == false)
            {
                // Each waiting response is read from setCfgResponses[0] and matched to the row
                // with the same IP, which is reselected, counted and logged by its qualifier.
                if (discVM.setCfgRespValid == true)
                {
                    // A response not yet judged good gets a 20 ms pause before it is read.
                    if (discVM.IsGoodSetConfigResponse() == false)
                        Thread.Sleep(20);

                    foreach (DeviceDescription dev241 in list241s)
                    {
                        if (dev241.IpAddr == discVM.setCfgResponses[0].GetIP().ToString())
                        {
                            // Reselecting the row shows which devices answered, whatever their
                            // status.
                            dev241.IsToBeUpgraded = true;
                            devcount++;
                            if (discVM.setCfgResponses[0].GetMsgQualifier() == (byte)DiscSetCfgResponse.ConfigState.CIC_CFG_COMPLETE)
                            {
                                configText += (dev241.IpAddr + " read the file successfully\r\n");
                                dev241.IsUpgraded = true;
                            }
                            else if (discVM.setCfgResponses[0].GetMsgQualifier() == (byte)DiscSetCfgResponse.ConfigState.CIC_CFG_FILE_ERR)
                            {
                                configText += ("Received status" + discVM.setCfgResponses[0].GetMsgQualifier().ToString() + " from " + dev241.IpAddr + "\r\n");
                                configText += ("Configuration update error - could not open valid file.\r\n");
                                // Only the first file or server error in a run raises a message
                                // box; later ones go to the log only.
                                if (msgboxcount == 0)
                                {
                                    MessageBox.Show("Configuration update error - could not open valid file.");
                                    msgboxcount++;
                                }
                            }
                            else if (discVM.setCfgResponses[0].GetMsgQualifier() == (byte)DiscSetCfgResponse.ConfigState.CIC_CFG_SERVER_ERR)
                            {
                                configText += ("Received status" + discVM.setCfgResponses[0].GetMsgQualifier().ToString() + " from " + dev241.IpAddr + "\r\n");
                                configText += ("Configuration update error - could not connect to server.\r\n");
                                if (msgboxcount == 0)
                                {
                                    MessageBox.Show("Configuration update error - could not connect to server.");
                                    msgboxcount++;
                                }
                            }
                            // Clearing the response lets discVM store the next one; the break
                            // means each response updates at most one row.
                            discVM.ClearSetConfigResponse();
                            break;
                        }
                    }
                }
                else
                {
                    // Progress is iteration as a percentage of CountTime, so iteration 750 of 1500
                    // reports 50.
                    iteration++;
                    ((BackgroundWorker)sender).ReportProgress(100 * iteration / CountTime);
                    // The loop ends after CountTime idle polls, or once responses have been
                    // counted for as many rows as units were sent; this check runs only when no
                    // response is waiting.
                    if (iteration > CountTime || devcount >= unitsToUpdate)  // slightly more than 2 minutes
                        bDone = true;
                    Thread.Sleep(100);
                }
            }
        }

        private void worker_UpdateProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // called from UIthread, update progress bar
            if (bar != null)
                bar.UpdateProgress.Value = e.ProgressPercentage;
        }

        private void worker_UpdateCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // hide progress bar, called from UIthread 

            if (bar != null)
            {
                // Setting bar to null lets the next firmware run create a fresh window.
                bar.Hide();
                bar.Close();
                bar = null;
            }
            // configText was reset to empty at the start of the worker, so only this run's log is
            // appended.
            if (configText != null)
                ConfigBox.Text += configText;
        }

        private void Config241s_Click(object sender, RoutedEventArgs e)
        {
            // Same flow as firmware updates but with isFirmware false, so no progress window is
            // shown.
            Updater(false);
        }
        private void UpdateFirmware_Click(object sender, RoutedEventArgs e)
        {
            Updater(true);
        }
        // --------
        private bool BuildGrid()
        {
            // Polls discVM.discResponses on the UI thread, adding one grid row per new response,
            // so the window does not respond while it waits.
            bool bDone = false;
            int iteration = 0;
            int zerocount = 0;
            while (bDone == false)
            {
                int rows = discVM.discResponses.Count;
                // The grid's item count minus one is used as the index of the next response to
                // show; while discResponses has more entries than that, a row is added each pass.
                int gridcount = DataGrid241.Items.Count-1;
                if (rows > gridcount)
                {
                    // A good message gives a full row; otherwise a row holding only the IP and a
                    // bad-message note, with the same ResponseIndex.
                    if (discVM.discResponses[gridcount].goodMsg == true)
                        AddDataGrid241Entry(discVM.discResponses[gridcount].GetHwVersion(), discVM.discResponses[gridcount].GetNetworkMacAddrStr(), discVM.discResponses[gridcount].GetRespondersIP().ToString(), discVM.discResponses[gridcount].GetLocationStr(), gridcount);
                    else
                        list241s.Add(new DeviceDescription() { IpAddr = discVM.discResponses[gridcount].GetRespondersIP().ToString(), Location = "received bad msg from " + discVM.discResponses[gridcount].GetRespondersIP().ToString(), ResponseIndex = gridcount });
                    // Resetting zerocount on each new row means the loop ends after 8 idle polls
                    // in a row (about 0.8 s) or 21 idle polls in all (about 2.1 s), whichever
                    // comes first.
                    zerocount = 0;
                }
                else
                {
                    iteration++;
                    zerocount++;
                    Thread.Sleep(100);
                    if (iteration > 20 || zerocount > 7)  // new responses have stopped for over .7 sec
                        bDone = true;
                }
            }
            // With the count-minus-one rule above, more than one item means at least one device
            // row was added.
            if (DataGrid241.Items.Count > 1)
                return true; // found at least one card

            return false; // no cards found
        }
        private void Find241s_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing first makes BuildGrid start from an empty grid before the broadcast's
                // responses arrive.
                list241s.Clear();
                discVM.SendDiscoveryRequest(null);
                if (BuildGrid() == false)
                    DetailsBox.Text = "\r\n   No responses\r\n\r\nMake sure:\r\n 1. This is the only 241 Discovery Tool running on this computer\r\n 2. The Ethernet 241 devices are powered on and ready\r\n 3. This application is on the same local net as the Ethernet 241 devices (with no intermediate routers)";
            }
            catch (Exception error)
            {
                MessageBox.Show(error.ToString());
            }
        }

        private void Load241List_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();

            dlg.FileName = "Document"; // Default file name
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "Text documents (.txt)|*.txt"; // Filter files by extension

            Nullable<bool> result = dlg.ShowDialog();

            if (result == true)
            {
                list241s.Clear();
                // Read241File loads devices from the chosen file into discVM; BuildGrid then adds
                // rows for the responses that arrive, as after a discovery broadcast.
                discVM.Read241File(dlg.FileName);
                ConfigBox.Text = "Found: " + discVM.configOutputText;
                if (BuildGrid() == false)
                {
                    DetailsBox.Text = "\r\n   No responses\r\n\r\nCheck the input file, that the devices are on, and try again\r\n";
                }

            }
            else
                DetailsBox.Text = "\r\n   Input file could not be opened\r\n";
        }

        private void Save241List_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog dlg = new SaveFileDialog();

            dlg.FileName = "Document"; // Default file name
            dlg.DefaultExt = ".txt"; // Default file extension
            dlg.Filter = "Text documents (.txt)|*.txt"; // Filter files by extension
            Nullable<bool> result = dlg.ShowDialog();

            // Write241File writes whatever discVM holds; the grid's contents are not consulted
            // here.
            if (result == true)
                discVM.Write241File(dlg.FileName);
        }

        private void DataGrid241_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A negative index means nothing is selected, as after the list is cleared; both
                // text boxes are emptied.
                if (DataGrid241.SelectedIndex < 0)
                {
                    DetailsBox.Text = "";
                    ConfigBox.Text = "";
                    return;
                }
                if (DataGrid241.SelectedIndex >= discVM.discResponses.Count)
                {
                    DetailsBox.Text = "Index error \r\n";
                    return;
                }
                // The row's ResponseIndex, not its grid position, selects the discovery response
                // used below.
                DeviceDescription device = this.DataGrid241.SelectedItem as DeviceDescription;
                int index = device.ResponseIndex;


                if (discVM.SupportsConfigRequest(index) == true)
                {
                    // The configuration request goes out first and its answer is awaited further
                    // down, after the details and web link are set.
                    discVM.SendConfigurationRequest(index);
                    ConfigBox.Text += "... retrieving configuration settings next ...";
                }
                else
                    ConfigBox.Text = "Not Available";

                DetailsBox.Text = discVM.GetDetailsOutput(index);

                if (discVM.HasWebLink(index) == true)
                {
                    validURL = true;
                    Weblink.Opacity = 1;
                    URLString = "http://" + discVM.discResponses[index].GetNetworkIPAddr().ToString() + "/";
                }
                else
                {
                    validURL = false;
                    Weblink.Opacity = .3;
                    URLString = "";
                }
                // The window's DataContext becomes the URL string itself.
                this.DataContext = URLString;

                if (discVM.SupportsConfigRequest(index) == true)
                {
                    // Waits up to 31 polls of 20 ms (about 0.6 s) on the UI thread; with no
                    // response, ConfigBox keeps the retrieving message.
                    int iteration = 0;  // manage waiting for response from Discovery Request
                    bool bDone = false;
                    while (bDone == false)
                    {
                        if (discVM.cfgRespValid)
                        {
                            // A response not yet judged good gets a 20 ms pause, then its output
                            // is shown.
                            if (discVM.IsGoodConfigResponse() == false)
                                Thread.Sleep(20);

                            ConfigBox.Text = discVM.GetConfigOutput();
                            bDone = true;
                        }
                        else
                        {
                            iteration++;
                            Thread.Sleep(20);

                            if (iteration > 30)
                                bDone = true;   // no response
                        }
                    }
                }
            }
            catch (Exception error)
            {
                MessageBox.Show(error.ToString());
            }
        }
        private void WebLinkRequest(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Only a device reported as having a web link is opened, by starting the URL through
            // Process.Start.
            if (validURL == true)
            {
                ProcessStartInfo sInfo = new ProcessStartInfo(URLString);
                Process.Start(sInfo);
            }
            // The event is marked handled whether or not a URL was opened.
            e.Handled = true;
        }

    }  // Class
} // Namespace
