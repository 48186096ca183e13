/*
 * Stores and reads blocks in a stream, each one a text header followed by a binary payload. The
 * header is ASCII 'Name:Value' lines ending in a blank line: Length, Compression and Encryption
 * are always written first, then any user headers, and the payload byte count equals Length. On
 * write, WriteBlock compresses and then encrypts a CMyBuf with this instance's settings, and
 * WriteBlockRaw emits it. On read, ReadHeaders parses the header and ReadDataRaw pulls exactly
 * Length bytes; DecryptBlock and DecompressBlock then undo the transforms in reverse order, using
 * the types named in the header. The instance's CMyCrypto supplies the key both ways, so reader
 * and writer need the same password hash.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;

namespace drabetia.share.utils {
    public class CMyFileChunks: IDisposable {

        /// <summary>
        /// Header names that WriteBlockRaw always writes itself; a user header with one of these
        /// exact names is dropped, so it can't override the block's own values.
        /// </summary>
        public enum eReservedHeaders{
            Length,
            Compression,
            Encryption,
        };

        /// <summary>
        /// Header names callers may set; Type and SubType are the pair that ReadBlockFromFile
        /// matches on and that AppendFileToFile fills in.
        /// </summary>
        public enum eReservedHeadersOK{
            Description,
            Type,       //data or file !isnull is data
            SubType,    //pathfilename
            Version,
        }

        //IDisposable
        private bool isDisposed = false;
        /// <summary>
        /// The finalizer passes false, so the crypto object is left alone and only the flag is set.
        /// </summary>
        ~CMyFileChunks(){
            this.Dispose(false);
        }
        public void Dispose(){
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Runs once, because later calls return at the flag check; the flag is set in finally, so
        /// a throwing crypto Dispose still marks the object disposed.
        /// </summary>
        protected virtual void Dispose(bool disposing){
            if (isDisposed == true) return ;
            try{
            if (disposing){ //managed objects
                this.Dispose_Cryptos();
            }
            }finally{
                isDisposed =  true ;
            }
        }

        private CMyBuf.eCompressType _compressType;
        private CMyCrypto _MyCrypto;
        
        /// <summary>
        /// The field is nulled after disposing, so a second call does nothing.
        /// </summary>
        private void Dispose_Cryptos(){
            if (_MyCrypto != null){
                _MyCrypto.Dispose();
                _MyCrypto = null;
            }
        }

        /// <summary>
        /// Default instance: no compression, no encryption and a null password hash.
        /// </summary>
        public CMyFileChunks(): this(CMyBuf.eCompressType.NULL, CMyCrypto.eCryptoType.NULL, (byte[])null){}
        public CMyFileChunks(CMyBuf.eCompressType compressType, CMyCrypto.eCryptoType cryptoType, string password):
            this(compressType, cryptoType, CMyCrypto.hashPassword(password)){
        }
        public CMyFileChunks(CMyBuf.eCompressType compressType, CMyCrypto.eCryptoType cryptoType, byte[] passwordHashed){
            this.Init(compressType, cryptoType, passwordHashed);
        }
        public CMyBuf.eCompressType compressType{
            get{ return _compressType; }
            set{ _compressType = value; }
        }
        /// <summary>
        /// Reads and writes go straight to the CMyCrypto object, so they need it to be present,
        /// which Init ensures and Dispose undoes.
        /// </summary>
        public CMyCrypto.eCryptoType cryptoType{
            get{ return this.MyCrypto.cryptoType; }
            set{ this.MyCrypto.cryptoType = value; }
        }
        public byte[] passwordHashed{
            get{ return this.MyCrypto.passwordHashed; }
            set{ this.MyCrypto.passwordHashed = value; }
        }
        /// <summary>
        /// Write-only; the plain text goes to CMyCrypto and can't be read back through this class.
        /// </summary>
        public string password{
            set{ this.MyCrypto.password = value; }
        }
        private CMyCrypto MyCrypto{ get{ return _MyCrypto; }}
        public void Init(CMyBuf.eCompressType compressType, CMyCrypto.eCryptoType cryptoType, string password){
            this.Init(compressType, cryptoType, CMyCrypto.hashPassword(password));
        }
        /// <summary>
        /// Replaces the compression setting and builds a new CMyCrypto; later WriteBlock and
        /// DecryptBlock calls use these values.
        /// </summary>
        public void Init(CMyBuf.eCompressType compressType, CMyCrypto.eCryptoType cryptoType, byte[] passwordHashed){
            _compressType = compressType;
            _MyCrypto = new CMyCrypto(cryptoType, passwordHashed);
        }

        /// <summary>
        /// Reads header lines until a blank line and stores each trimmed name and value, split at
        /// the first colon. Returns true only when the blank terminator is reached; running out of
        /// lines first, or a null stream or dictionary, gives false. A non-null dictionary is
        /// cleared first in every case, so stale entries never survive a failed read.
        /// </summary>
        public static bool ReadHeaders(Stream fs, Dictionary<string,string> headers)
        {
            if (headers != null){
                headers.Clear();
            }
            if (fs == null || headers == null) return false;
            StringBuilder Line = new StringBuilder();
            while (CMyBuf.ReadLineRaw(fs, Line) == 1){
                string line = Line.ToString();
                Line.Length = 0;
                if (string.IsNullOrEmpty(line)){
                    return true;
                }
                // idx > 0 skips lines with no colon and lines that start with one, since the name
                // would be empty; 'Length: 42' gives name 'Length' and value '42'.
                int idx = line.IndexOf(':');
                if (idx > 0){
                    string name = line.Substring(0, idx).Trim();
                    // A repeated name is logged but still stored, so the last value wins.
                    if (headers.ContainsKey(name)){
                        CLogger.Log.Error(string.Format(
                            "duplicate key({0}) in headers", name
                        ));
                    }
                    headers[name] = line.Substring(idx + 1).Trim();
                }
            }
            // Reached when the stream ends before the blank line that closes the header.
            return false;
        }
        /// <summary>
        /// A missing Length header means 0, so a block with no payload is valid, and int.Parse
        /// throws on a non-numeric value. On a seekable stream the length must fit in what is left:
        /// with stream length 100 and Position 60, a Length of 50 fails because only 40 bytes
        /// remain.
        /// </summary>
        private static bool ParseLength(Stream fs, Dictionary<string,string> headers, out int length)
        {
            length = 0;
            string hLength = eReservedHeaders.Length.ToString();
            if (headers.ContainsKey(hLength)){
                length = int.Parse(headers[hLength]);
            }
            if (length < 0) return false;
            if (fs.CanSeek && length > fs.Length - fs.Position) return false;
            return true;
        }
        /// <summary>
        /// Copies exactly Length bytes from the current position into blockBuf, with no decryption
        /// or decompression. The stream must sit just after the header, where ReadHeaders leaves
        /// it, and headers must not be null. A short read clears the buffer and returns false, so a
        /// failed call never leaves a partial payload.
        /// </summary>
        public bool ReadDataRaw(Stream fs, Dictionary<string,string> headers, CMyBuf blockBuf)
        {
            // Clearing before the null check empties a non-null buffer even when the stream is
            // null and the call fails.
            if (blockBuf != null){
                blockBuf.ClearBuf();
            }
            if (fs == null || blockBuf == null){
                return false;
            }
            int length;
            if (!ParseLength(fs, headers, out length)){
                return false;
            }
            if (blockBuf.Write(fs, length) != length){
                blockBuf.ClearBuf();
                return false;
            }
            return true;
        }

        /// <summary>
        /// Encryption type named in the header, or NULL when absent; Enum.Parse throws for a name
        /// that isn't a CMyCrypto.eCryptoType member.
        /// </summary>
        public CMyCrypto.eCryptoType parseCryptoType(Dictionary<string,string> headers){
            CMyCrypto.eCryptoType cryptoType = CMyCrypto.eCryptoType.NULL;
            string hLength = eReservedHeaders.Encryption.ToString();
            if (headers.ContainsKey(hLength)){
                cryptoType = (CMyCrypto.eCryptoType)Enum.Parse(typeof(CMyCrypto.eCryptoType), headers[hLength]);
            }
            return cryptoType;
        }
        /// <summary>
        /// The type comes from the header but the key comes from this instance's CMyCrypto, so the
        /// reader must hold the writer's password hash; a negative result from Decrypt counts as
        /// failure.
        /// </summary>
        public bool DecryptBlock(Dictionary<string,string> headers, CMyBuf blockBuf){
            CMyCrypto.eCryptoType cryptoType = this.parseCryptoType(headers);
            if (cryptoType != CMyCrypto.eCryptoType.NULL){
                if (blockBuf.Decrypt(this.MyCrypto, cryptoType) < 0) return false;
            }
            return true;
        }
        /// <summary>
        /// Compression type named in the header, or NULL when absent, with the same Enum.Parse rule
        /// as parseCryptoType.
        /// </summary>
        public CMyBuf.eCompressType parseCompressType(Dictionary<string,string> headers){
            CMyBuf.eCompressType compressType = CMyBuf.eCompressType.NULL;
            string hLength = eReservedHeaders.Compression.ToString();
            if (headers.ContainsKey(hLength)){
                compressType = (CMyBuf.eCompressType)Enum.Parse(typeof(CMyBuf.eCompressType), headers[hLength]);
            }
            return compressType;
        }
        public bool DecompressBlock(Dictionary<string,string> headers, CMyBuf blockBuf){
            CMyBuf.eCompressType compressType = this.parseCompressType(headers);
            if (compressType != CMyBuf.eCompressType.NULL){
                if (blockBuf.Decompress(compressType) < 0) return false;
            }
            return true;
        }
        /// <summary>
        /// Decrypts before decompressing because WriteBlock compresses first and encrypts the
        /// result; swapping the steps would feed ciphertext to the decompressor.
        /// </summary>
        public bool ReadData(Stream fs, Dictionary<string,string> headers, CMyBuf blockBuf){
            if (!this.ReadDataRaw(fs, headers, blockBuf)) return false;
            if (!this.DecryptBlock(headers, blockBuf)) return false;
            if (!this.DecompressBlock(headers, blockBuf)) return false;
            return true;
        }

        /// <summary>
        /// Reads one header and its payload as stored, still compressed or encrypted, and leaves
        /// the stream at the start of the next block.
        /// </summary>
        public bool ReadBlockRaw(Stream fs, Dictionary<string,string> headers, CMyBuf blockBuf){
            if (blockBuf != null){
                blockBuf.ClearBuf();
            }
            if (!ReadHeaders(fs, headers)){
                return false;
            }
            return ReadDataRaw(fs, headers, blockBuf);
        }
        /// <summary>
        /// Like ReadBlockRaw, but the payload is also decrypted and decompressed.
        /// </summary>
        public bool ReadBlock(Stream fs, Dictionary<string,string> headers, CMyBuf blockBuf){
            if (blockBuf != null){
                blockBuf.ClearBuf();
            }
            if (!ReadHeaders(fs, headers)){
                return false;
            }
            return ReadData(fs, headers, blockBuf);
        }
        /// <summary>
        /// FileShare.ReadWrite lets the file be read while another writer has it open; only the
        /// first block is read.
        /// </summary>
        public bool ReadBlockFromFile(string path, Dictionary<string,string> headers, CMyBuf blockBuf){
            using (System.IO.Stream fs = System.IO.File.Open(
                path, FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite))
            {
                return ReadBlock(fs, headers, blockBuf);
            }
        }
        /// <summary>
        /// Scans blocks from the start and returns the payload of the first one whose Type and
        /// SubType headers both equal the given strings exactly, case included. It returns false
        /// when the file ends, a header can't be read or a skip fails. For example, after
        /// AppendFileToFile(dst, src), calling this with type 'file' and subType src finds that
        /// block.
        /// </summary>
        public bool ReadBlockFromFile(string path, Dictionary<string,string> headers, CMyBuf blockBuf, string type, string subType){
            using (System.IO.Stream fs = System.IO.File.Open(
                path, FileMode.Open,
                FileAccess.Read, FileShare.ReadWrite))
            {
                while (ReadHeaders(fs, headers)){
                    if (headers.ContainsKey(eReservedHeadersOK.Type.ToString())){
                        if (headers.ContainsKey(eReservedHeadersOK.SubType.ToString())){
                            if (type.Equals(headers[eReservedHeadersOK.Type.ToString()])){
                                if (subType.Equals(headers[eReservedHeadersOK.SubType.ToString()])){
                                    return ReadData(fs, headers, blockBuf);
                                }
                            }
                        }
                    }
                    // The scan stops if the Length is invalid, since the position of the next
                    // header is then unknown.
                    if (!SkipData(fs, headers)) break;
                }
            }
            return false;
        }
        /// <summary>
        /// Moves past the current payload with a relative Seek, so the stream must support seeking;
        /// a bad Length returns false without moving.
        /// </summary>
        public static bool SkipData(Stream fs, Dictionary<string,string> headers){
            if (fs == null) return false;
            int length;
            if (!ParseLength(fs, headers, out length)) return false;
            fs.Seek(length, SeekOrigin.Current);
            return true;
        }
        /// <summary>
        /// Writes the header and the buffer bytes as they are; compressType and cryptoType are only
        /// recorded, not applied. Length is the buffer's current size, so it describes the stored
        /// bytes, and a null or empty buffer gives Length 0 and no payload. After the dump the
        /// stream position must have moved by exactly Length; otherwise the write is logged as
        /// fatal and false is returned.
        /// </summary>
        public bool WriteBlockRaw(Stream fs, Dictionary<string,string> userHeaders, CMyBuf blockBuf,
            CMyBuf.eCompressType compressType, CMyCrypto.eCryptoType cryptoType
        ){
            if (fs == null){
                return false;
            }
            long len = blockBuf == null ? 0 : blockBuf.Length;
            StringBuilder line = new StringBuilder();
            line.AppendFormat("{0}:{1}\n", eReservedHeaders.Length.ToString(), len);
            line.AppendFormat("{0}:{1}\n", eReservedHeaders.Compression.ToString(), compressType.ToString());
            line.AppendFormat("{0}:{1}\n", eReservedHeaders.Encryption.ToString(), cryptoType.ToString());

            //add userHeaders
            if (userHeaders != null){
                // A user header is skipped if its trimmed name or value is empty, if either holds
                // a newline that would break the line format, or if the name is reserved; {'Type':
                // ' file '} becomes 'Type:file'.
                foreach (string key in userHeaders.Keys){
                    string val;
                    if (userHeaders[key] == null) {
                        val = "";
                    } else {
                        val = userHeaders[key].Trim();
                    }
                    string name = key.Trim();
                    if (string.IsNullOrEmpty(name)) continue;
                    if (string.IsNullOrEmpty(val)) continue;
                    if (name.IndexOf('\n') >= 0) continue;
                    if (val.IndexOf('\n') >= 0) continue;
                    bool bFound = false;
                    // Case-sensitive match, so 'length' passes through while 'Length' is dropped.
                    foreach (string rH in Enum.GetNames(typeof(eReservedHeaders))){
                        if (string.Compare(name, rH) == 0){
                            bFound = true;
                            break;
                        }
                    }
                    if (bFound) continue;
                    line.AppendFormat("{0}:{1}\n", name, val);
                }
            }

            // This blank line ends the header and is where ReadHeaders stops.
            line.Append("\n");
            // ASCII encoding turns non-ASCII characters in names or values into '?'.
            byte[] btHeaders = System.Text.Encoding.ASCII.GetBytes(line.ToString());
            fs.Write(btHeaders, 0, btHeaders.Length);
            if (len > 0){ //else : blockchunk0 for example
                long pos = fs.Position;
                blockBuf.Dump(fs);
                long fsDelta = fs.Position - pos;
                if (fsDelta != len){
                    CLogger.Log.Fatal(string.Format("Corrupt file write Length({0}), fsTotal({1})", len, fsDelta));
                    return false;
                }
            }
            return true;
        }
        //userHeaders eg type,file; type,data
        public bool WriteBlock(Stream fs, Dictionary<string,string> userHeaders, CMyBuf blockBuf){
            if (fs == null){
                return false;
            }
            if (blockBuf != null){
                if (this.compressType != CMyBuf.eCompressType.NULL){
                    blockBuf.Compress(this.compressType);
                }
                if (this.cryptoType != CMyCrypto.eCryptoType.NULL){
                    blockBuf.Encrypt(this.MyCrypto);
                }
            }
            return this.WriteBlockRaw(fs, userHeaders, blockBuf, this.compressType, this.cryptoType);
        }
        //userHeaders eg type,data
        public bool WriteBlock(Stream fs, Dictionary<string,string> userHeaders, byte[] blockBuf){
            CMyBuf buf = new CMyBuf();
            buf.Write(blockBuf);
            bool bRet = this.WriteBlock(fs, userHeaders, buf);
            buf.Dispose();
            return bRet;
        }
        //userHeaders eg type,file
        public bool WriteBlockFile(Stream fs, Dictionary<string,string> userHeaders, string fileName){
            CMyBuf buf = new CMyBuf(fileName);
            bool bRet = this.WriteBlock(fs, userHeaders, buf);
            buf.Dispose();
            return bRet;
        }
        /// <summary>
        /// FileMode.Create replaces any existing file, so the result holds just this block.
        /// </summary>
        public bool WriteBlockToFile(string path, Dictionary<string,string> headers, CMyBuf blockBuf){
            using (System.IO.Stream fs = new System.IO.FileStream(
                path, FileMode.Create,
                FileAccess.ReadWrite, FileShare.Read)
            )   {
                return WriteBlock(fs, headers, blockBuf);
            }
        }
        /// <summary>
        /// OpenOrCreate plus a seek to the end puts the block after any existing ones without
        /// truncating.
        /// </summary>
        public bool AppendBlockToFile(string path, Dictionary<string,string> headers, CMyBuf blockBuf){
            using (System.IO.Stream fs = new System.IO.FileStream(
                path, FileMode.OpenOrCreate,
                FileAccess.ReadWrite, FileShare.Read)
            )   {
                fs.Seek(0, SeekOrigin.End);
                return this.WriteBlock(fs, headers, blockBuf);
            }
        }


        //write files
        public bool AppendFileToFile(string dstPath, string srcPath){
            using(CMyBuf buf = new CMyBuf(srcPath)){
                Dictionary<string, string> headers = new Dictionary<string, string>();
                headers[eReservedHeadersOK.Type.ToString()] = "file";
                headers[eReservedHeadersOK.SubType.ToString()] = srcPath;
                return AppendBlockToFile(dstPath, headers, buf);
            }
        }

    }
}
