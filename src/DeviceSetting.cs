/*
 * Serializable holder for one saved device's name and its sending and receiving flags;
 * CommonSettingsWindow fills these from the device entries in Settings.xml.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using InTheHand.Net.Sockets;

namespace CP
{
    [Serializable()]
	public class DeviceSetting
	{
		private bool sending;
		private bool receiving;
		private String deviceName;

		public DeviceSetting()
		{
		}


		public bool Sending
		{
			get { return this.sending; }
			set { this.sending = value; }
		}

		public bool Receiving
		{
			get { return this.receiving; }
			set { this.receiving = value; }
		}

		public String DeviceName
		{
			get { return this.deviceName; }
			set { this.deviceName = value; }
		}
	}
}
