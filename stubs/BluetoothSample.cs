// Stand-in for the types of a separate Bluetooth sample project that no registry serves.
// src/MainWindow.xaml.cs only declares fields of these types and creates a ViewModelLocator;
// nothing is called on them, and the Bluetooth button says that the function is in development.
namespace BluetoothSample.Services
{
    /// <summary>
    /// Service that sends data to a Bluetooth device.
    /// </summary>
    public interface ISenderBluetoothService
    {
    }
}

namespace BluetoothSample.Shared.Model
{
    /// <summary>
    /// A Bluetooth device.
    /// </summary>
    public class Device
    {
    }
}

namespace BluetoothSample.ViewModel
{
    /// <summary>
    /// Gives the Bluetooth view models.
    /// </summary>
    public class ViewModelLocator
    {
    }
}
