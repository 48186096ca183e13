/*
 * Computes MD5, SHA-1, SHA-256 or SHA-512 digests of streams, byte ranges, files and UTF-8
 * strings, and renders them as uppercase hex. Every Hash overload goes through GetHashAlgorithm,
 * and it returns null for the NULL type or on any exception. HashVerify hashes a fixed series of
 * inputs and compares the hex against the tables to check the implementations.
 */
using System;
using System.Text;

namespace drabetia.share.utils {

    //SHA-1	RFC 3174, Secure Hash Algorithm	   160 bits	
    //SHA-256	NIST FIPS 180-2, Secure Hash Standard  256 bits	
    //SHA-512	NIST FIPS 180-2, Secure Hash Standard	512 bits	
    //MD5	    RFC 1321, The MD5 Message-Digest Algorithm	128 bits	

    public class CMyHash
    {
        /// <summary>
        /// Expected uppercase hex digests, one per HashVerify test, in the same order as the tests.
        /// </summary>
        private static readonly string[] hashVerifyTableSHA1 = {
"DA39A3EE5E6B4B0D3255BFEF95601890AFD80709",
"86F7E437FAA5A7FCE15D1DDCB9EAEAEA377667B8",
"A9993E364706816ABA3E25717850C26C9CD0D89D",
"C12252CEDA8BE8994D5FA0290A47231C1D16AAE3",
"32D10C7B8CF96570CA04CE37F2A19D84240D3A89",
"84983E441C3BD26EBAAE4AA1F95129E5E54670F1",
"761C457BF73B14D27E9E9265C46F4B4DDA11F940",
"50ABF5706A150990A08B2C5EA40FA0E585554732",
"34AA973CD4C4DAA4F61EEB2BDBAD27316534016F"
        };

        /// <summary>
        /// Same layout as the SHA-1 table, used when HashVerify checks SHA256.
        /// </summary>
        private static readonly string[] hashVerifyTableSHA256 = {
"E3B0C44298FC1C149AFBF4C8996FB92427AE41E4649B934CA495991B7852B855",
"CA978112CA1BBDCAFAC231B39A23DC4DA786EFF8147C4E72B9807785AFEE48BB",
"BA7816BF8F01CFEA414140DE5DAE2223B00361A396177A9CB410FF61F20015AD",
"F7846F55CF23E14EEBEAB5B4E1550CAD5B509E3348FBC4EFA3A1413D393CB650",
"71C480DF93D6AE2F1EFAD1447C66C9525E316218CF51FC8D9ED832F2DAF18B73",
"248D6A61D20638B8E5C026930C3E6039A33CE45964FF2167F6ECEDD419DB06C1",
"DB4BFCBD4DA0CD85A60C3C37D3FBD8805C77F15FC6B1FDFE614EE0A7C8FDB4C0",
"F371BC4A311F2B009EEF952DD83CA80E2B60026C8E935592D0F9C308453C813E",
"CDC76E5C9914FB9281A1C7E284D73E67F1809A48A497200E046D39CCC7112CD0"
        };
        /// <summary>
        /// Same layout again, used when HashVerify checks SHA512.
        /// </summary>
        private static readonly string[] hashVerifyTableSHA512 = {
"CF83E1357EEFB8BDF1542850D66D8007D620E4050B5715DC83F4A921D36CE9CE47D0D13C5D85F2B0FF8318D2877EEC2F63B931BD47417A81A538327AF927DA3E",
"1F40FC92DA241694750979EE6CF582F2D5D7D28E18335DE05ABC54D0560E0F5302860C652BF08D560252AA5E74210546F369FBBBCE8C12CFC7957B2652FE9A75",
"DDAF35A193617ABACC417349AE20413112E6FA4E89A97EA20A9EEEE64B55D39A2192992A274FC1A836BA3C23A3FEEBBD454D4423643CE80E2A9AC94FA54CA49F",
"107DBF389D9E9F71A3A95F6C055B9251BC5268C2BE16D6C13492EA45B0199F3309E16455AB1E96118E8A905D5597B72038DDB372A89826046DE66687BB420E7C",
"4DBFF86CC2CA1BAE1E16468A05CB9881C97F1753BCE3619034898FAA1AABE429955A1BF8EC483D7421FE3C1646613A59ED5441FB0F321389F77F48A879C7B1F1",
"204A8FC6DDA82F0A0CED7BEB8E08A41657C16EF468B228A8279BE331A703C33596FD15C13B1B07F9AA1D3BEA57789CA031AD85C7A71DD70354EC631238CA3445",
"1E07BE23C26A86EA37EA810C8EC7809352515A970E9253C26F536CFC7A9996C45C8370583E0A78FA4A90041D71A4CEAB7423F19C71B9D5A3E01249F0BEBD5894",
"72EC1EF1124A45B047E8B7C75A932195135BB61DE24EC0D1914042246E0AEC3A2354E093D76F3048B456764346900CB130D2A4FD5DD16ABB5E30BCB850DEE843",
"E718483D0CE769644E2E42C7BC15B4638E1F98B13B2044285632A803AFA973EBDE0FF244877EA60A4CB0432CE577C31BEB009C5C2C49AA2E4EADB217AD8CC09B"
        };
		

        /// <summary>
        /// NULL makes GetHashAlgorithm return null, so every Hash overload then returns null.
        /// </summary>
        public enum eHashType
        {
            NULL,
            MD5,        // 16
            SHA1,       // 20
            SHA256,     // 32
            SHA512,     // 64
        }

        /// <summary>
        /// Returns a new algorithm instance on each call, or null for NULL and any unlisted value.
        /// </summary>
        public static System.Security.Cryptography.HashAlgorithm GetHashAlgorithm(eHashType HashType){
            switch (HashType)
            {
                case eHashType.MD5:
                    return new System.Security.Cryptography.MD5CryptoServiceProvider();
                case eHashType.SHA1:
                    return new System.Security.Cryptography.SHA1Managed();
                case eHashType.SHA256:
                    return new System.Security.Cryptography.SHA256Managed();
                case eHashType.SHA512:
                    return new System.Security.Cryptography.SHA512Managed();
                default:
                    return null;
            }
        }
        /// <summary>
        /// Each byte becomes two uppercase hex digits, high nibble first: 171 gives 171&gt;&gt;4 =
        /// 10 → 'A' and 171&amp;15 = 11 → 'B', so 'AB'. An empty array gives an empty string.
        /// </summary>
        public static string ConvertHashToHex(params byte[] Hash)
        {
            string table = "0123456789ABCDEF";
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Hash)
            {
                sb.Append(table[(b >> 4)]);
                sb.Append(table[(b & 15)]);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Hashes from the stream's current position to its end; an exception such as a read error
        /// gives null.
        /// </summary>
        public static byte[] Hash(eHashType HashType, System.IO.Stream stream){
            try{
                byte[] bRet = null;
                System.Security.Cryptography.HashAlgorithm hashAlgo = GetHashAlgorithm(HashType);
                if (hashAlgo != null){
                    bRet = hashAlgo.ComputeHash(stream);
                    // Clear releases the algorithm's resources once the digest is taken.
                    hashAlgo.Clear();
                }
                return bRet;
            }catch{
                return null;
            }
        }
        public static byte[] Hash(eHashType HashType, byte[] buffer, int offset, int count){
            try{
                byte[] bRet = null;
                System.Security.Cryptography.HashAlgorithm hashAlgo = GetHashAlgorithm(HashType);
                if (hashAlgo != null){
                    bRet = hashAlgo.ComputeHash(buffer, offset, count);
                    hashAlgo.Clear();
                }
                return bRet;
            }catch{
                return null;
            }
        }
        /// <summary>
        /// params lets callers pass individual bytes; a null array returns null.
        /// </summary>
        public static byte[] Hash(eHashType HashType, params byte[] Data)
        {
            if (Data == null) return null;
            return Hash(HashType, Data, 0, Data.Length);
        }
        /// <summary>
        /// Opens with FileShare.ReadWrite so the file can be hashed while others have it open; a
        /// file that can't be opened or read gives null.
        /// </summary>
        public static byte[] Hash(eHashType HashType, string PathFileName)
        {
            try{
                using(System.IO.FileStream fileStream = new System.IO.FileStream(PathFileName, System.IO.FileMode.Open, 
                    System.IO.FileAccess.Read, System.IO.FileShare.ReadWrite))
                {
                    return CMyHash.Hash(HashType, (System.IO.Stream)fileStream);
                }
            }catch(Exception){
                return null;
            }
        }
        /// <summary>
        /// Hashes the UTF-8 bytes; an empty string hashes zero bytes rather than returning null.
        /// </summary>
        public static byte[] HashString(eHashType HashType, string Data)
        {
            if (Data == null) return null;
            return Hash(HashType, Encoding.UTF8.GetBytes(Data));
        }
        /// <summary>
        /// Returns 0 when all nine digests match, the 1-based number of the first failing test
        /// otherwise, and -1 for types without a table (NULL and MD5). idx is incremented before it
        /// is returned, so a mismatch at table entry 0 returns 1.
        /// </summary>
        public static int HashVerify(eHashType HashType)
        {
            string[] ht;
            switch(HashType)
            {
                case eHashType.SHA1: ht = hashVerifyTableSHA1; break;
                case eHashType.SHA256: ht = hashVerifyTableSHA256; break;
                case eHashType.SHA512: ht = hashVerifyTableSHA512; break;
                default: return -1;
            }

            int idx = 0;
            string hash;
            // Test 1.
            hash = CMyHash.ConvertHashToHex(CMyHash.HashString(HashType, ""));
            if (string.Compare(hash, ht[idx++]) != 0) return idx;

            // Test 2.
            hash = CMyHash.ConvertHashToHex(CMyHash.HashString(HashType, "a"));
            if (string.Compare(hash, ht[idx++]) != 0) return idx;

            // Test 3.
            hash = CMyHash.ConvertHashToHex(CMyHash.HashString(HashType, "abc"));
            if (string.Compare(hash, ht[idx++]) != 0) return idx;

            // Test 4.
            hash = CMyHash.ConvertHashToHex(CMyHash.HashString(HashType, "message digest"));
            if (string.Compare(hash, ht[idx++]) != 0) return idx;

            // Test 5.
            hash = CMyHash.ConvertHashToHex(CMyHash.HashString(HashType, "abcdefghijklmnopqrstuvwxyz"));
            if (string.Compare(hash, ht[idx++]) != 0) return idx;

            // Test 6.
            hash = CMyHash.ConvertHashToHex(
                CMyHash.HashString(HashType,
                "abcdbcdecdefdefgefghfghighijhijkijkljklmklmnlmnomnopnopq"));
            if (string.Compare(hash, ht[idx++]) != 0) return idx;

            // Test 7.
            hash = CMyHash.ConvertHashToHex(
                CMyHash.HashString(HashType,
                "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789"));
            if (string.Compare(hash, ht[idx++]) != 0) return idx;

            // Test 8.
            using(CMyBuf xTestBuf = new CMyBuf())
            {
                for (int i = 0; i < 8; i++)
                {
                    xTestBuf.WriteString("1234567890");
                }
                hash = CMyHash.ConvertHashToHex( xTestBuf.Hash(HashType) );
                if (string.Compare(hash, ht[idx++]) != 0) return idx;

                // Test 9.
                xTestBuf.ClearBuf();
                // One million single-character writes into the same buffer, which ClearBuf has
                // just emptied.
                for (int i = 0; i < 1000000; i++)
                {
                    // "a"
                    xTestBuf.WriteString("a");
                }
                hash = CMyHash.ConvertHashToHex( xTestBuf.Hash(HashType) );
                if (string.Compare(hash, ht[idx++]) != 0) return idx;
            }
            return 0;
        }
        /// <summary>
        /// Checks SHA-1, SHA-256 and SHA-512 in that order and returns the first non-zero code; MD5
        /// is not checked.
        /// </summary>
        public static int HashVerify()
        {
            int rc;
            if ((rc = HashVerify(eHashType.SHA1)) != 0) return rc;
            if ((rc = HashVerify(eHashType.SHA256)) != 0) return rc;
            if ((rc = HashVerify(eHashType.SHA512)) != 0) return rc;
            return 0;
        }
    }
}
