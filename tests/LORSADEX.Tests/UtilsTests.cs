/*
 * Unit tests check the utils library's filter arithmetic and one failure path of its file
 * encryption. The FIR test checks that coefficients pair with delayed samples. The IIR test checks
 * that feedback coefficients pair with past outputs. The crypto test checks that encrypting a
 * missing path returns -1. The running-average tests check negative and fractional samples.
 */
using drabetia.share.utils;
using Xunit;

namespace LORSADEX.Tests
{
    public class UtilsTests
    {
        [Fact]
        public void FirOut_PairsEachCoefficientWithItsDelayedSample()
        {
            var fir = new CFilterFir<double>(new double[] { 1, 10, 100 });
            fir.In(1);
            fir.In(2);
            fir.In(3);
            // After inputs 1, 2, 3 the newest sample 3 meets coefficient 1 and the oldest sample 1
            // meets 100, giving 123.
            Assert.Equal(1 * 3 + 10 * 2 + 100 * 1, fir.Out(fir.firCoef, fir.x));
        }

        [Fact]
        public void IirIn_PairsEachFeedbackCoefficientWithItsDelayedOutput()
        {
            var iir = new CFilterIir();
            iir.SetCoef(new double[] { 1 }, new double[] { 0.5, 0.25 });
            Assert.Equal(1.0, iir.In(1));
            Assert.Equal(0.5 * 1, iir.In(0));
            // Feedback uses the last two outputs, 0.5 and 1: 0.5*0.5 + 0.25*1 = 0.5.
            Assert.Equal(0.5 * 0.5 + 0.25 * 1, iir.In(0));
        }

        [Fact]
        public void CryptoEncryptFile_MissingFileFailsAndCreatesNothing()
        {
            // A random name under the temp folder, so no file exists at this path.
            string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetRandomFileName());
            using var crypto = new CMyCrypto(CMyCrypto.eCryptoType.Rijndael, "pw");
            Assert.Equal(-1, crypto.EncryptFile(path));
            Assert.False(System.IO.File.Exists(path));
        }

        [Fact]
        public void RunningAverages_NegativeAndFloatSamplesWithoutBias()
        {
            var average = new CFilterAvgerageRunning(1, 2);
            var averageLong = new CFilterAvgerageRunning<long>(1, 2);
            var averageDouble = new CFilterAvgerageRunning<double>(1, 4);
            for (int i = 0; i < 4; i++)
            {
                average.In(0, -2);
                averageLong.In(0, -2);
                averageDouble.In(0, 1.0);
            }
            // Four equal samples of -2 must average to exactly -2.
            Assert.Equal(-2, average.Out(0, 0));
            Assert.Equal(-2, averageLong.Out(0, 0));
            Assert.Equal(1.0, averageDouble.Out(0, 0));
        }
    }
}
