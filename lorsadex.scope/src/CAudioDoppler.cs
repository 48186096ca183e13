/*
 * Streams incoming integer values to a WASAPI output as audio. Open reads the device's mix format
 * to choose the output rate, the sample width and the rate reduction, then builds a mono CAudio at
 * that format and starts playback. Each Write may drop the value; otherwise the value is filtered,
 * decimated and scaled, then pushed into the ring that the player drains.
 */
using System;
using System.Windows.Threading;
using drabetia.share.utils;
using NAudio.Wave;
using NAudio.CoreAudioApi;

namespace lorsadex.scope
{
    public class CAudioDoppler
    {
        public bool IsOpen
        {
            get { return (waveOut != null) && (audio != null); }
        }

        IWavePlayer waveOut;
        CAudio audio;
        int sampleRate;
        CFilterAudio FilterAudio;
        int decimationCount;
        int decimate;
        int dropRate;
        int dropCount;
        int dataShift;
        int bitSize;
        int byteSize;

        int dataSafeCount;

        public void Open(int sampleRate)
        {
            FilterAudio = new CFilterAudio();
            FilterAudio.InitFilter();

            decimationCount = 0;
            decimate = 1; // divisor of signal sample rate

            int sampleRateBase = sampleRate / decimate;

            dropRate = 0;
            dropCount = 0;

            dataShift = 8;
            bitSize = 32;
            byteSize = bitSize >> 3;

            if (CMedDevices.AudioDevice != null)
            {
                if (CMedDevices.AudioDevice.AudioClient != null)
                {
                    if (CMedDevices.AudioDevice.AudioClient.MixFormat != null)
                    {
                        switch (CMedDevices.AudioDevice.AudioClient.MixFormat.SampleRate)
                        {
                            case 8000:
                            case 16000:
                                // With an 8000 Hz device and an input rate of 48000, decimate is
                                // 6, so one value in six is streamed.
                                decimate = sampleRate / CMedDevices.AudioDevice.AudioClient.MixFormat.SampleRate;
                                sampleRateBase = CMedDevices.AudioDevice.AudioClient.MixFormat.SampleRate;
                                break;
                            case 44100:
                                sampleRateBase = CMedDevices.AudioDevice.AudioClient.MixFormat.SampleRate;
                                // For 44.1 kHz output Write skips one value after every 12 kept,
                                // so 48000 per second becomes about 44308.
                                dropRate = 12;
                                break;
                        }
                        if (CMedDevices.AudioDevice.AudioClient.MixFormat.BitsPerSample <= 16)
                        {
                            bitSize = 16;
                            byteSize = bitSize / 8;
                        }
                    }
                }
            }

            this.sampleRate = sampleRate / decimate;

            drabetia.share.utils.CLogger.Log.Info(string.Format("Opening audio, sampleRate: {0}", sampleRateBase));
            drabetia.share.utils.CLogger.Log.Info(string.Format("Opening audio, bitSize: {0}", bitSize));

            audio = new CAudio();
            audio.SetWaveFormat(sampleRateBase, bitSize, 1);

            try
            {
                if (CMedDevices.AudioDevice == null)
                {
                    // With no device chosen, the default endpoint opens in exclusive mode; both
                    // paths request 25 ms latency.
                    waveOut = new WasapiOut(AudioClientShareMode.Exclusive, false, 25);
                }
                else
                {
                    waveOut = new WasapiOut(CMedDevices.AudioDevice, AudioClientShareMode.Shared, false, 25);
                }
                waveOut.Init(audio);
                waveOut.Play();
            }
            catch (Exception e)
            {
                drabetia.share.utils.CLogger.Log.Error(e);
            }

        }

        public void Close()
        {
            // The CAudio ring is kept, but IsOpen turns false, so Write ignores data.
            if (waveOut != null)
            {
                waveOut.Stop();
                waveOut.Dispose();
                waveOut = null;
            }
        }

        public void SetVolume(int volume)
        {
        }

        void StreamChannel(int chan, int data)
        {
            // chan is unused; if the ring is full, Write returns 0 and the value is lost.
            audio.Write(data, byteSize);
        }
        void StreamChannelWithFilter(int chan, int data)
        {
            FilterAudio.In(chan, data);
            data = FilterAudio.Out(chan, data);

            // Starts at 0, so the first value passes; each pass resets the counter, and the next
            // decimate-1 values return here.
            if (--decimationCount > 0)
                return;
            decimationCount = decimate;

            // 32-bit output shifts left by 8 and 16-bit output shifts right by 8: 0x1234 becomes
            // 0x123400 or 0x12.
            if (dataShift > 0)
            {
                if (byteSize > 3)
                    data <<= dataShift;
                else
                    data >>= dataShift;
            }

            StreamChannel(chan, data);
        }

        public void Write(int data)
        {
            if (IsOpen)
            {
                if (dropRate > 0)
                {
                    // Once dropCount reaches dropRate, the next value is skipped and the count
                    // starts over.
                    if (dropCount >= dropRate)
                    {
                        dropCount -= dropRate;
                        return;
                    }
                    dropCount++;
                }
                StreamChannelWithFilter(0, data);
                // A two-channel format gets the channel-1 test tone written right after each
                // value.
                if (audio.WaveFormat.Channels == 2)
                {
                    data = audio.ReadSine(1);
                    StreamChannel(0, data);
                }
            }
        }
    }
}
