/*
 * Feeds PCM audio to an NAudio player from a byte ring buffer. WaveProvider32 holds the format and
 * routes NAudio's Read calls to the abstract ReadBuffer. CAudio fills the ring one sample at a
 * time through its Write overloads and drains it in ReadBuffer when the player pulls data. head is
 * where the next byte is written and tail where the next byte is read, and the two are equal when
 * the ring is empty. CAudio.SetWaveFormat must run before any reading or writing, because it
 * allocates the ring.
 */
using System;
using NAudio.Wave;
using NAudio.CoreAudioApi;

namespace lorsadex.scope
{
    public abstract class WaveProvider32 : IWaveProvider
    {
        private WaveFormat waveFormat;
        private WaveBuffer waveBuffer;

        public abstract int ReadBuffer(byte[] buffer, int offset, int sampleCount);

        #region IWaveProvider Members

        public WaveProvider32() : this(48000, 32, 1)
        {
        }

        public WaveProvider32(int sampleRate, int bits, int channels)
        {
            SetWaveFormat(sampleRate, bits, channels);
        }

        protected void SetWaveFormat(int sampleRate, int bits, int channels)
        {
            this.waveFormat = new WaveFormat(sampleRate, bits, channels);
            // Shift binds looser than the arithmetic, so this is MaxValue >> (33 - bits): 32 bits
            // gives 0x7FFFFFFF, 16 gives 32767 and 8 gives 127.
            this.AmplitudeFullScale = UInt32.MaxValue >> 32 + 1 - bits;
        }

        public uint AmplitudeFullScale { get; set; }

        /// <summary>
        /// fill the specified buffer with samples
        /// </summary>
        /// <param name="buffer">the buffer to fill with samples</param>
        /// <param name="offset">offset into the buffer</param>
        /// <param name="count">the number of bytes to read</param>
        /// <returns>the number of bytes written to the buffer</returns>
        public int Read(byte[] buffer, int offset, int count)
        {
            // The WaveBuffer is made on the first call and rebound to the player's buffer on every
            // later call; ReadBuffer fills its byte view and its result is returned.
            if (waveBuffer == null)
            {
                waveBuffer = new WaveBuffer(buffer);
            }
            else
            {
                waveBuffer.BindTo(buffer);
            }

            int samplesRequired = count / waveFormat.BlockAlign;

            return ReadBuffer(waveBuffer.ByteBuffer, offset / waveFormat.BlockAlign, count);

        }

        public WaveFormat WaveFormat
        {
            get { return waveFormat; }
        }

        /// <summary>
        /// Enumerates the active render audio endpoints.
        /// </summary>
        public static MMDeviceCollection InitialiseWasapiControls()
        {
            var devices_wasapi = new MMDeviceEnumerator();
            return devices_wasapi.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
        }
        #endregion

    }

    /// <summary>
    /// Sine Wave Provider
    /// </summary>
    public class CAudio : WaveProvider32
    {
        int[] sampleTestTone;
        float[] _FrequencyTestTone;

        /// <summary>
        /// Null until SetWaveFormat runs, so the counting and Write methods depend on that call.
        /// </summary>
        public byte[] buffer;
        public int head, tail;

        public CAudio()
        {
            buffer = null;
            head = 0;
            tail = 0;
        }

        /// <summary>
        /// This hides the base method and does not override it, so the base constructors never
        /// reach it; call it on a CAudio reference.
        /// </summary>
        public void SetWaveFormat(int sampleRate, int bits, int channels)
        {
            base.SetWaveFormat(sampleRate, bits, channels);
            _FrequencyTestTone = new float[channels];
            if (channels > 0) _FrequencyTestTone[0] = 220.0f;
            if (channels > 1) _FrequencyTestTone[1] = 880.0f;
            Amplitude = 0.5f * (float)AmplitudeFullScale;
            sampleTestTone = new int[channels];
            for (int c = 0; c < sampleTestTone.Length; c++) sampleTestTone[c] = 0;
            // At 48000 Hz, 32 bits and 1 channel this is 48000*32/8/20 = 9600 bytes, a twentieth
            // of a second.
            buffer = new byte[WaveFormat.SampleRate * bits * channels / 8 / 20]; // about 50ms delay
            head = 0;
            tail = 0;
        }
        
        public float FrequencyTestTone(int chan)
        {
            return _FrequencyTestTone[chan];
        }
        public void FrequencyTestTone(int chan, float freq)
        {
            _FrequencyTestTone[chan] = freq;
        }

        public float Amplitude { get; set; }

        /// <summary>
        /// Wraps past the end: with a 100-byte ring, head 10 and tail 90 gives 10 + (100 - 90) =
        /// 20.
        /// </summary>
        public int BufferCount(int head, int tail)
        {
            int c;
            if (head >= tail)
            {
                c = head - tail;
            }
            else
            {
                c = head + (buffer.Length - tail);
            }
            return c;
        }
        public int BufferCount()
        {
            return BufferCount(head, tail);
        }
        public int BufferAvailable()
        {
            return buffer.Length - BufferCount(head, tail);
        }

        public override int ReadBuffer(byte[] buffer, int offset, int sampleCount)
        {
            int count = 0;
            // Bytes are taken only when the whole request is buffered; otherwise none are consumed
            // and the whole request is padded.
            if (BufferCount() >= sampleCount)
            {
                // copy intermediate buffer to the output
                int headl, taill;
                headl = head;
                taill = tail;
                for (int n = 0; n < sampleCount; n++)
                {
                    if (headl == taill) break;
                    count++;
                    int sample = (int)this.buffer[taill];
                    buffer[n + offset] = (byte)sample;
                    taill++;
                    if (taill >= this.buffer.Length) taill = 0;
                }
                tail = taill;
            }
            if (count < sampleCount)
            {
                // pad if buffer low
                for (int n = count; n < sampleCount; n++) buffer[n + offset] = (byte)this.AmplitudeFullScale;
            }
            // Reports the full request as filled, so the player keeps pulling instead of seeing
            // end of stream.
            return sampleCount;
        }

        public int ReadSine(int chan)
        {
            int sampleRate = WaveFormat.SampleRate;

            int n = sampleTestTone[chan];
            double v = Amplitude * (Math.Sin(2 * Math.PI * n * FrequencyTestTone(chan) / sampleRate));
            n++;
            // The index wraps after one second; for whole-number frequencies such as the 220 and
            // 880 Hz defaults the phase matches there, so the tone stays continuous.
            if (n >= sampleRate) n = 0;
            sampleTestTone[chan] = n;
            return (int)v;
        }

        public int Write(float[] buffer, int offset, int sampleCount)
        {
            return 0;
        }

        /// <summary>
        /// Advances the caller's index, not the shared head.
        /// </summary>
        private void WriteByte(byte sample, ref int head)
        {
            buffer[head] = sample;
            head++;
            if (head >= buffer.Length) head = 0;
        }
        public int Write(int sample, int numBytes)
        {
            // Two bytes of slack keep head from reaching tail, so a full ring never looks empty.
            // Returns 0 when there is no room or the width is not 1, 2 or 4, and returns 1 when
            // the sample is stored.
            if (BufferAvailable() < numBytes + 2) return 0;
            int headl, taill;
            headl = head;
            taill = tail;
            byte[] bytes;
            switch (numBytes)
            {
                case 1:
                    uint x;
                    // The offset moves signed 8-bit values into the unsigned range: 0 becomes 127,
                    // and -1 wraps to 126.
                    x = (uint)sample + AmplitudeFullScale;
                    WriteByte((byte)x, ref headl);
                    bytes = null;
                    break;
                case 2:                    
                    bytes = BitConverter.GetBytes((short)sample);
                    break;
                case 4:
                    bytes = BitConverter.GetBytes(sample);
                    break;
                default:
                    return 0;
            }
            if (bytes != null)
            {
                foreach (byte sample2 in bytes)
                {
                    WriteByte(sample2, ref headl);
                }
            }
            // head is published only after all of the sample's bytes are written.
            head = headl;
            return 1;
        }
        public int Write(sbyte sample)
        {
            return Write((int)sample, 1);
        }
        public int Write(short sample)
        {
            return Write((int)sample, 2);
        }
        public int Write(int sample)
        {
            return Write(sample, 4);
        }
    }
}
