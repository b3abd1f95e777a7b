using System.Windows.Controls;

namespace NorlaTro.PACustomControls.Pages
{
    /// <summary>
    /// One row of the forecast's device list: the device and its share of the system's power.
    /// </summary>
    public partial class DeviceListItem : ListBoxItem
    {
        public DeviceListItem()
        {
            InitializeComponent();
        }
    }
}
