using System.Security.Cryptography;
using System.Text;

namespace drabetia.share.utils
{
  /// <summary>
  /// Text to bytes and DPAPI protection with local machine scope, so protected bytes can only be
  /// read back on the computer that wrote them.
  /// </summary>
  public static class CSecurity
  {
    public static byte[] GetBytes(string value)
    {
      return Encoding.UTF8.GetBytes(value);
    }

    public static string GetString(byte[] value)
    {
      return Encoding.UTF8.GetString(value);
    }

    public static byte[] Protect_LocalMachine(byte[] data)
    {
      return ProtectedData.Protect(data, null, DataProtectionScope.LocalMachine);
    }

    /// <summary>
    /// Nothing stored yet (null or empty) reads back as empty.
    /// </summary>
    public static byte[] Unprotect_LocalMachine(byte[] data)
    {
      if (data == null || data.Length == 0)
        return new byte[0];
      return ProtectedData.Unprotect(data, null, DataProtectionScope.LocalMachine);
    }
  }
}
