/*
 * Turns the device's Doppler data frames into an envelope wave and a spectrogram. ProcessFrame
 * dispatches on the frame command. Doppler data is parsed as interleaved I/Q pairs, passed through
 * one pre-FFT filter per channel, optionally sent to host audio, and buffered in FFTq. Every
 * periodSamples filtered pairs, a windowed complex FFT becomes shifted, optionally averaged
 * magnitudes (FFTe). These are noise-floored, trimmed to 90% of each side's energy and mapped into
 * a byte column (bufSpectral). The column is then reduced to a signed envelope that is scaled,
 * smoothed and queued on _wave[0]. Power, HotCycle and SetVolume update the shared
 * syncStream.CmdDop and mark it dirty so the command is resent.
 */
using MathNet.Numerics.IntegralTransforms;
using lorsadex.data.scope.wave;
using System;
using System.Collections.Generic;
using System.Numerics;

namespace lorsadex.scope.devices.lorsadexVL4000
{
	//====================================================================================================
	public class CModDoppler : CModuleDoppler, IModModality, IModVL4000
	{
		private CSyncStreamVL syncStream;
		private CWave[] _wave;
		private CFilterDoppler filter;
		private CFilterDopplerBeforeFFT[] filterDopplerBeforeFFT;
		private CAudioDoppler AudioDoppler;
		System.IO.StreamWriter fileRecord = null;
		/// <summary>
		/// When set before Power reaches Warm, each parsed I,Q pair is written to a text file until
		/// Standby closes it.
		/// </summary>
		public bool IsRecord { get; set; }
		private const int freqIQ = 48000;
		private const int freqWaveBeforeFFT = 600;
		private const int freqWaveAfterFFT = 150;
		private const int periodSamples = 80;
		private int windowPadding;
		private int zeroPadding;
		private double[] fftKernel;		// 2^FFTorder
		private List<int> FFTq;
		private Complex[] dataFFT;
		/// <summary>
		/// FFT magnitudes reordered so index Length/2 is zero frequency, with positive frequencies
		/// above it and negative ones below; CalculatePercentEnergyRule later noise-floors and
		/// trims them in place.
		/// </summary>
		private int[] FFTe;
		/// <summary>
		/// Moving-average history: rows 0..SpectralFilterInUse-1 are ring slots written in turn via
		/// FFTeFilterIdx, and the last row holds the running sum per bin.
		/// </summary>
		private int[][] FFTeFilter;
		private int FFTeFilterIdx;
		private int SpectralFilterInUse;
		/// <summary>
		/// One spectrogram column with zero frequency at marker0k; indices below it hold the T
		/// side, farthest first, and indices above it the A side.
		/// </summary>
		private byte[] bufSpectral;
		/// <summary>
		/// Multiplier that turns an envelope distance in bins into the value queued on the wave;
		/// InitFFT computes it with integer arithmetic.
		/// </summary>
		private double binFrequency;
		private int marker0k;
		private int marker2k;
		private int marker4k;
		/// <summary>
		/// Spectrogram values must exceed this to count in the byte-based FindEnvelope.
		/// </summary>
		private int minSpectralPoint = 0;
		private int LastSpectralPoint = 0;
		private int spectralNoiseFloor;

		//*********************************************************************************
		// converts energy of the spectrum to spectral density.
		private double sensitivityPow;
		//*********************************************************************************
		const int simHz = 1000;
		/// <summary>
		/// 48000 / 1000 = 48 samples per simulated cycle.
		/// </summary>
		const int simMaxIdx = freqIQ / simHz;
		int simIdx;
		private Complex dataFFT_zero = Complex.Zero;

		//=========================================================================
		public CModDoppler(

			CMedDevice	parentMedDevice,
			CSyncStreamVL	syncStream,
			bool		HostAudioOn)
			: base(
				eModule.Doppler,
				parentMedDevice,
				HostAudioOn)
		{
			this.syncStream = syncStream;
			_wave = new CWave[2];
			IsRecord = false;			//So, we don't create a file.
			SpectralIsOn = true;
			SpectralReflectionsIsOn = false;

			// FFTorder always ends up 1, giving SizeFFT 512 and the order-1 settings from InitFFT.
			int FFTorder = HostAudioOn ? 1 : 1;
			FFTorder = 1;
			InitFFT(FFTorder, 2);		// initialized with zoom 2x (audio on)


			SpectralSampleRate = freqWaveBeforeFFT;
			SampleRate = freqWaveAfterFFT;
			// _wave[0] carries the envelope at SampleRate (150) and owns the spectrogram queue;
			// _wave[1] is sized for raw IQ at 48000 Hz with the signed 24-bit range.
			_wave[0] = new CWave(
				SampleRate,
				-8000, 8000,
				eModality.Doppler);
			_wave[0].GridSizeHeightMM = CMedDevices.GridSizeHeightMM;
			_wave[0].Init(parentMedDevice.WaveBufSizeSeconds);
			_wave[0].Scale = 0.1;
			_wave[0].ScaleADC = 0.05;
			_wave[0].Spectral = new CSpectral(_wave[0]);

			_wave[1] = new CWave(
				freqIQ,
				-8388608, 8388607,
				eModality.DopplerIQ);
			_wave[1].GridSizeHeightMM = CMedDevices.GridSizeHeightMM;
			_wave[1].Init(parentMedDevice.WaveBufSizeSeconds);

			SetWaves(_wave);
			// Tells harness hz received:
			FrequencyCounter = new drabetia.share.utils.CFrequencyCounter(freqIQ, true, modalityLongName, 60);

			InitFilter();
			AudioDoppler = new CAudioDoppler();

		}//CModDoppler

		//==================================================================================================================
		/// <summary>Inits the filter.</summary>
		//==================================================================================================================
		private void InitFilter()
		{
			filter = new CFilterDoppler();
			filter.InitFilter((decimal)30, 1, 1, freqWaveBeforeFFT, freqWaveAfterFFT);
			filterDopplerBeforeFFT = new CFilterDopplerBeforeFFT[2];
			for (int idx = 0; idx < filterDopplerBeforeFFT.Length; ++idx)
			{
				filterDopplerBeforeFFT[idx] = new CFilterDopplerBeforeFFT();
				filterDopplerBeforeFFT[idx].InitFilter(6000, 50, freqIQ);
			}
		}//InitFilter

		//===========================================================================
		private void InitFFT(
			int FFTorder,
			int ZoomSpectral)
		{
			IsSpectralCompressed = false;
			this.ZoomSpectral = IsSpectralCompressed ? 1 : ZoomSpectral;

			if (FFTorder < 0) FFTorder = 0;
			else if (FFTorder > 5) FFTorder = 5;
			// determines spectral filter:
			SpectralFilterMax = 10;
			// The order picks the noise floor (later times 10000), the intensity exponent in
			// percent and the averaging depth. Orders 2, 3 and 4 share settings, and orders 0 and
			// 1 turn averaging off.
			switch (FFTorder)
			{

				case 1:
				SpectralNoiseFloor = 7;
				SpectralIntensity = 35;
					SpectralFilter = 0;
					break;
				case 0:
				SpectralNoiseFloor = 10;
				SpectralIntensity = 35;
					SpectralFilter = 0;
					break;
				case 4:
				case 2:
				SpectralNoiseFloor = 7;
				SpectralIntensity = 35;
					SpectralFilter = 5;
					break;
				case 5:
				SpectralNoiseFloor = 2;
				SpectralIntensity = 43;
				SpectralFilter = 1;
				break;
				default:
					SpectralNoiseFloor = 7;
				SpectralIntensity = 35;
					SpectralFilter = 5;
					break;
				
			}//switch

			FreqIQ = freqIQ;
			// With order 1: SizeFFT = 512, windowPadding = 48000/150 - 80 = 240 (kept, since 320
			// <= 512), and zeroPadding = 512 - 80 - 240 = 192.
			SizeFFT = 256 << FFTorder;
			windowPadding = FreqIQ / freqWaveAfterFFT - periodSamples;
			if (windowPadding + periodSamples > SizeFFT)
			{
				windowPadding = SizeFFT - periodSamples;
			}
			zeroPadding = SizeFFT - periodSamples - windowPadding;
			fftKernel = drabetia.share.utils.CFilterWindow.CreateWindowBlackman(SizeFFT);
			FFTq = new List<int>(SizeFFT * 2);		// contains IQ pairs
			dataFFT = new Complex[SizeFFT];
			FFTe = new int[SizeFFT];
			// SpectralFilterMax + 1 rows: the extra last row holds the running sums that
			// CalculateEnergy uses.
			FFTeFilter = new int[SpectralFilterMax + 1][];
			// FFT Spectral filter buffers, maximum of SpectralFilterMax
			for (int idx = 0; idx < FFTeFilter.Length; ++idx)
			{
				FFTeFilter[idx] = new int[SizeFFT];
			}
			// Reset after reallocation so the history, the ring index and the depth in use all
			// start fresh for the new size.
			SprectralFilterReset();
			SizeSpectralBins = SizeFFT / (IsSpectralCompressed ? 4 : 2);
			bufSpectral = new byte[SizeSpectralBins];

			// For size 512: SizeSpectralBins 256, marker0k 128, marker2k 2000*512/48000 = 21,
			// marker4k 42. binFrequency is (48000/512)/2 = 93/2 = 46, because every part is an
			// integer.
			marker0k = (IsSpectralCompressed ? (SizeSpectralBins * 3) / 4 : SizeSpectralBins / 2);
			marker2k = 2000 * SizeFFT / freqIQ;
			marker4k = 4000 * SizeFFT / freqIQ;
			binFrequency = (freqIQ / SizeFFT) / 2;
			IdxZeroBin = marker0k;

		}//InitFFT

		//===================================================================
		private void SprectralFilterReset()
		{
			for (int idx = 0; idx < FFTe.Length; ++idx)
			{
				FFTe[idx] = 0;
			}
			for (int idxFilter = 0; idxFilter < FFTeFilter.Length; ++idxFilter)
			{
				int[] FFTeFilterElement = FFTeFilter[idxFilter];
				for (int idx = 0; idx < FFTeFilterElement.Length; ++idx)
				{
					FFTeFilterElement[idx] = 0;
				}
			}
			FFTeFilterIdx = 0;
			// Recording the depth in use lets TransformForward detect a later SpectralFilter
			// change and reset, so the running sums never mix depths.
			SpectralFilterInUse = SpectralFilter;
		}//SprectralFilterReset

		//-----------------------------------------------------
		public override bool CanHandleModule(eModule module)
		{
			// All three Doppler module variants are handled here; any other module falls back to
			// the base.
			if (module == eModule.Doppler ||
				module == eModule.DopplerLo ||
				module == eModule.DopplerHi)
			{
				return true;
			}
			return base.CanHandleModule(module);
		}

		//-----------------------------------------------
		void IModVL4000.RequestInfo()
		{
		}//RequestInfo

		//--------------------------------
		private void TransformForward()
		{
			int sizeFFT_2X = SizeFFT_2X;
			// No FFT runs until a full window is buffered. Surplus oldest entries are dropped, so
			// each transform sees exactly the newest SizeFFT_2X entries.
			if (FFTq.Count >= sizeFFT_2X)
			{
				if (FFTq.Count > sizeFFT_2X)
				{
					FFTq.RemoveRange(0, FFTq.Count-sizeFFT_2X);
				}

				// Each I/Q pair becomes one complex sample, scaled by the Blackman window value at
				// its pair index.
				for( int idx=0; idx < sizeFFT_2X; idx+=2 )
				{
					double kernelValue = fftKernel[idx>>1];
					dataFFT[idx>>1] = new Complex(
						 (FFTq[idx]) * kernelValue,
						(FFTq[idx+1]) * kernelValue
						);
				}

				for( int idx=sizeFFT_2X; idx<SizeFFT_2X; idx+=2 )
				{
					dataFFT[idx>>1] = dataFFT_zero;
				}
				// In-place forward FFT. Its bins 0..N/2-1 are then written to FFTe[N/2..N-1] and
				// bins N/2..N-1 to FFTe[0..N/2-1], which puts zero frequency at FFTe[N/2].
				Fourier.Forward(dataFFT, FourierOptions.Default);
				if (SpectralFilterInUse != SpectralFilter)
				{
					SprectralFilterReset();
				}
				// calculate from 0 to FFT Size / 2  
				CalculateEnergy(
					0, 
					SizeFFT_Div2, 
					dataFFT, 
					SizeFFT_Div2, 
					FFTe, 
					1, 
					FFTeFilter, 
					SpectralFilterInUse, 
					FFTeFilterIdx);
				// calculate from FFT Size / 2 to FFT Size
				CalculateEnergy(
					SizeFFT_Div2, 
					SizeFFT_Div2, 
					dataFFT, 
					0, 
					FFTe, 
					1, 
					FFTeFilter, 
					SpectralFilterInUse, 
					FFTeFilterIdx);
				// The ring slot advances only when averaging, wrapping at the depth in use; for
				// example, depth 5 cycles through slots 0..4.
				if (SpectralFilterInUse > 1)
				{
					FFTeFilterIdx++;
					if (FFTeFilterIdx >= SpectralFilterInUse)
					{
						FFTeFilterIdx = 0;
					}
				}
			}
		}//TransformForward

		//------------------------------------------------------
		private static void CalculateEnergy(
			int idxFFT,
			int idxCount,
			Complex[] dataFFT,
			int idxFFTe,
			int[] FFTe,
			int idxFFTeDirection,
			int[][] FFTeFilter,
			int SpectralFilterInUse,
			int FFTeFilterIdx)
		{
			// The slot overwritten on this pass and the running-sum row, both indexed by
			// destination bin.
			int[] FFTeFilter_FFTeFilterIdx = FFTeFilter[FFTeFilterIdx];
			int[] FFTeFilter_Last = FFTeFilter[FFTeFilter.Length - 1];
			while (idxCount-- > 0)
			{
				// The magnitude is truncated to int. Reads advance by one while writes move by
				// idxFFTeDirection.
				int FFTeV = (int)dataFFT[idxFFT++].Magnitude;
				if (SpectralFilterInUse <= 1)
				{
					FFTe[idxFFTe] = FFTeV;
				}
				else
				{
					// The slot's old value is swapped out of the running sum and the new one in,
					// then divided; for example, depth 5 with sum 500 gives 100. Slots are 0 after
					// a reset, so early outputs stay low until every slot has been filled.
					FFTeFilter_Last[idxFFTe] -= FFTeFilter_FFTeFilterIdx[idxFFTe];
					FFTeFilter_FFTeFilterIdx[idxFFTe] = FFTeV;
					FFTeFilter_Last[idxFFTe] += FFTeV;
					FFTe[idxFFTe] = FFTeFilter_Last[idxFFTe] / SpectralFilterInUse;
				}
				idxFFTe += idxFFTeDirection;
			}
		}//CalculateEnergy

		//---------------------------------------------------------------
		private static void CalculateEnergyTotal(
			int[] FFTe,
			out int EnergyTotalT,
			out int EnergyTotalA)
		{
			// For length 512: idxZero is 256 and each side sums 255 bins, T over FFTe[257..511]
			// and A over FFTe[1..255]; zero frequency and index 0 are left out.
			int idxZero = FFTe.Length / 2;
			int idxCount = idxZero - 1;
			EnergyTotalT = CalculateEnergyTotal(idxCount, idxZero + 1, FFTe);
			EnergyTotalA = CalculateEnergyTotal(idxCount, 1, FFTe);
		}//CalculateEnergyTotal

		//-----------------------------------------------
		private static int CalculateEnergyTotal(
			int idxCount,
			int idxFFTe,
			int[] FFTe)
		{
			int EnergyTotal = 0;
			while (idxCount-- > 0)
			{
				EnergyTotal += FFTe[idxFFTe++];
			}
			return EnergyTotal;
		}//CalculateEnergyTotal

		//--------------------------------------------------------
		private int CalculateEnvelope(out int envelopeT, out int envelopeA)
		{
			int envelope = 0;
			// looking for the envelope on the positive side of the spectrum (t)
			int energyT;
			// Both sides are scanned outward from marker0k: -1 walks the T side toward index 0,
			// and +1 walks the A side toward the end.
			envelopeT = FindEnvelope(bufSpectral, marker0k, -1, out energyT);
			// looking for the envelope on the negative side of the spectrum(-t)
			int energyA;
			envelopeA = FindEnvelope(bufSpectral, marker0k, 1, out energyA);
			// The side with more trimmed energy wins, and ties go to T. Its distance comes back
			// positive for T and negative for A. The other side is blanked in bufSpectral before
			// SaveSpectral queues it.
			if (energyT >= energyA)
			{
				envelope = envelopeT;
				ClearSpectralA();
			}
			else
			{
				envelope = -envelopeA;
				ClearSpectralT();
			}
			return envelope;
		}//CalculateEnvelope

		//--------------------------------------------------------------------------
		private int FindEnvelope(byte[] bufSpectral, int idxStart, int idxDirection, out int energy)
		{
			int envelope = 0;
			int idxCount = 0;
			int pos = idxStart;
			int sum = 0;
			// First pass: envelope becomes the distance of the farthest point above
			// minSpectralPoint, and sum becomes the total of all such points.
			while (pos >= 0 && pos < bufSpectral.Length)
			{
				if (bufSpectral[pos] > minSpectralPoint)
				{
					envelope = idxCount;
					sum += bufSpectral[pos];
				}
				idxCount++;
				pos += idxDirection;
			}
			energy = sum;
			// The outermost 5% of the total is set aside: energy keeps 95%, and the second pass
			// walks back from the farthest point spending that 5% until it runs out.
			sum = (int)(sum * 0.05);
			energy -= sum;
			pos = idxStart + idxDirection * envelope;
			idxCount = envelope;
			// For example, with values 100 at distances 1-5 and 2 at 6-10: the total is 510 and
			// the budget 25. Walking from 10 down to 6 spends 10, leaving 15. Distance 5 then sets
			// envelope to 5 and ends the loop, so the weak tail is trimmed.
			while (envelope > 0 && sum > 0)
			{
				if (bufSpectral[pos] > minSpectralPoint)
				{
					envelope = idxCount;
					sum -= bufSpectral[pos];
				}
				--idxCount;
				pos -= idxDirection;
			}
			return envelope;
		}//FindEnvelope

		//--------------------------------------------------------
		private int FindEnvelope(
			int[] FFTe, 
			int[] FFTenvelope,
			int idxCount, 
			int idxFFTe,
			int energyNoiseSignal,
			int idxFFTeDirection)
		{
			// A 3% cutoff of energyNoiseSignal is tried first, and the scan is repeated with a 2%
			// cutoff when the result's magnitude is 3 or more.
			int envelope = FindEnvelope(
				FFTe, 
				FFTenvelope,
				idxCount,
				idxFFTe,
				energyNoiseSignal,
				idxFFTeDirection,
				.03);
			if (Math.Abs(envelope) >= 3)
			{
				envelope = FindEnvelope(
					FFTe, 
					FFTenvelope,
					idxCount,
					idxFFTe,
					energyNoiseSignal,
					idxFFTeDirection,
					.02);
			}
			return envelope;
		}//FindEnvelope

		//----------------------------------------------------------------
		private int FindEnvelope(
			int[] FFTe, 
			int[] FFTenvelope, 
			int idxCount, 
			int idxFFTe,
			int energyNoiseSignal, 
			int idxFFTeDirection,
			double cutoffPercent)
		{
			int envelope = 0;
			// Counts bins above the cutoff along the scan and stores each one's offset from
			// SizeFFT_Div2 in FFTenvelope, which needs room for idxCount entries.
			int cutoff = (int)(energyNoiseSignal * cutoffPercent);
			for (int _idxCount = idxCount; _idxCount > 0; --_idxCount)
			{
				if (FFTe[idxFFTe] > cutoff)
				{
					FFTenvelope[envelope] = idxFFTe - SizeFFT_Div2;
					envelope++;
				}
				idxFFTe += idxFFTeDirection;
			}
			// With four or fewer hits, the count is returned, signed by the scan direction.
			if (envelope > 4)
			{
				envelope = FFTenvelope[envelope];
			}
			else
			{
				// make direction back again:
				envelope *= idxFFTeDirection;
			}
			return envelope;
		}//FindEnvelope

		//-------------------------------------------------------
		private byte CalculateSpectralPoint(int idxFFTe)
		{
			int bufSpectralPoint;
			int sample = FFTe[idxFFTe];
			if (sample <= 0)
			{
				bufSpectralPoint = 0;
				sample = 0;
			}
			else
			{
				// Energy is compressed with an exponent below 1 and clamped to 0..255; for
				// example, exponent 0.35 maps 10000 to 25 and 1000000 to 125.
				bufSpectralPoint = (int)Math.Pow(sample, sensitivityPow);
			}
			if (bufSpectralPoint > 255)
			{
				bufSpectralPoint = 255;
			}
			else if (bufSpectralPoint < 0)
			{
				bufSpectralPoint = 0;
			}
			LastSpectralPoint = bufSpectralPoint;
			return (byte)(bufSpectralPoint);
		}//CalculateSpectralPoint

		//--------------------------------------------
		private int NormalizeEnergyPoint(int idxFFTe)
		{
			// The scaled noise floor is subtracted and the clamped value written back, so FFTe
			// itself changes; for example, floor 7 subtracts 70000.
			int FFTeV = FFTe[idxFFTe] - spectralNoiseFloor;
			if (FFTeV < 0)
			{
				FFTeV = 0;
			}
			FFTe[idxFFTe] = FFTeV;
			return FFTeV;
		}//NormalizeEnergyPoint

		//---------------------------------------
		private void CalculatePercentEnergyRule()
		{
			int idxZero = FFTe.Length / 2;
			int idxFFTeT0 = idxZero + 1;
			int idxFFTeA0 = idxZero - 1;
			int idx1k = marker0k - 1;
			int idx3k = marker0k + 1;
			// Both fields are set here because NormalizeEnergyPoint, and later
			// CalculateSpectralPoint, read them.
			spectralNoiseFloor = SpectralNoiseFloor * 10000;
			sensitivityPow = SpectralIntensity / 100.0;  // percentage is dynamic depending on gain
			int energyNoiseSignal1k = 0;
			// For 512 bins this normalizes FFTe[257..384] (128 T-side bins, matching bufSpectral
			// 0..127) and FFTe[255..129] (127 A-side bins, matching 129..255), summing each side.
			while (idx1k >= 0)
			{
				energyNoiseSignal1k += NormalizeEnergyPoint(idxFFTeT0++);
				idx1k--;
			}
			int energyNoiseSignal3k = 0;
			while (idx3k < bufSpectral.Length)
			{
				energyNoiseSignal3k += NormalizeEnergyPoint(idxFFTeA0--);
				idx3k++;
			}
			idxFFTeT0 = idxZero + 1;
			idxFFTeA0 = idxZero - 1;
			idx1k = marker0k - 1;
			idx3k = marker0k + 1;
			// Per side, bins nearest zero frequency are kept until the running total passes 90% of
			// that side's energy; that bin and all beyond it are zeroed. For example, 50, 30, 15,
			// 5 (cutoff 90) give running sums 50, 80, 95, so 15 and 5 are cleared.
			int energyCutoff = (int)(energyNoiseSignal1k * .9);
			energyNoiseSignal1k = 0;
			while (idx1k >= 0)
			{
				energyNoiseSignal1k += FFTe[idxFFTeT0];
				if (energyNoiseSignal1k > energyCutoff)
				{
					FFTe[idxFFTeT0] = 0;
				}
				idxFFTeT0++;
				idx1k--;
			}
			energyCutoff = (int)(energyNoiseSignal3k * .9);
			energyNoiseSignal3k = 0;
			while (idx3k < bufSpectral.Length)
			{
				energyNoiseSignal3k += FFTe[idxFFTeA0];
				if (energyNoiseSignal3k > energyCutoff)
				{
					FFTe[idxFFTeA0] = 0;
				}
				idxFFTeA0--;
				idx3k++;
			}
			FFTe[marker0k] = 0;
		}//CalculatePercentEnergyRule

		//---------------------------------------
		private void CalculateSpectral()
		{
			// Runs after TransformForward and before CalculateEnvelope: it floors and trims FFTe
			// in place, then maps it into bufSpectral.
			CalculatePercentEnergyRule();
			int idxZero = FFTe.Length / 2;
			int idxFFTeT0 = idxZero + 1;
			int idxFFTeA0 = idxZero - 1;
			int idx1k = marker0k - 1;
			int idx3k = marker0k + 1;
			spectralNoiseFloor = SpectralNoiseFloor * 10000;
			sensitivityPow = SpectralIntensity / 100.0;  // percentage is dynamic depending on gain
			// T-side bins are written from marker0k-1 down to 0, so a bin farther from zero
			// frequency gets a lower index; A-side bins go from marker0k+1 upward.
			while (idx1k >= 0)
			{
				bufSpectral[idx1k] = CalculateSpectralPoint(idxFFTeT0++);
				idx1k--;
			}
			while (idx3k < bufSpectral.Length)
			{
				bufSpectral[idx3k] = CalculateSpectralPoint(idxFFTeA0--);
				idx3k++;
			}
			// The center stays 0 so FindEnvelope never counts the zero-frequency slot.
			bufSpectral[marker0k] = 0;
		}//CalculateSpectral

		//--------------------------------------------------------
		private void ClearSpectral(int idxStart, int idxStop)
		{
			// Blanking happens only with reflections off and the spectrogram on; otherwise both
			// sides stay in the queued column.
			if (!SpectralReflectionsIsOn &&
				SpectralIsOn)
			{
				while (idxStart < idxStop)
				{
					bufSpectral[idxStart++] = 0;
				}
			}
		}//ClearSpectral

		//----------------------------------
		private void ClearSpectralT()
		{
			// Clears the indices below marker0k, the T side.
			ClearSpectral(0, marker0k);
		}//ClearSpectralT

		//----------------------------------
		private void ClearSpectralA()
		{
			// Clears marker0k and everything above it, the A side.
			ClearSpectral(marker0k, bufSpectral.Length);
		}//ClearSpectralA

		//-------------------------------
		private void SaveSpectral()
		{

			if (!SpectralIsOn)
					return;


			if (_wave[0].Spectral != null)
			{

				// A fresh copy is queued because bufSpectral is overwritten on the next FFT.
				byte[] spectralPacket = new byte[bufSpectral.Length];
				bufSpectral.CopyTo(spectralPacket, 0);
				_wave[0].Spectral.Enqueue(spectralPacket);

			}
		}//SaveSpectral

		//-------------------------------
		private void ProcessFrameDoppler()
		{
			syncStream.ParseBegin();
			// Header: a sequence byte, then a size byte that is read and ignored.
			byte framesequence = (byte)syncStream.ParseInt8();
			syncStream.ParseInt8();		// framesize / 2
			// A sequence gap is counted as an error and the counter resyncs to the received value,
			// so one lost frame is counted once.
			if (framesequence != ++packetSequence)
			{
				_parentMedDevice.ErrorCountPacketSequence++;
				packetSequence = framesequence;
			}
			while (!syncStream.IsParseDone(6))
			{
				int iOut;
				int qOut;
				// Pairs arrive Q first, then I; the recording file writes them as I,Q.
				syncStream.ParseIntAdc24Pair(out qOut, out iOut);
				if (fileRecord != null)
				{
					fileRecord.Write(String.Format("{0},{1}\n", iOut, qOut));
				}
				filterDopplerBeforeFFT[0].In(iOut);
				filterDopplerBeforeFFT[1].In(qOut);
				if (filterDopplerBeforeFFT[0].OutReady)
				{
					iOut = filterDopplerBeforeFFT[0].Out(iOut);
					qOut = filterDopplerBeforeFFT[1].Out(qOut);
					if (AudioDoppler.IsOpen)
					{
						AudioDoppler.Write(iOut);
					}
					FFTq.Add(iOut);
					FFTq.Add(qOut);
					FrequencyCounter.IncSampleCount();
					// Every periodSamples (80) filtered pairs, the steps run in a fixed order:
					// transform, spectrogram, envelope, then queueing.
					if (FrequencyCounter.SampleCountManual >= periodSamples)
					{
						FrequencyCounter.SampleCountManual = 0;
						TransformForward();
						CalculateSpectral();
						int envelopeT;
						int envelopeA;
						int envelope = CalculateEnvelope(out envelopeT, out envelopeA);
						// Bins are converted to the output value; for example, 20 bins * 46 = 920.
						envelope = (int)(binFrequency * envelope);
						// While frozen, no spectrogram column is queued and the envelope only
						// replaces LastData instead of being enqueued.
						if( !this._parentMedDevice.frozen )
						{
							SaveSpectral();
						}
						// The post filter may withhold output, and nothing reaches the wave until
						// it yields a value.
						if (filter.In(0, envelope))
						{
							envelope = filter.Out(0, envelope);
							if (_parentMedDevice.frozen)
							{
								_wave[0].LastData = envelope;
							}
							else
							{
								_wave[0].Enqueue(envelope);
							}
						}
					}
				}

			}
		}//ProcessFrameDoppler

		//---------------------------------------
		int SimulateSignal( int chan)
		{
			// The index advances only on the cos call, so calling chan 1 (sin) first pairs both
			// with the same index; for example, index 12 gives sin and cos of 2π·12/47, times 100.
			int simIdxLocal = simIdx % simMaxIdx;
			double simValue;
			if (chan == 1)
			{
				simValue = Math.Sin((2 * Math.PI * simIdxLocal) / (simMaxIdx - 1));
			}
			else
			{
				simValue = Math.Cos((2 * Math.PI * simIdxLocal) / (simMaxIdx - 1));
				simIdx++;
			}
			simValue *= 100;
			return (int)simValue;
		}

		//-------------------------------------------
		int IModVL4000.ProcessFrame()
		{
			// Returns 0 for a Doppler data frame, or for a status response from module 1 (stored
			// as DopRomHi) or module 2 (DopRomLo); any other command or module ID returns -1.
			switch ((CSyncStreamVL.eCommand)(byte)syncStream.frameCommand)
			{
				case CSyncStreamVL.eCommand.CmdDataDop:
					syncStream.frameReadAhead(1);
					ProcessFrameDoppler();
					return 0;
				case CSyncStreamVL.eCommand.CmdStatusResp:
					syncStream.ParseBegin();
					int DopModuleID = syncStream.ParseInt16();
					switch (DopModuleID)
					{
						case 1:
							DopRomHi = syncStream.ParseString();
							return 0;
						case 2:
							DopRomLo = syncStream.ParseString();
							return 0;
					}
					break;
			}
			return -1;
		}//ProcessFrame

		//-------------------------------------------------------------
		private CSyncStreamVL.eCommandDop CommandDop()
		{
			// Only DopplerLo selects the Lo command; Doppler and DopplerHi both use Hi.
			if (module == eModule.DopplerLo)
			{
				return CSyncStreamVL.eCommandDop.CmdLo;
			}
			return CSyncStreamVL.eCommandDop.CmdHi;
		}//CommandDop

		//----------------------------------------------------
		public override void Power(ePower power)
		{
			base.Power(power);
			// Standby switches the Doppler command off, closes host audio, unmutes the system
			// endpoint and closes any recording file.
			if (this.power == ePower.Standby)
			{

				syncStream.CmdDop.Cmd = CSyncStreamVL.eCommandDop.CmdOff;

				if (AudioDoppler != null)
				{
					AudioDoppler.Close();
				}
				if (CMedDevices.AudioDevice != null)
				{
					CMedDevices.AudioDevice.AudioEndpointVolume.Mute = false;
				}
				if (fileRecord != null)
				{
					fileRecord.Dispose();
					fileRecord = null;
				}
			}// mode off
			else
			{
				// Going Hot from Warm with the right command already set returns early, skipping
				// the dirty flag so nothing is resent.
				if (power == ePower.Hot &&
					powerLast == ePower.Warm &&
					syncStream.CmdDop.Cmd == CommandDop())
				{
					return;
				}
				// Warm selects Lo or Hi and opens host audio at 48000 Hz when a system audio
				// device exists. It creates the recording file, overwriting it, only when IsRecord
				// is set.
				if (this.power == ePower.Warm)
				{
					syncStream.CmdDop.Cmd = CommandDop();
					if (AudioDoppler != null &&
						CMedDevices.AudioDevice != null)
					{
						if (!AudioDoppler.IsOpen)
						{
							AudioDoppler.Open(freqIQ);
						}
						CMedDevices.AudioDevice.AudioEndpointVolume.Mute = false;
					}
					if (IsRecord)
					{
						fileRecord = new System.IO.StreamWriter("c:\\medsample\\lorsadex\\tmp\\recordDoppler.txt", false);
					}
				}
			}
			// Every path that does not return early marks the command to be sent.
			syncStream.CmdDop.dirty = true;
		}//Power

		//---------------------------------------------
		public override void HotCycle()
		{
			base.HotCycle();
			// Marks the Doppler command for resending after each hot cycle.
			syncStream.CmdDop.dirty = true;
		}//HotCycle

		//----------------------------------------------
		public override void SetVolume(int volume)
		{
			// Without a system audio device, host audio is closed and the volume goes to the
			// device itself.
			if (CMedDevices.AudioDevice == null)
			{
				if (AudioDoppler.IsOpen)
				{
					AudioDoppler.Close();
				}
				SetVolumeDevice(volume);
				return;
			}
			if (!AudioDoppler.IsOpen && power != ePower.Standby)
			{
				AudioDoppler.Open(freqIQ);
			}
			if (AudioDoppler.IsOpen)
			{
				if (volume <= 0)
				{
					CMedDevices.AudioDevice.AudioEndpointVolume.Mute = true;
				}
				else
				{
					if (CMedDevices.AudioDevice.AudioEndpointVolume.Mute)
					{
						CMedDevices.AudioDevice.AudioEndpointVolume.Mute = false;
					}
					// Integer division maps volume to level: 60 gives -20, 100 gives 0, and 1
					// gives -49.
					CMedDevices.AudioDevice.AudioEndpointVolume.MasterVolumeLevel = (volume - 100) / 2;
				}
			}
			// While a system audio device exists, the device's own volume is forced to 0, but only
			// if it isn't 0 already.
			if (syncStream.CmdDop.volume != 0)
			{
				SetVolumeDevice(0);
			}
		}//SetVolume

		//-----------------------------------------------
		private void SetVolumeDevice(int volume)
		{
			// Stored as a byte. The command is flagged for sending only while Cmd is nonzero, so a
			// volume set while off waits for the next dirty command.
			syncStream.CmdDop.volume = (byte)volume;
			if ((byte)(syncStream.CmdDop.Cmd) != 0)
			{
				syncStream.CmdDop.dirty = true;
			}
		}//SetVolumeDevice

		//----------------------------------------------
		public override void DebugFilters( bool on)
		{
		    // Only the envelope post filter is toggled; the pre-FFT filters are not touched.
		    if( filter != null )
		        filter.FiltersOn = on;
		}//DebugFilters

	}//CModDoppler

}
