using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;

namespace VallaZa.Wpf.Common
{
    public static class Helper
    {
        public static bool IsNetworkAvailable()
        {
            return IsNetworkAvailable(0);
        }

        /// <summary>
        /// Checks for connectivity by iterating the network interfaces and checking for signs of life.
        /// </summary>
        /// <remarks>Virtual interfaces are ignored, because we don't actually want to connect to 1GB Hyper-V Virtual Ethernet Adapter #2. 
        /// Or whatever.</remarks>
        /// <param name="minimumSpeed">Set to a minimum bits per second of the connection you want to check for.</param>
        /// <returns>True if the transmission speed is greater than or equal to the minimumSpeed.</returns>
        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            // A cheap OS-level check runs first; when it says no, interfaces are not enumerated.
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            // The first interface that is up, is not loopback or tunnel, has no "virtual" in its
            // name or description and reaches minimumSpeed counts. Speed is in bits per second, so
            // 0 accepts any speed.
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                    networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel &&
                    networkInterface.Speed >= minimumSpeed &&
                    networkInterface.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 &&
                    networkInterface.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) < 0 &&
                    !networkInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deep copy by XML round trip using the runtime type of obj, so derived types survive.
        /// Only XML-serializable members are copied, and obj must not be null.
        /// </summary>
        public static T XMLClone<T>(T obj)
      where T : class
        {
            var xser = new XmlSerializer(obj.GetType());
            var ms = new MemoryStream();
            xser.Serialize(ms, obj);
            ms.Position = 0;
            return (T)xser.Deserialize(ms);
        }

        /// <summary>
        /// Does nothing. Calling it only marks at the call site that the task is not awaited; its
        /// faults stay unobserved.
        /// </summary>
        public static void Forget(this Task task) { }

        /// <summary>
        /// The error dialog appears only if the task faults, owned by the first application window
        /// and shown on the UI thread.
        /// </summary>
        public static void AlertOnError(this Task task,string ErrorMessage)
        {
            
            task.ContinueWith(t => Application.Current.Dispatcher.InvokeAsync(() =>
            ErrorDialog.Open(Application.Current.Windows[0],new ErrorReportData(ErrorMessage, t.Exception), true)),
            TaskContinuationOptions.OnlyOnFaulted);
        }
    }
}
