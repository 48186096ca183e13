/*
 * Builds file names from a path, a base, an optional yyMMdd- date stamp, a counter and an
 * extension, and returns the first such name that does not exist yet. The counter lives in the
 * instance and advances on every candidate. It wraps at MaxSeed and restarts at zero when the day
 * of the year changes. CreateTempFileName claims a name by creating the file with CreateNew and
 * retries when that fails.
 */
using System;
using System.IO;

namespace drabetia.share.utils
{
    public class CMyTempFile
    {

        public CMyTempFile()
        {
            SeedFormat = etSeedFormat.None;
            // Setting Seed also stores the current day of the year, which is later compared to
            // detect a day change.
            Seed = 0;
            UseDate = true;
            MaxSeed = uint.MaxValue;
        }

        private uint uSeed;
        private bool bUseDate;
        private uint uMaxSeed;
        private etSeedFormat eSeedFormat;
        private uint uMaxSeedOrder;
        private string sSeedFormatDescriptor;
        private int OldDayOfYear;

        public uint Seed
        {
            get
            {
                return uSeed;
            }

            set
            {
                uSeed = value;
                OldDayOfYear = DateTime.Now.DayOfYear;
            }
        }

        public bool UseDate
        {
            get
            {
                return bUseDate;
            }

            set
            {
                bUseDate = value;
            }
        }

        public uint MaxSeed
        {
            get
            {
                return uMaxSeed;
            }

            set
            {
                uMaxSeed = value;
                SetSeedFormatDescriptor();
            }
        }

        public etSeedFormat SeedFormat
        {
            get
            {
                return eSeedFormat;
            }

            set
            {
                eSeedFormat = value;
                SetSeedFormatDescriptor();
            }
        }

        private void SetSeedFormatDescriptor()
        {
            // Dec has no case of its own, so like None it prints the counter without padding.
            switch (eSeedFormat)
            {
                case etSeedFormat.Hex:
                    sSeedFormatDescriptor = "X";
                    break;

                case etSeedFormat.DecZ:
                    // Gives the digit count of MaxSeed in base 10. For MaxSeed 500, Log gives
                    // 2.69, which truncates to 2, plus 1 gives d3, so seed 7 prints as 007.
                    uMaxSeedOrder = ((uint)Math.Log(uMaxSeed, 10)) + 1;
                    sSeedFormatDescriptor = $"d{uMaxSeedOrder}";
                    break;

                case etSeedFormat.HexZ:
                    uMaxSeedOrder = ((uint)Math.Log(uMaxSeed, 16)) + 1;
                    sSeedFormatDescriptor = $"X{uMaxSeedOrder}";
                    break;

                case etSeedFormat.None:
                default:
                    sSeedFormatDescriptor = "d";
                    break;
            }
        }

        public string GetTempFileName(string sPath, string sBase, string sExt)
        {
            string sFullName = Path.Combine(sPath, sBase);
            if (bUseDate)
            {
                DateTime Now = DateTime.Now;

                // Assigning Seed here resets the counter and stores the new day, so numbering
                // restarts once per day.
                if (Now.DayOfYear != OldDayOfYear)
                    Seed = 0;
                sFullName += Now.ToString("yyMMdd-");
            }
            if (!sExt.StartsWith("."))
                sExt = "." + sExt;

            // Tries at most MaxSeed candidates, so each counter value is checked once. A counter
            // at or past MaxSeed wraps to 0 before it is formatted.
            for (uint i = 0; i < uMaxSeed; i++)
            {
                if (uSeed >= uMaxSeed)
                {
                    uSeed = 0;
                }
                string sseed = Seed.ToString(sSeedFormatDescriptor);
                uSeed++;
                string sFilename = sFullName + sseed + sExt;
                if (!File.Exists(sFilename))
                {
                    return sFilename;
                }
            }
            // Reached when every candidate exists or MaxSeed is 0.
            return "";
        }
        public string? CreateTempFileName(string sPath, string sBase, string sExt)
        {

            for (uint i = 0; i < 10; i++)
            {
                string name = GetTempFileName(sPath, sBase, sExt);
                try
                {
                    // CreateNew throws if the file already exists, for instance when another
                    // process took the name after the existence check, and the catch then moves on
                    // to the next counter value. An empty name from GetTempFileName also throws
                    // here.
                    System.IO.FileStream oFileStream = new System.IO.FileStream(name, System.IO.FileMode.CreateNew);
                    oFileStream.Close();
                    if (System.IO.File.Exists(name))
                        return name;
                }
                catch
                {
                }
            }
            return null;
        }

        public enum etSeedFormat { None, Dec, Hex, DecZ, HexZ }


    }
}
