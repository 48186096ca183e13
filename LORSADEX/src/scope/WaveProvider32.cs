using NAudio.Wave;
using NAudio.CoreAudioApi;

namespace lorsadex.scope
{
    /// <summary>
    /// Base class from which classes using a 32 bit wave format may be derived.
    /// </summary>
    public abstract class WaveProvider32 : IWaveProvider
    {
        private WaveFormat waveFormat;
        private WaveBuffer waveBuffer;

        /// <summary>
        /// Creates a new instance with a 48 kHz sample rate, 32-bit samples, single channel.
        /// </summary>
        public WaveProvider32() : this(48000, 32, 1)
        {
        }

        /// <summary>
        /// Creates a new instance with a specific sample rate, bitsize and channel count.
        /// </summary>
        /// <param name="sampleRate">Sample Rate</param>
        /// <param name="bits">Bits in range 25 to 32</param>
        /// <param name="channels">Number of channels</param>
        public WaveProvider32(int sampleRate, int bits, int channels)
        {
            // The default constructor passes 48000 Hz, 32 bits and 1 channel, which gives a
            // BlockAlign of 32 / 8 * 1 = 4 bytes per frame.
            SetWaveFormat(sampleRate, bits, channels);
        }

        /// <summary>
        /// Set the wave format for this instance by specifying the sample 
        /// rate, bit size and channel count. 
        /// </summary>
        /// <param name="sampleRate">Sample Rate</param>
        /// <param name="bits">Bits in range 25 to 32</param>
        /// <param name="channels">Number of channels</param>
        protected void SetWaveFormat(int sampleRate, int bits, int channels)
        {
            // AmplitudeFullScale below keeps bits - 1 magnitude bits. With 32 bits it is
            // 0xFFFFFFFF >> 1 = 2147483647; with 25 bits it is >> 8 = 16777215.
            waveFormat = new WaveFormat(sampleRate, bits, channels);
            // Full scale is 2^31 with one bit for the sign. For lower bit sizes, the non-significant bits are set to zero
            this.AmplitudeFullScale = uint.MaxValue >> (1 + 32 - bits);
        }

        /// <summary>
        /// Plotting scale = 2^31 (full scale of a 32 bit two's complement signed integer including sign bit)
        /// </summary>
        public uint AmplitudeFullScale { get; set; }

        /// <summary>
        /// Implement <see cref="IWaveProvider.Read"/>.
        /// The buffer is bound to a <see cref="WaveBuffer"/> and passed to <see cref="ReadBuffer(byte[], int, int)"/>, 
        /// which derived classes must implement.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            // The WaveBuffer is made on the first read and rebound to each later caller's array,
            // so one instance is reused instead of allocated per call.
            if (waveBuffer == null)
            {
                waveBuffer = new WaveBuffer(buffer);
            }
            else
            {
                waveBuffer.BindTo(buffer);
            }
            int sampleCount = count / waveFormat.BlockAlign;
            // The byte offset becomes a sample index. With BlockAlign 4, byte offset 8 becomes 2.
            return ReadBuffer(waveBuffer.ByteBuffer, offset / waveFormat.BlockAlign, sampleCount) * waveFormat.BlockAlign;
        }

        /// <summary>
        /// Gets the WaveFormat of this Provider.
        /// </summary>
        public WaveFormat WaveFormat
        {
            get { return waveFormat; }
        }

        /// <summary>
        /// When implemented in a derived class, fills the buffer with 'n' samples.
        /// Make sure there is enough memory to account for at least 'n' * 'Format.BlockAlign' bytes are available 
        /// in the 'buffer' array at the given 'offset'.  
        /// </summary>
        /// <param name="buffer">buffer to fill with samples</param>
        /// <param name="offset">start at this offset / block alignment</param>
        /// <param name="sampleCount">number of samples to fill count / block alignment</param>
        public abstract int ReadBuffer(byte[] buffer, int offset, int sampleCount);

        /// <summary>
        /// Initialises the WASAPI MMDevice(s) available in the MMDeviceEnumerator's DataFlow.Render category.
        /// </summary>
        /// <returns>A MMDeviceCollection if successful, else null</returns>
        public static MMDeviceCollection InitialiseWasapiControls()
        {
            // Only render endpoints in the Active state are listed. Disabled, unplugged or absent
            // outputs are left out, so the collection can be empty.
            MMDeviceEnumerator devs = new MMDeviceEnumerator();
            return devs.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active);
        }

    }
}
