/*
 * Holds one discovered device for data binding: only the two upgrade flags raise PropertyChanged,
 * so bound views track them live, while the other properties notify nothing after being set.
 */
using System.ComponentModel;

namespace DiscoveryGUI
{
    public class DeviceDescription : INotifyPropertyChanged
    {
        bool isToBeUpgraded;
        bool isUpgraded;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsToBeUpgraded
        {
            get { return isToBeUpgraded; }
            set
            {
                isToBeUpgraded = value;
                // Fires on every assignment, even when the value is unchanged; the literal must
                // match the property name or bindings miss the update.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsToBeUpgraded"));
            }
        }

        public bool IsUpgraded
        {
            get { return isUpgraded; }
            set
            {
                isUpgraded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsUpgraded"));
            }
        }

        public string Type241 { get; set; }
        public string MacAddr { get; set; }
        public string IpAddr { get; set; }
        public string Location { get; set; }
        public int ResponseIndex { get; set; }
    }
}
