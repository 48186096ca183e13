/*
 * Turns Nonin frames into samples on two PPG waves and keeps a two-stage decimating FIR filter and
 * per-channel DC filters set up beside them. CModPPG takes the synced frame stream at
 * construction. It creates and registers two waves, builds a frequency counter from the first
 * wave's sample rate, creates a CFilterPleth and one CFilterDC per wave, and publishes itself in
 * the static NoninPPG. Each ProcessFrame call reads bytes 1 and 2 of the current frame, recentres
 * them around zero and enqueues the same value on both waves.
 */
using NAudio;
using System;
using lorsadex.data.scope.wave;

namespace lorsadex.scope.devices.nonin
{
    #region CFilterPleth
    /// <summary>
    /// Two cascaded FIR stages per channel, driven by one decimation countdown. InitFilter must run
    /// before In or Out, since both index the arrays it creates.
    /// </summary>
    internal class CFilterPleth
    {
        /// <summary>
        /// Countdown shared by every channel. Starting at 0 makes the very first In call fire at
        /// once, after which it reloads to 11.
        /// </summary>
        int decimation = 0;

        /// <summary>
        /// First-stage filters, indexed by channel 0 or 1; each sees every input sample of its
        /// channel.
        /// </summary>
        drabetia.share.utils.CFilterFir<double>[] filterPass1;
        /// <summary>
        /// Second-stage filters, indexed by channel; each is fed only on calls where the countdown
        /// fires.
        /// </summary>
        drabetia.share.utils.CFilterFir<double>[] filterPass2;

        // Called when Connected to nonin
        internal void InitFilter()
        {
            // Two filters per stage give channels 0 and 1 their own history. A chan outside 0..1
            // makes In and Out throw IndexOutOfRangeException.
            filterPass1 = new drabetia.share.utils.CFilterFir<double>[2];
            filterPass1[0] = new drabetia.share.utils.CFilterFir<double>(FIRCoefPass1);
            filterPass1[1] = new drabetia.share.utils.CFilterFir<double>(FIRCoefPass1);
            filterPass2 = new drabetia.share.utils.CFilterFir<double>[2];
            filterPass2[0] = new drabetia.share.utils.CFilterFir<double>(FIRCoefPass2);
            filterPass2[1] = new drabetia.share.utils.CFilterFir<double>(FIRCoefPass2);
        }

        /// <summary>
        /// First-stage coefficients; the values mirror around the central largest tap. Field
        /// initializers run before any constructor body, so the array exists when InitFilter reads
        /// it.
        /// </summary>
        readonly double[] FIRCoefPass1 = new double[]
        {
            6.71826285540897E-06,
            6.63802761049081E-06,
            6.20006867759409E-06,
            5.35312506411636E-06,
            4.0570719695648E-06,
            2.28741768152343E-06,
            3.989765442607E-08,
            -2.6650642919606E-06,
            -5.77829967372293E-06,
            -9.21855224537746E-06,
            -1.287018387097778E-05,
            -1.658228040833746E-05,
            -2.016950831428468E-05,
            -2.341505333869768E-05,
            -2.607593122524448E-05,
            -2.789089410486415E-05,
            -2.859106330539015E-05,
            -2.791329853726143E-05,
            -2.561616499788778E-05,
            -2.149818538605205E-05,
            -1.541786624480835E-05,
            -7.31477239907318E-06,
            2.76930367236486E-06,
            1.467026012503519E-05,
            2.808409550452883E-05,
            4.255341428716349E-05,
            5.745979825010297E-05,
            7.202392940469279E-05,
            8.531539989928383E-05,
            9.627411189404368E-05,
            0.00010374504053698526,
            0.0001065278919096208,
            0.00010344282378863468,
            9.341290234676006E-05,
            7.556333915356174E-05,
            4.933679230373694E-05,
            1.462313209775715E-05,
            -2.809891820645929E-05,
            -7.761192787359663E-05,
            -0.000131806472205194,
            -0.00018753032307154596,
            -0.00024044710874954637,
            -0.00028491241640659753,
            -0.0003138761243532106,
            -0.00031882032779840706,
            -0.0002897424888164949,
            -0.00021519332644912554,
            -8.237839799811395E-05,
            0.0001226687529316559,
            0.00041483564054897807,
            0.0008095980569158535,
            0.001322604276495759,
            0.001969178461395058,
            0.002763749425299274,
            0.0037192153059556355,
            0.00484625941478499,
            0.006152637413358043,
            0.007642460803357155,
            0.009315506261262301,
            0.011166584314921086,
            0.013185003927025998,
            0.015354171376156618,
            0.017651362051832327,
            0.02004770204954136,
            0.02250839242825395,
            0.02499320238189438,
            0.027457248152222318,
            0.02985206214933057,
            0.03212694146269877,
            0.034230546941108025,
            0.03611270373721324,
            0.037726332413637244,
            0.03902941757935591,
            0.039986900353702254,
            0.04057236449370225,
            0.040769378437368206,
            0.04057236449370225,
            0.039986900353702254,
            0.03902941757935591,
            0.037726332413637244,
            0.03611270373721324,
            0.034230546941108025,
            0.03212694146269877,
            0.02985206214933057,
            0.027457248152222318,
            0.02499320238189438,
            0.02250839242825395,
            0.02004770204954136,
            0.017651362051832327,
            0.015354171376156618,
            0.013185003927025998,
            0.011166584314921086,
            0.009315506261262301,
            0.007642460803357155,
            0.006152637413358043,
            0.00484625941478499,
            0.0037192153059556355,
            0.002763749425299274,
            0.001969178461395058,
            0.001322604276495759,
            0.0008095980569158535,
            0.00041483564054897807,
            0.0001226687529316559,
            -8.237839799811395E-05,
            -0.00021519332644912554,
            -0.0002897424888164949,
            -0.00031882032779840706,
            -0.0003138761243532106,
            -0.00028491241640659753,
            -0.00024044710874954637,
            -0.00018753032307154596,
            -0.000131806472205194,
            -7.761192787359663E-05,
            -2.809891820645929E-05,
            1.462313209775715E-05,
            4.933679230373694E-05,
            7.556333915356174E-05,
            9.341290234676006E-05,
            0.00010344282378863468,
            0.0001065278919096208,
            0.00010374504053698526,
            9.627411189404368E-05,
            8.531539989928383E-05,
            7.202392940469279E-05,
            5.745979825010297E-05,
            4.255341428716349E-05,
            2.808409550452883E-05,
            1.467026012503519E-05,
            2.76930367236486E-06,
            -7.31477239907318E-06,
            -1.541786624480835E-05,
            -2.149818538605205E-05,
            -2.561616499788778E-05,
            -2.791329853726143E-05,
            -2.859106330539015E-05,
            -2.789089410486415E-05,
            -2.607593122524448E-05,
            -2.341505333869768E-05,
            -2.016950831428468E-05,
            -1.658228040833746E-05,
            -1.287018387097778E-05,
            -9.21855224537746E-06,
            -5.77829967372293E-06,
            -2.6650642919606E-06,
            3.989765442607E-08,
            2.28741768152343E-06,
            4.0570719695648E-06,
            5.35312506411636E-06,
            6.20006867759409E-06,
            6.63802761049081E-06,
            6.71826285540897E-06
        };
        /// <summary>
        /// Second-stage coefficients, likewise mirrored about their largest central tap and shared
        /// by both channels' second-stage filters.
        /// </summary>
        readonly double[] FIRCoefPass2 = new double[]
        {
            7.8580113105469E-07,
            -1.28635776409349E-06,
            -3.70250202008098E-06,
            -6.41659913643194E-06,
            -9.35931209492692E-06,
            -1.243671831164889E-05,
            -1.552997015545972E-05,
            -1.849610537751447E-05,
            -2.117020283843717E-05,
            -2.336905395064636E-05,
            -2.489648195237687E-05,
            -2.555038853879525E-05,
            -2.513153994866489E-05,
            -2.345402236792204E-05,
            -2.035720012419553E-05,
            -1.571890104479455E-05,
            -9.46943375948314E-06,
            -1.60591480739304E-06,
            7.79374677940447E-06,
            1.855798823155146E-05,
            3.041075683030966E-05,
            4.296370702397032E-05,
            5.571252414678444E-05,
            6.803852350404083E-05,
            7.921669151243309E-05,
            8.843130788710601E-05,
            9.480020689113709E-05,
            9.740859452723156E-05,
            9.535313159170449E-05,
            8.779671574769416E-05,
            7.403404733530376E-05,
            5.356764433379912E-05,
            2.619348554158382E-05,
            -7.90508503343542E-06,
            -4.805715426232157E-05,
            -9.300032626644818E-05,
            -0.00014077633112553865,
            -0.00018863002091937413,
            -0.00023291621438898953,
            -0.0002690193803276618,
            -0.0002912915774765347,
            -0.00029301435954461107,
            -0.0002663904714510415,
            -0.00020257107093366746,
            -9.172387427176055E-05,
            7.685298411858948E-05,
            0.0003145674953687639,
            0.0006333180615079825,
            0.0010452244027113864,
            0.001562305823133068,
            0.0021961097227208306,
            0.002957295650681366,
            0.0038551828075589754,
            0.0048972716435049055,
            0.006088752976801587,
            0.007432020755843878,
            0.008926207077372026,
            0.010566760204433066,
            0.012345087935531882,
            0.014248289587612095,
            0.016258999890716653,
            0.01835536707402362,
            0.020511185184054606,
            0.022696197068890277,
            0.0248765793716448,
            0.02701561423233105,
            0.029074544191445305,
            0.031013597093850535,
            0.03279315678450382,
            0.03437504337781972,
            0.03572385435093839,
            0.03680830536675101,
            0.0376024986044884,
            0.03808703801516283,
            0.03824990792331554,
            0.03808703801516283,
            0.0376024986044884,
            0.03680830536675101,
            0.03572385435093839,
            0.03437504337781972,
            0.03279315678450382,
            0.031013597093850535,
            0.029074544191445305,
            0.02701561423233105,
            0.0248765793716448,
            0.022696197068890277,
            0.020511185184054606,
            0.01835536707402362,
            0.016258999890716653,
            0.014248289587612095,
            0.012345087935531882,
            0.010566760204433066,
            0.008926207077372026,
            0.007432020755843878,
            0.006088752976801587,
            0.0048972716435049055,
            0.0038551828075589754,
            0.002957295650681366,
            0.0021961097227208306,
            0.001562305823133068,
            0.0010452244027113864,
            0.0006333180615079825,
            0.0003145674953687639,
            7.685298411858948E-05,
            -9.172387427176055E-05,
            -0.00020257107093366746,
            -0.0002663904714510415,
            -0.00029301435954461107,
            -0.0002912915774765347,
            -0.0002690193803276618,
            -0.00023291621438898953,
            -0.00018863002091937413,
            -0.00014077633112553865,
            -9.300032626644818E-05,
            -4.805715426232157E-05,
            -7.90508503343542E-06,
            2.619348554158382E-05,
            5.356764433379912E-05,
            7.403404733530376E-05,
            8.779671574769416E-05,
            9.535313159170449E-05,
            9.740859452723156E-05,
            9.480020689113709E-05,
            8.843130788710601E-05,
            7.921669151243309E-05,
            6.803852350404083E-05,
            5.571252414678444E-05,
            4.296370702397032E-05,
            3.041075683030966E-05,
            1.855798823155146E-05,
            7.79374677940447E-06,
            -1.60591480739304E-06,
            -9.46943375948314E-06,
            -1.571890104479455E-05,
            -2.035720012419553E-05,
            -2.345402236792204E-05,
            -2.513153994866489E-05,
            -2.555038853879525E-05,
            -2.489648195237687E-05,
            -2.336905395064636E-05,
            -2.117020283843717E-05,
            -1.849610537751447E-05,
            -1.552997015545972E-05,
            -1.243671831164889E-05,
            -9.35931209492692E-06,
            -6.41659913643194E-06,
            -3.70250202008098E-06,
            -1.28635776409349E-06,
            7.8580113105469E-07
        };


        /// <summary>
        /// Feeds one sample into the channel's first stage. Returns true only when this call also
        /// pushed a first-stage output into the second stage, telling the caller when to read Out.
        /// Trace from a fresh filter: call 1 takes decimation from 0 to -1, fires and reloads 11.
        /// Calls 2 to 11 count it down to 1 and return false. Call 12 reaches 0 and fires again, so
        /// after the first, one call in eleven returns true.
        /// </summary>
        internal bool In(int chan, double xIn)
        {
            filterPass1[chan].In(xIn);

            // FIR
            decimation--;
            // The countdown is not per channel, so calls on channel 0 and channel 1 advance the
            // same counter.
            if (decimation <= 0)
            {
                decimation = 11;
                // The first stage's output, computed from its own coefficients and history x,
                // becomes the second stage's next input. First-stage outputs are not computed on
                // calls that do not fire.
                filterPass2[chan].In(filterPass1[chan].Out(filterPass1[chan].firCoef, filterPass1[chan].x));
                return true;
            }
            // A countdown above 11 is pulled back to 1, so the next call decrements it to 0 and
            // fires.
            if(decimation > 11)
            {
                decimation = 1;     // Assert
            }
            return false;
        }

        /// <summary>
        /// Reads the channel's current second-stage output from its own coefficients and history.
        /// The cast to int truncates toward zero, so -2.7 becomes -2.
        /// </summary>
        internal int Out(int chan)
        {
            return (int)filterPass2[chan].Out(filterPass2[chan].firCoef, filterPass2[chan].x);
        }
    }
    #endregion

    /// <summary>
    /// Module for the Nonin PPG. The constructor needs the device's synced stream. ProcessFrame
    /// reads that stream's frameBuffer directly, so it must only be called while a complete synced
    /// frame is present.
    /// </summary>
    internal class CModPPG : CModulePPG
    {
        /// <summary>
        /// Source of the frame bytes that ProcessFrame decodes.
        /// </summary>
        CSyncStreamNonin syncStream;
        /// <summary>
        /// Two waves, index 0 and 1, matching the two channels of filter and filterDC.
        /// </summary>
        CWave[] _wave;
        CFilterPleth filter;
        /// <summary>
        /// One DC filter per wave, each initialised from that wave's SampleRate.
        /// </summary>
        CFilterDC[] filterDC;


        // Statics
        public static CModPPG NoninPPG;

        // Constructor
        public CModPPG(CMedDevice parentMedDevice, CSyncStreamNonin syncStream) : base(parentMedDevice)
        {
            this.syncStream = syncStream;
            _wave = new CWave[2];
            _wave[0] = new CWave(75M, -65536, 65536, eModality.PPG);
            _wave[1] = new CWave(75M, -65536, 65536, eModality.PPG);
            // Each wave's buffer is sized from the parent device's WaveBufSizeSeconds.
            _wave[0].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[1].Init(parentMedDevice.WaveBufSizeSeconds);
            _wave[0].Scale = 0.25;
            _wave[1].Scale = 0.25;
            // ScaleADC differs per wave, 32 for the first and 64 for the second.
            _wave[0].ScaleADC = 32.0;
            _wave[1].ScaleADC = 64.0;
            // These assignments replace the 0.25 set above, so both waves keep a Scale of 1.
            _wave[0].Scale = 1;
            _wave[1].Scale = 1;

            // Registers both waves with the base module.
            SetWaves(_wave);

            // Built from the first wave's SampleRate cast to int; ProcessFrame increments it once
            // per frame.
            FrequencyCounter = new drabetia.share.utils.CFrequencyCounter((int)_wave[0].SampleRate, true, "PPG");
            // The filters are built after the waves because InitFilterDC reads each wave's
            // SampleRate.
            InitFilter();
            InitFilterDC();

            // The static field holds the most recently constructed instance, so each new module
            // replaces the previous reference.
            NoninPPG = this;
        }

        /// <summary>
        /// Creates the CFilterPleth and its per-channel FIR stages.
        /// </summary>
        private void InitFilter()
        {
            filter = new CFilterPleth();
            filter.InitFilter();
        }

        private void InitFilterDC()
        {
            filterDC = new CFilterDC[2];
            for (int chan = 0; chan < filterDC.Length; chan++)
            {
                filterDC[chan] = new CFilterDC();
                // Each DC filter is initialised with its own wave's SampleRate cast to int.
                filterDC[chan].InitFilter(0, (int)_wave[chan].SampleRate, 64000);
            }
        }

        /// <summary>
        /// Converts the current frame into one sample on each wave and always returns 0. Bytes 1
        /// and 2 form a big-endian unsigned 16-bit value in 0..65535. Subtracting 0x8000 maps it to
        /// -32768..32767. Example: bytes 0x80 and 0x10 give 32784, and minus 32768 that is 16.
        /// </summary>
        public int ProcessFrame()
        {
            int xIn;
            int chan = 0;

            // Counted before decoding, so every processed frame registers with the frequency
            // counter.
            FrequencyCounter.IncSampleCount();

            // High Byte + Low Byte
            xIn = syncStream.frameBuffer[1] * 256 + syncStream.frameBuffer[2];

            xIn -= 0x8000;     // shift to baseline

            // chan is fixed at 0, so this writes the first wave; the next line sends the identical
            // value to the second wave.
            _wave[chan].Enqueue(xIn);

            // Second channel; baseline
            _wave[1].Enqueue(xIn);

            return 0;
        }

        // Override
        public override void Power(lorsadex.data.scope.wave.ePower power)
        {
            // Forwards the power state to CModulePPG unchanged.
            base.Power(power);
        }
    }
}
