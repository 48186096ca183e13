/****************************************************************************
** File: CMyCrypto.cs
** Description: the class is the encapsule of .NET implemented encryption
                algorithms.
**              Crypt with symmetric key. basicly dependent on three variant:
**                  CKey, IV, CryptoMode.
**                  CKey: any unsigned bits.
**                  IV: array of bytes whose bits equal to CKey's block size.
**                      default equals to CKey's value.
**                  CryptoMode:
**                      Rijndael, TripleDES etc.
**                      NULL - none.
**              Crypt with asymmetric key. RSA is the only implementation with
**              two key:
**                  private exponent key( Base64 string).
**                  or
**                  public modulus key propriety ppk( Base64 string).
****************************************************************************/
using System;
using System.IO;
using System.Security.Cryptography;

namespace drabetia.share.utils
{
    public class CMyCrypto : IDisposable
    {
        /// <summary>
        /// release resource
        /// </summary>
        ~CMyCrypto()
        {
            Dispose(false);
        }

        /// <summary>
        /// see: <see cref="System.IDisposable.Dispose()"/>
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool isDisposed = false;

        /// <summary>
        /// see: <see cref="System.IDisposable.Dispose()"/>
        /// </summary>
        /// <param name="disposing">
        /// true: safe to free managed resources.
        /// false: required to free unmanaged resources.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (isDisposed)
                return;

            try
            {
                if (disposing)
                {
                    Dispose_ICTs();
                }
            }
            finally
            {
                isDisposed = true;
            }
        }
        #region internal resources
        private void Dispose_ICTs()
        {
            if (_ICT_encrypt != null)
            {
                _ICT_encrypt.Dispose();
                _ICT_encrypt = null;
            }
            if (_ICT_decryptRijndael != null)
            {
                _ICT_decryptRijndael.Dispose();
                _ICT_decryptRijndael = null;
            }
            if (_ICT_decryptTripleDES != null)
            {
                _ICT_decryptTripleDES.Dispose();
                _ICT_decryptTripleDES = null;
            }
        }
        #endregion //internal resources

        public enum eCryptoType
        {
            NULL,
            Rijndael,
            TripleDES,
            RSA,
        }

        private eCryptoType _cryptoType;

        private byte[] _passwordHashed = null;

        private string _ppk;

        private ICryptoTransform _ICT_encrypt;
        private ICryptoTransform _ICT_decryptRijndael;
        private ICryptoTransform _ICT_decryptTripleDES;

        /// <summary>
        /// Init and create a crypto instance.
        /// </summary>
        /// <param name="cryptoType">specified algorithm.</param>
        /// <param name="password">specified license.</param>
        public CMyCrypto(eCryptoType cryptoType, string password)
        {
            Init(cryptoType, password);
        }

        /// <summary>
        /// Init and create a crypto instance.
        /// </summary>
        /// <param name="cryptoType">specified algorithm.</param>
        /// <param name="passwordHashed">specified license.</param>
        public CMyCrypto(eCryptoType cryptoType, byte[] passwordHashed)
        {
            Init(cryptoType, passwordHashed);
        }

        /// <summary>
        /// get and set crypto type to the crypto instance.
        /// </summary>
        public eCryptoType cryptoType
        {
            get
            {
                return _cryptoType;
            }
            set
            {
                _cryptoType = value;

                Dispose_ICTs();
            }
        }

        /// <summary>
        /// get or set password in sha512 hashed form used by the crypto instance.
        /// </summary>
        public byte[] passwordHashed
        {
            get
            {
                return _passwordHashed;
            }
            set
            {
                _passwordHashed = value;

                Dispose_ICTs();
            }
        }

        /// <summary>
        /// return the encoded password in sha512 hashed form that is used by
        /// the crypto instance.
        /// </summary>
        /// <param name="password">password, UTF8 encoded if not null.</param>
        /// <returns>password</returns>
        public static byte[] hashPassword(string password)
        {
            if (password == null)
            {
                return null;
            }

            return CMyHash.HashString(CMyHash.eHashType.SHA512, password);
        }

        /// <summary>
        /// set password used by the crypto instance
        /// </summary>
        public string password
        {
            set
            {
                passwordHashed = hashPassword(value);
            }
        }

        /// <summary>
        /// sets or gets PublicPrivateKeys used by RSA crypto instance
        /// </summary>
        public string ppk
        {
            get
            {
                return _ppk;
            }
            set
            {
                _ppk = value;
            }
        }
        /// <summary>
        /// get encryptor handler lazily.
        /// </summary>
        private ICryptoTransform ICT_encrypt
        {
            get
            {
                if (_ICT_encrypt == null && _passwordHashed != null)
                {
                    _ICT_encrypt = CMyCrypto.CreateEncryptor(
                        _cryptoType, _passwordHashed
                        );
                }
                return _ICT_encrypt;
            }
        }
        /// <summary>
        /// get decryptor handler lazily.
        /// </summary>
        private ICryptoTransform ICT_decryptRijndael
        {
            get
            {
                if (_ICT_decryptRijndael == null && _passwordHashed != null)
                {
                    _ICT_decryptRijndael = CMyCrypto.CreateDecryptor(
                        eCryptoType.Rijndael, _passwordHashed
                        );
                }
                return _ICT_decryptRijndael;
            }
        }
        /// <summary>
        /// get decryptor handler lazily.
        /// </summary>
        private ICryptoTransform ICT_decryptTripleDES
        {
            get
            {
                if (_ICT_decryptTripleDES == null && _passwordHashed != null)
                {
                    _ICT_decryptTripleDES = CMyCrypto.CreateDecryptor(
                        eCryptoType.TripleDES, _passwordHashed
                        );
                }
                return _ICT_decryptTripleDES;
            }
        }

        /// <summary>
        /// Init and create a crypto instance.
        /// </summary>
        /// <param name="cryptoType">specified algorithm.</param>
        /// <param name="password">
        /// password used in symmetric algorithm, or
        /// PublicPrivateKeys in xml format for RSA algorithm.
        /// </param>
        public void Init(eCryptoType cryptoType, string password)
        {
            _cryptoType = cryptoType;
            switch (cryptoType)
            {
                case eCryptoType.RSA:
                    _ppk = password;
                    break;

                default:
                    Init(cryptoType, CMyCrypto.hashPassword(password));
                    break;
            }
        }

        /// <summary>
        /// Init and create a crypto instance.
        /// </summary>
        /// <param name="cryptoType">specified algorithm.</param>
        /// <param name="passwordHashed">specified license.</param>
        public void Init(eCryptoType cryptoType, byte[] passwordHashed)
        {
            _cryptoType = cryptoType;
            this.passwordHashed = passwordHashed;
        }

        private static ICryptoTransform CreateEncryptor(eCryptoType EncryptType, byte[] passwordHashed)
        {
            switch (EncryptType)
            {
                default:
                    return null;

                case eCryptoType.Rijndael:
                case eCryptoType.TripleDES:
                    return CreateEncryptor(EncryptType, passwordHashed, passwordHashed);
            }
        }
        private static ICryptoTransform CreateDecryptor(eCryptoType EncryptType, byte[] passwordHashed)
        {
            switch (EncryptType)
            {
                default:
                    return null;

                case eCryptoType.Rijndael:
                case eCryptoType.TripleDES:
                    return CreateDecryptor(EncryptType, passwordHashed, passwordHashed);
            }
        }

        /// <summary>
        /// Create key data for asymmetric algorithm.
        /// </summary>
        /// <param name="privateParameters">
        /// private exponent key in xml format with Base64 encoding.
        /// </param>
        /// <param name="publicParameters">
        /// public modulus key in xml format with Base64 encoding.
        /// </param>
        public static void CreateKeysXml(out string privateParameters, out string publicParameters)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            privateParameters = rsa.ToXmlString(true);
            publicParameters = rsa.ToXmlString(false);
            rsa.Clear();
        }
        private static byte[] RSAEncrypt(byte[] DataToEncrypt, RSACryptoServiceProvider RSA, bool DoOAEPPadding)
        {
            try
            {
                byte[] encryptedData = RSA.Encrypt(DataToEncrypt, DoOAEPPadding);
                RSA.Clear();
                return encryptedData;
            }
            catch (Exception)
            {
                return null;
            }
        }
        private static byte[] RSADecrypt(byte[] DataToDecrypt, RSACryptoServiceProvider RSA, bool DoOAEPPadding)
        {
            try
            {
                byte[] decryptedData = RSA.Decrypt(DataToDecrypt, DoOAEPPadding);
                RSA.Clear();
                return decryptedData;
            }
            catch (Exception)
            {
                return null;
            }
        }
        /// <summary>
        /// Encrypt data using a public key.
        /// </summary>
        /// <param name="DataToEncrypt">data/bytes to be encrypted.</param>
        /// <param name="RSAKeyInfo">public key in RSAParameters struct.</param>
        /// <param name="DoOAEPPadding">use OAEP padding if true.</param>
        /// <returns>
        /// encrypted bytes or null of exceptions.
        /// </returns>
        public static byte[] RSAEncrypt(byte[] DataToEncrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

                RSA.ImportParameters(RSAKeyInfo);

                return RSAEncrypt(DataToEncrypt, RSA, DoOAEPPadding);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Encrypt data using a public key.
        /// </summary>
        /// <param name="DataToEncrypt">data/bytes to be encrypted.</param>
        /// <param name="RSAKeyInfo">
        /// public key in xml format with Base64 encoding.
        /// </param>
        /// <param name="DoOAEPPadding">use OAEP padding if true.</param>
        /// <returns>
        /// encrypted bytes or null of exceptions.
        /// </returns>
        public static byte[] RSAEncrypt(byte[] DataToEncrypt, string RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

                RSA.FromXmlString(RSAKeyInfo);

                return RSAEncrypt(DataToEncrypt, RSA, DoOAEPPadding);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Decrypt data using a private key.
        /// </summary>
        /// <param name="DataToDecrypt">data/bytes to be decrypted.</param>
        /// <param name="RSAKeyInfo">private key in RSAParameters struct.</param>
        /// <param name="DoOAEPPadding">use OAEP padding if true.</param>
        /// <returns>
        /// decrypted bytes or null of exceptions.
        /// </returns>
        /// <remarks>
        /// DataToDecrypt must be encrypted with the matching public key.
        /// </remarks>
        public static byte[] RSADecrypt(byte[] DataToDecrypt, RSAParameters RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

                RSA.ImportParameters(RSAKeyInfo);

                return RSADecrypt(DataToDecrypt, RSA, DoOAEPPadding);
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Decrypt data using a private key.
        /// </summary>
        /// <param name="DataToDecrypt">data/bytes to be decrypted.</param>
        /// <param name="RSAKeyInfo">
        /// private key in xml format with Base64 encoding.
        /// </param>
        /// <param name="DoOAEPPadding">use OAEP padding if true.</param>
        /// <returns>
        /// decrypted bytes or null of exceptions.
        /// </returns>
        /// <remarks>
        /// DataToDecrypt must be encrypted with the matching public key.
        /// </remarks>
        public static byte[] RSADecrypt(byte[] DataToDecrypt, string RSAKeyInfo, bool DoOAEPPadding)
        {
            try
            {
                RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();

                RSA.FromXmlString(RSAKeyInfo);

                return RSADecrypt(DataToDecrypt, RSA, DoOAEPPadding);
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// expand key bytes to proper size and return.
        /// </summary>
        /// <param name="Key">specified key bytes.</param>
        /// <param name="_KeySizes">key size propriety.</param>
        /// <returns>
        /// key bytes expanded.
        /// </returns>
        private static byte[] SizeKey(byte[] Key, KeySizes[] _KeySizes)
        {
            if (Key == null)
            {
                return Key;
            }

            int keybits = Key.Length * 8;

            int minSkipSizeBits = int.MaxValue;
            int minSkipKey = 0;
            foreach (KeySizes ks in _KeySizes)
            {
                int minSize = ks.MinSize;
                if (minSkipSizeBits > minSize)
                {
                    minSkipSizeBits = minSize;
                }

                while (minSize <= keybits && minSize <= ks.MaxSize)
                {
                    if (minSize == keybits)
                    {
                        return Key;
                    }

                    if (minSize > minSkipKey)
                    {
                        minSkipKey = minSize;
                    }
                    minSize += ks.SkipSize;
                }
            }

            int KeysBytes;
            if (minSkipKey > 7)
            {
                KeysBytes = minSkipKey / 8;
                byte[] kout = new byte[KeysBytes];
                for (int i = 0; i < kout.Length; i++)
                {
                    kout[i] = Key[i];
                }
                return kout;
            }

            if (minSkipSizeBits == int.MaxValue)
            {
                return Key;
            }

            if (minSkipSizeBits > 7)
            {
                KeysBytes = minSkipSizeBits / 8;
                byte[] kout = new byte[KeysBytes];
                int ki = 0;
                for (int i = 0; i < kout.Length; i++)
                {
                    kout[i] = Key[ki];
                    ki++;
                    if (ki >= Key.Length)
                        ki = 0;
                }
                return kout;
            }

            return Key;
        }

        /// <summary>
        /// expand IV bytes to proper size and return.
        /// </summary>
        /// <param name="IV">specified IV bytes.</param>
        /// <param name="BlockSize">block size in bits.</param>
        /// <returns>
        /// IV bytes expanded.
        /// </returns>
        private static byte[] SizeIV(byte[] IV, int BlockSize)
        {
            if (IV == null)
            {
                return IV;
            }

            BlockSize /= 8;

            if (IV.Length == BlockSize)
            {
                return IV;
            }

            byte[] vc = new byte[BlockSize];

            int i;
            if (IV.Length > BlockSize)
            {
                i = IV.Length - vc.Length;
                for (int v = 0; v < vc.Length; v++)
                {
                    vc[v] = IV[i + v];
                }
                return vc;
            }

            i = 0;
            for (int v = 0; v < vc.Length; v++)
            {
                vc[v] = IV[i];
                i++;
                if (i >= IV.Length)
                    i = 0;
            }

            return vc;
        }

        /// <summary>
        /// create an instance of ICryptoTransform that performs encryption.
        /// </summary>
        /// <param name="EncryptType">specified symmetric algorithm.</param>
        /// <param name="Key">
        /// specified secret key in bits of 64 + 8a, 128, 192, or 256.
        /// </param>
        /// <param name="IV">
        /// initialization vector used for some algorithm modes such as Outer
        /// Cipher Block Chaining (CBC) and Cipher Feedback (CFB) modes.its 
        /// length can be same as the block size of the algorithm or less than
        /// that but large than 8 bits. if Key is null, this parameter will
        /// also be ignored.
        /// </param>
        /// <returns>
        /// an instance of ICryptoTransform that performs encryption.
        /// </returns>
        private static ICryptoTransform CreateEncryptor(eCryptoType EncryptType, byte[] Key, byte[] IV)
        {
            ICryptoTransform csp = null;

            byte[] newKey;
            byte[] newIV;

            switch (EncryptType)
            {
                case eCryptoType.Rijndael:
                    RijndaelManaged Rijndael = new RijndaelManaged();

                    newKey = SizeKey(Key, Rijndael.LegalKeySizes);
                    newIV = SizeIV(IV, Rijndael.BlockSize);

                    csp = Rijndael.CreateEncryptor(newKey, newIV);
                    Rijndael.Clear();
                    break;

                case eCryptoType.TripleDES:
                    TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();

                    newKey = SizeKey(Key, DES.LegalKeySizes);
                    newIV = SizeIV(IV, DES.BlockSize);

                    csp = DES.CreateEncryptor(newKey, newIV);
                    DES.Clear();
                    break;

                default:
                    csp = null;
                    break;
            }

            return csp;
        }

        /// <summary>
        /// create an instance of ICryptoTransform that performs decryption.
        /// </summary>
        /// <param name="EncryptType">specified symmetric algorithm.</param>
        /// <param name="Key">
        /// specified secret key in bits of 64 + 8a, 128, 192, or 256.
        /// </param>
        /// <param name="IV">
        /// initialization vector used for some algorithm modes such as Outer
        /// Cipher Block Chaining (CBC) and Cipher Feedback (CFB) modes.its 
        /// length can be same as the block size of the algorithm or less than
        /// that but large than 8 bits. if Key is null, this parameter will
        /// also be ignored.
        /// </param>
        /// <returns>
        /// an instance of ICryptoTransform that performs decryption.
        /// </returns>
        private static ICryptoTransform CreateDecryptor(eCryptoType EncryptType, byte[] Key, byte[] IV)
        {
            ICryptoTransform csp = null;

            byte[] newKey;
            byte[] newIV;

            switch (EncryptType)
            {
                case eCryptoType.Rijndael:
                    RijndaelManaged Rijndael = new RijndaelManaged();

                    newKey = SizeKey(Key, Rijndael.LegalKeySizes);
                    newIV = SizeIV(IV, Rijndael.BlockSize);

                    csp = Rijndael.CreateDecryptor(newKey, newIV);
                    break;

                case eCryptoType.TripleDES:
                    TripleDESCryptoServiceProvider DES = new TripleDESCryptoServiceProvider();

                    newKey = SizeKey(Key, DES.LegalKeySizes);
                    newIV = SizeIV(IV, DES.BlockSize);

                    csp = DES.CreateDecryptor(newKey, newIV);
                    break;

                default:
                    csp = null;
                    break;
            }

            return csp;
        }

        /// <summary>
        /// encrypt the specified input stream, and output to the specified
        /// out stream with the algorithm instatiated in the instance of CMyCrypto
        /// class.
        /// </summary>
        /// <param name="sin">the specified input stream.</param>
        /// <param name="sout">the specified out stream.</param>
        /// <returns>
        /// 0 if successful, -1 on failure.
        /// </returns>
        public int Encrypt(Stream sin, Stream sout)
        {
            return Encrypt(sin, sout, cryptoType);
        }
        /// <summary>
        /// encrypt the specified input stream, and output to the specified
        /// out stream.
        /// </summary>
        /// <param name="sin">the specified input stream.</param>
        /// <param name="sout">the specified out stream.</param>
        /// <param name="cryptoType">the specified algorithm.</param>
        /// <returns>
        /// 0 if successful, -1 on failure because of exceptions.
        /// </returns>
        public int Encrypt(Stream sin, Stream sout, eCryptoType cryptoType)
        {
            ICryptoTransform iCT = null;

            try
            {
                switch (cryptoType)
                {
                    case eCryptoType.Rijndael:
                    case eCryptoType.TripleDES:
                        iCT = cryptoType == _cryptoType ? this.ICT_encrypt
                            : (_passwordHashed == null ? null
                                : CMyCrypto.CreateEncryptor(cryptoType, _passwordHashed));
                        break;

                    case eCryptoType.RSA:
                        using (CMyBuf bss = new CMyBuf(sin))
                        {
                            byte[] bsx = CMyCrypto.RSAEncrypt(
                                bss.ToBytes(), this.ppk, false
                                );
                            sout.Write(bsx, 0, bsx.Length);
                        }
                        break;

                    case eCryptoType.NULL:
                        CMyBuf.transfer(sin, sout);
                        break;
                }
            }
            catch (Exception)
            {
                return -1;
            }

            if (iCT != null)
            {
                CMyStreamSplitter css = new CMyStreamSplitter(sout);
                if (css != null)
                {
                    using (CryptoStream csout = new CryptoStream(css, iCT, CryptoStreamMode.Write))
                    {
                        CMyBuf.transfer(sin, csout);
                        csout.FlushFinalBlock();
                    }
                    css.Detach();
                }
            }

            return 0;
        }
        /// <summary>
        /// decrypt the specified input stream, and output to the specified
        /// out stream with the algorithm instatiated in the instance of CMyCrypto
        /// class.
        /// </summary>
        /// <param name="sin">the specified input stream.</param>
        /// <param name="sout">the specified out stream.</param>
        /// <returns>
        /// 0 if successful, -1 on failure.
        /// </returns>
        public int Decrypt(Stream sin, Stream sout)
        {
            return Decrypt(sin, sout, cryptoType);
        }
        /// <summary>
        /// decrypt the specified input stream, and output to the specified
        /// out stream.
        /// </summary>
        /// <param name="sin">the specified input stream.</param>
        /// <param name="sout">the specified out stream.</param>
        /// <param name="cryptoType">the Crypto algorithm.</param>
        /// <returns>
        /// 0 if successful, -1 on failure because of exceptions.
        /// </returns>
        public int Decrypt(Stream sin, Stream sout, eCryptoType cryptoType)
        {
            ICryptoTransform iCT = null;

            try
            {
                switch (cryptoType)
                {
                    case eCryptoType.Rijndael:
                        iCT = this.ICT_decryptRijndael;
                        break;

                    case eCryptoType.TripleDES:
                        iCT = this.ICT_decryptTripleDES;
                        break;

                    case eCryptoType.RSA:
                        using (CMyBuf bss = new CMyBuf(sin))
                        {
                            byte[] bsx = CMyCrypto.RSADecrypt(
                                bss.ToBytes(), ppk, false
                                );
                            sout.Write(bsx, 0, bsx.Length);
                        }
                        break;

                    case eCryptoType.NULL:
                        CMyBuf.transfer(sin, sout);
                        break;
                }
            }
            catch (Exception)
            {
                return -1;
            }

            if (iCT != null)
            {
                CMyStreamSplitter css = new CMyStreamSplitter(sin);
                if (css != null)
                {
                    try
                    {
                        using (CryptoStream csin = new CryptoStream(css, iCT, CryptoStreamMode.Read))
                        {
                            CMyBuf.transfer(csin, sout);
                        }
                    }
                    catch (Exception)
                    {
                        return -1;
                    }
                    css.Detach();
                }
            }

            return 0;
        }

        /// <summary>
        /// encrypt a file using the algorithm instatiated in the instance of
        /// CMyCrypto class.
        /// </summary>
        /// <param name="SrcFileName">the specified source file.</param>
        /// <param name="DstFileName">the encrypt destination file.</param>
        /// <returns>
        /// 0 if successful, -1 if the sorce file does not exist or there are
        /// exceptions.
        /// </returns>
        public int EncryptFile(string SrcFileName, string DstFileName)
        {
            try
            {
                if (!File.Exists(SrcFileName))
                {
                    return -1;
                }

                using (FileStream fsin = new FileStream(SrcFileName, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    using (FileStream fsout = new FileStream(DstFileName, FileMode.Create, FileAccess.Write,
                        FileShare.ReadWrite))
                    {
                        return Encrypt(fsin, fsout);
                    }
                }
            }
            catch
            {
                return -1;
            }
        }

        /// <summary>
        /// decrypt a file using the algorithm instatiated in the instance of
        /// CMyCrypto class.
        /// </summary>
        /// <param name="cryptoType">the Crypto algorithm.</param>
        /// <param name="SrcFileName">the specified source file.</param>
        /// <param name="DstFileName">the decrypt destination file.</param>
        /// <returns>
        /// 0 if successful, -1 if the sorce file does not exist or there are
        /// exceptions.
        /// </returns>
        public int DecryptFile(eCryptoType cryptoType, string SrcFileName, string DstFileName)
        {
            try
            {
                if (!File.Exists(SrcFileName))
                {
                    return -1;
                }

                using (FileStream fsin = new FileStream(SrcFileName, FileMode.Open, FileAccess.Read,
                    FileShare.ReadWrite))
                {
                    using (FileStream fsout = new FileStream(DstFileName, FileMode.Create, FileAccess.Write,
                        FileShare.ReadWrite))
                    {
                        return Decrypt(fsin, fsout, cryptoType);
                    }
                }
            }
            catch
            {
                return -1;
            }
        }
        /// <summary>
        /// decrypt a file using the algorithm instatiated in the instance of
        /// CMyCrypto class.
        /// </summary>
        /// <param name="SrcFileName">the specified source file.</param>
        /// <param name="DstFileName">the decrypt destination file.</param>
        /// <returns>
        /// 0 if successful, -1 if the sorce file does not exist or there are
        /// exceptions.
        /// </returns>
        public int DecryptFile(string SrcFileName, string DstFileName)
        {
            return DecryptFile(cryptoType, SrcFileName, DstFileName);
        }

        /// <summary>
        /// encrypt a file using the algorithm instatiated in the instance of
        /// CMyCrypto class.
        /// </summary>
        /// <param name="FileName">the specified file.</param>
        /// <returns>
        /// 0 if successful, -1 if the file does not exist or an exception occured.
        /// </returns>
        public int EncryptFile(string FileName)
        {
            int iRet = 0;

            try
            {
                if (!File.Exists(FileName))
                {
                    return -1;
                }

                using (CMyBuf bss = new CMyBuf(FileName))
                {
                    iRet = bss.Encrypt(this);
                    if (iRet >= 0)
                    {
                        bss.Dump(FileName);
                    }
                }
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }
        /// <summary>
        /// decrypt a file using the algorithm instatiated in the instance of
        /// CMyCrypto class.
        /// </summary>
        /// <param name="cryptoType">the Crypto algorithm.</param>
        /// <param name="FileName">the specified file.</param>
        /// <returns>
        /// 0 if successful, -1 if the file does not exist or an exception occured.
        /// </returns>
        public int DecryptFile(eCryptoType cryptoType, string FileName)
        {
            int iRet = 0;

            try
            {
                if (!File.Exists(FileName))
                {
                    return -1;
                }

                using (CMyBuf bss = new CMyBuf(FileName))
                {
                    iRet = bss.Decrypt(this, cryptoType);
                    if (iRet >= 0)
                    {
                        bss.Dump(FileName);
                    }
                }
            }
            catch
            {
                iRet = -1;
            }

            return iRet;
        }
        /// <summary>
        /// decrypt a file using the algorithm instatiated in the instance of
        /// CMyCrypto class.
        /// </summary>
        /// <param name="FileName">the specified file.</param>
        /// <returns>
        /// 0 if successful, -1 if the file does not exist or an exception occured.
        /// </returns>
        public int DecryptFile(string FileName)
        {
            return DecryptFile(cryptoType, FileName);
        }
    }
}
