using Xamarin.Essentials;
using Xamarin.Forms;
using Acr.UserDialogs;
using CommunityToolkit.Mvvm.Input;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;

namespace DraveBex.Models
{
	partial class BTCutter: ObservableObject
	{
		// string representation of cutter type
		public string Name { get; set; }

		// signal strength indicator
		[ObservableProperty]
		public ImageSource signalStrengthImage;

		[ObservableProperty]
		public ImageSource bluetoothConnectionImage;

		// cutter ready to cut?
		public bool Warning { get; set; }

		// bluetooth id from scan
		public string BluetoothId { get; set; }
	}
}
