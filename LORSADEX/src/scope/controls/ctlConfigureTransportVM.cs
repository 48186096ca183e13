/*
 * Holds the visibility of each of the four transport sections of the configuration control. Each
 * setter goes through the base class's SetProperty so bound controls can be notified.
 */
using lorsadex.data.common;
using System.Windows;

namespace lorsadex.scope.controls
{
	public class ctlConfigureTransportVM : CNotifyPropertyChanged
	{		private Visibility visibilityUART;
		public Visibility VisibilityUART {
			get {
				return visibilityUART;
			}
			set {
				SetProperty(ref visibilityUART, value);
			}
		}
		private Visibility visibilityTCP;
		public Visibility VisibilityTCP {
			get {
				return visibilityTCP;
			}
			set {
				SetProperty(ref visibilityTCP, value);
			}
		}
		private Visibility visibilityUSB;
		public Visibility VisibilityUSB {
			get {
				return visibilityUSB;
			}
			set {
				SetProperty(ref visibilityUSB, value);
			}
		}
		private Visibility visibilityFTDI;
		public Visibility VisibilityFTDI {
			get {
				return visibilityFTDI;
			}
			set {
				SetProperty(ref visibilityFTDI, value);
			}
		}
	}
}
