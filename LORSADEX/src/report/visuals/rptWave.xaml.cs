/*
 * Fills the corner texts of the inner wave control and then hands it the wave. The region is shown
 * with an L. or R. prefix, and the grade is shown when it has text. The sweep speed is shown when
 * it is not 25, and the modality and scale are always shown. An amplitude in mm is added for
 * modalities outside the M family.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

using lorsadex.scope.controls;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.report.visuals {
	public partial class rptWave : UserControl {
		public rptWave() {
			InitializeComponent();
		}

		public void SetData(CSite Site, CWaves Waves, CWave Wave) {
			string l = Site.Region.IsAttribute(eRegionAttribute.LEFT) ? "L. " : Site.Region.IsAttribute(eRegionAttribute.RIGHT) ? "R. " : "";
			ctlWave.SetTextTopLeft(string.Format("{0}{1}", l, Site.Region.Description));
			{
				if (!String.IsNullOrWhiteSpace(Waves?.Grade)) {
					ctlWave.SetTextBottomRight(Waves.Grade);
				}
			}
			if (Wave != null) {
				if (Wave.SweepSpeed != 25) {
					string speed = "";
					speed = string.Format("{0} mm/S", Wave.SweepSpeed.ToString("F1"));
					ctlWave.SetTextTopMiddle(speed);
				}
			}
			string sens = Wave == null ? "" : string.Format("{0} Scale: {1}", CWave.ModalityToShort3(Wave.Modality), Wave.ScaleFormated);

			ctlWave.SetTextTopRight(sens);

			if(Wave != null && CWave.ModalityToTopFamily(Wave.Modality) != eModality.M) {
				decimal ss = Waves.WaveMarkers.WaveWindowSeconds();
				// The wave is drawn over 100 / SweepSpeed seconds: 25 mm/s gives 4, and a zero or
				// negative speed also falls back to 4.
				decimal sweep = Wave.SweepSpeed > 0 ? 100 / Wave.SweepSpeed : 4;
				var amp = Wave == null ? "" : Wave.GetAmplitudeMM(ss, sweep).ToString("F0");
				ctlWave.SetTextBottomRight2(string.Format("Amp: {0} mm", amp));
			}

			ctlWave.SetWave(Waves, Wave, 100);
		}

		public void SetTextBottomLeft(string text) {
			ctlWave.SetTextBottomLeft(text);
		}

		/// <summary>
		/// Ignores the offered size and arranges to the inner control's desired size plus 2 in each
		/// direction.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds) {
			arrangeBounds = ctlWave.DesiredSize;
			arrangeBounds.Width += 2;
			arrangeBounds.Height += 2;
			return base.ArrangeOverride(arrangeBounds);
		}
	}
}
