/*
 * Holds a dotted version number as an array of unsigned parts and turns it back into text. The
 * text holds either every part, or the parts trimmed and padded to fit a range of part counts.
 */
using System;
using System.Text;

namespace drabetia.share.utils
{
    [Serializable]
    public sealed class CVersion
    {
        private uint[] _version;

        public CVersion(int maxSubVersions, params uint[]? u)
        {
            // The array is made long enough for every given part. A negative count becomes 4 only
            // when u is null, since otherwise it was already raised to u.Length.
            if (u != null && maxSubVersions < u.Length)
                maxSubVersions = u.Length;
            if (maxSubVersions < 0)
                maxSubVersions = 4;
            _version = new uint[maxSubVersions];
            if (u == null)
                return;
            for (int i = 0; i < u.Length; i++)
                _version[i] = u[i];
        }
        public CVersion(string version) // "0.0.0.0"
        {
            string[] sVersion = version.Split('.');
            _version = new uint[sVersion.Length];
            for (int i = 0; i < sVersion.Length; i++)
                try
                {
                    _version[i] = uint.Parse(sVersion[i]);
                }
                catch
                {
                    // A part that is not a valid unsigned number becomes 0, so 1.x.3 is stored as
                    // 1, 0, 3.
                    _version[i] = 0;
                }
        }
        public uint SubVersion(int index)
        {
            if (_version == null || index >= _version.Length)
                return 0;
            return _version[index];

        }
        public int Length
        {
            get
            {
                if (_version == null)
                    return 0;
                return _version.Length;
            }
        }
        public override string ToString()
        {
            if (_version == null)
                return "";
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < _version.Length; i++)
            {
                if (sb.Length > 0)
                    sb.Append('.');
                sb.Append(_version[i]);
            }
            return sb.ToString();
        }
        public string ToStringMinMax(int minSubVersion, int maxSubVersion)
        {
            if (minSubVersion < 0)
                minSubVersion = 0;
            if (maxSubVersion < minSubVersion)
                maxSubVersion = minSubVersion;
            CVersion? vTmp;
            if (_version == null)
                vTmp = new CVersion(minSubVersion);
            else
                vTmp = this;

            while (maxSubVersion > minSubVersion && (maxSubVersion > vTmp.Length || vTmp.SubVersion(maxSubVersion - 1) == 0))
                maxSubVersion--;
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < maxSubVersion; i++)
            {
                if (sb.Length > 0)
                    sb.Append('.');
                sb.Append(vTmp.SubVersion(i));
            }
            return sb.ToString();
        }
    }
}
