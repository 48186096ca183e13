/*
 * Doppler module contract: the current frequency band, volume, host audio, and spectral analysis
 * parameters such as FFT size, bins, zoom, noise floor and filter.
 */
namespace lorsadex.scope
{
    /// <summary>
    /// NotDefined is zero, so it is the default for an unset value.
    /// </summary>
    public enum eDopplerFreq
    {
        NotDefined = 0,
        Lo,
        Hi
    }
    public interface IModDoppler : IModule
    {
        eDopplerFreq Freq { get;}

        void SetVolume(int volume);
        bool HostAudioOn { get; set; }
        string DopRomHi { get; set; }
        string DopRomLo { get; set; }
        int FreqIQ { get; set; }
        int SizeFFT { get; set; }
        int SizeSpectralBins { get; set; }
        bool IsSpectralCompressed { get; set; }
        int IdxZeroBin { get; set; }
        int ZoomSpectral { get; set; }
        bool SpectralIsOn { get; set; }
        bool SpectralReflectionsIsOn { get; set; }
        double SpectralSampleRate { get; }
        int SpectralNoiseFloor { get; set; }
        int SpectralIntensity { get; set; }
        int SpectralFilter { get; set; }

    }
}
