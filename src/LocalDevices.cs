/*
 * Discovers devices on the local network: a background thread broadcasts a fixed UDP payload to
 * port 9001, then reads replies through the shared MainWindow.udpReceiverForGetResponse until a
 * receive fails. Each reply is listed as its message text plus sender address, and the sender is
 * added to MainWindow.GLOVAL_ACCESS_IP unless it is already there or is one of this machine's IPv4
 * addresses. Because the search runs off the UI thread, every control change goes through
 * Dispatcher.Invoke. The refresh image stays hidden while a search runs and clicking it afterwards
 * starts another.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace CP
{
	/// <summary>
	/// Interaction logic for LocalDevices.xaml
	/// </summary>
	public partial class LocalDevices : Window
	{
		public LocalDevices()
		{
			InitializeComponent();
		}

		public void BroadcastSearch()
		{
			try
			{
				Socket sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
				sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, true);

				IPAddress broadcast = IPAddress.Broadcast;
				byte[] sendbuf = Encoding.Default.GetBytes("secret");
				IPEndPoint ep = new IPEndPoint(broadcast, 9001);

				sock.SendTo(sendbuf, ep);
				sock.Close();

				// The loop below has no exit of its own; it ends only when Receive throws, and a
				// TimedOut socket error is treated as the normal end of the search.
				MainWindow.udpReceiverForGetResponse.SetRecieveTimeout(5000);

				while (true)
				{
					MainWindow.udpReceiverForGetResponse.Receive();

					LocalDevicesListView.Dispatcher.Invoke(
						new Action(
							delegate
							{
								// Every reply is listed, including one from this machine, even
								// though such addresses are not added to the access list.
								LocalDevicesListView.Items.Add(Encoding.Default.GetString(MainWindow.udpReceiverForGetResponse.message) + " (" + MainWindow.udpReceiverForGetResponse.ipSender.Address.ToString() + ")");
							}
						)
					);

					bool isOriginal = false;
					foreach (IPAddress u in MainWindow.GLOVAL_ACCESS_IP)
						if (u.ToString() == MainWindow.udpReceiverForGetResponse.ipSender.Address.ToString())
							isOriginal = true;

					IPAddress[] adrs = Dns.GetHostAddresses(Dns.GetHostName());
					for (int i = 0; i < adrs.Length; i++)
						if (adrs[i].AddressFamily == AddressFamily.InterNetwork)
							if (adrs[i].ToString() == MainWindow.udpReceiverForGetResponse.ipSender.Address.ToString())
								isOriginal = true;

					// The access list is not cleared between searches, so addresses found earlier
					// remain in it.
					if (!isOriginal)
						MainWindow.GLOVAL_ACCESS_IP.Add(MainWindow.udpReceiverForGetResponse.ipSender.Address);
				}
			}
			catch (SocketException e)
			{
				if (e.SocketErrorCode == SocketError.TimedOut)
				{
					LocalDevicesListView.Dispatcher.Invoke(new Action(delegate
					{
						if (LocalDevicesListView.Items.Count == 0)
							StateSearchingLabel.Content = "Устройства не найдены";
						else
							StateSearchingLabel.Content = "";

						this.Cursor = Cursors.Arrow;
					}));
					refreshImage.Dispatcher.Invoke(new Action(delegate
					{
						refreshImage.Visibility = Visibility.Visible;
					}));
					return;
				}
				// Other socket errors show their message and fall through to the code after the
				// catch, which shows the refresh image again; only the timeout path resets the
				// cursor.
				LocalDevicesListView.Dispatcher.Invoke(new Action(delegate
				{
					StateSearchingLabel.Content = "Ошибка поиска: " + e.Message;
				}));
			}
			refreshImage.Dispatcher.Invoke(new Action(delegate
			{
				refreshImage.Visibility = Visibility.Visible;
			}));
		}

		private void localDevicesWindow_Initialized(object sender, EventArgs e)
		{
			this.Show();
			refreshImage.Visibility = Visibility.Hidden;
				

			LocalSavedDevicesList.Items.Add("НЕ РЕАЛИЗОВАНО !");
			
			// The first search starts as soon as the window initializes; refreshImage_MouseDown
			// starts later ones.
			Thread search = new Thread(BroadcastSearch);
			search.Start();

		}

		private void refreshImage_MouseEnter(object sender, MouseEventArgs e)
		{
			refreshImage.Source = new BitmapImage(new Uri("Resources/refresh_focuse.png", UriKind.RelativeOrAbsolute));
		}

		private void refreshImage_MouseLeave(object sender, MouseEventArgs e)
		{
			refreshImage.Source = new BitmapImage(new Uri("Resources/refresh.png", UriKind.RelativeOrAbsolute));
		}

		private void refreshImage_MouseDown(object sender, MouseButtonEventArgs e)
		{
            refreshImage.Visibility = Visibility.Hidden;
			StateSearchingLabel.Content = "Поиск устройств...";
            // Only the on-screen list is cleared before the new search.
            LocalDevicesListView.Items.Clear();
            
            Thread search = new Thread(BroadcastSearch);
            search.Start();
		} 
	}
}
