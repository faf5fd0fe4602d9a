// Stand-ins for the phone's own namespaces that MonoGame does not have: Microsoft.Phone.Tasks (the
// marketplace tasks, which do nothing here), Microsoft.Phone.Info (this process's real memory
// figures), Microsoft.Phone.Net.NetworkInformation (this machine's real network state) and
// Microsoft.Devices (the vibration motor, a device: it does nothing).
using System;

namespace Microsoft.Phone.Tasks
{
	public enum MarketplaceContentType { Applications, Music }

	public class MarketplaceDetailTask
	{
		public string ContentIdentifier { get; set; }
		public MarketplaceContentType ContentType { get; set; }

		public void Show()
		{
		}
	}

	public class MarketplaceReviewTask
	{
		public void Show()
		{
		}
	}
}

namespace Microsoft.Phone.Info
{
	public static class DeviceExtendedProperties
	{
		public static object GetValue(string name)
		{
			switch(name)
			{
				case "ApplicationCurrentMemoryUsage":
					return Environment.WorkingSet;
				case "DeviceTotalMemory":
					return GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
			}
			return null;
		}
	}
}

namespace Microsoft.Phone.Net.NetworkInformation
{
	public static class DeviceNetworkInformation
	{
		public static bool IsNetworkAvailable
		{
			get { return System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable(); }
		}
	}
}

namespace Microsoft.Devices
{
	public class VibrateController
	{
		public static readonly VibrateController Default = new VibrateController();

		public void Start(TimeSpan duration)
		{
		}
	}
}
