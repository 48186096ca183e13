/*
 * Parses blocks of text lines from byte buffers: a block opens with a begin-marker line, closes
 * with an end-marker line and holds 'name:value' lines in between. ReadLineRaw collects bytes into
 * the shared Line builder, so a line cut off at the end of one buffer is completed by the next
 * call. ReadLine normalizes each finished line and ParseBlock collects the lines into arS. The
 * ParseLine, GetBlockName and GetVal methods split the stored lines at the separator and look up
 * values by name.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;

namespace drabetia.share.utils {

	public class CMyNameVal {

        /// <summary>
        /// Lines of the current block, begin and end lines included; kept between ParseBlock calls
        /// and reset only by a begin line when trimming.
        /// </summary>
        public ArrayList arS;
        // default
        public static readonly string markSepDefault = ":";

        private string _MyMarkSep = markSepDefault;
        private string _MarkComment = "#";
        private string _MarkBEGIN = "BEGIN:";
        private string _MarkEND = "END:";
        /// <summary>
        /// Holds a partial line between ReadLineRaw calls.
        /// </summary>
        private StringBuilder Line = new StringBuilder();

        /// <summary>
        /// Short names use 'B:' and 'E:' as markers, long names 'BEGIN:' and 'END:'.
        /// </summary>
        public CMyNameVal(bool UseLongNames) {
            if (UseLongNames) {
                InitLongNames();
            } else {
                InitShortNames();
            }
        }
        public string MarkSep {
            get{ return _MyMarkSep; }
            set{ _MyMarkSep = value; }
        }
        public string MarkComment {
            get{ return _MarkComment; }
            set{ _MarkComment = value; }
        }
        public string MarkBEGIN {
            get{ return _MarkBEGIN; }
            set{ _MarkBEGIN = value; }
        }
        public string MarkEND {
            get{ return _MarkEND; }
            set{ _MarkEND = value; }
        }
        //Init
        public void InitShortNames() {
            this.MarkBEGIN = "B:";
            this.MarkEND = "E:";
        }
        public void InitLongNames() {
            this.MarkBEGIN = "BEGIN:";
            this.MarkEND = "END:";
        }
        /// <summary>
        /// Appends bytes from offset up to but not including count, so count is an end position
        /// rather than a length, and each byte is cast straight to a char with no multi-byte
        /// decoding. On '\n' it drops a trailing '\r' and returns 1, with offset just past the
        /// newline. Running out of bytes returns 0 and keeps the partial line; an exception returns
        /// -2.
        /// </summary>
        public int ReadLineRaw(byte[] buffer, ref int offset, int count) {
            try{
                while (offset < count) {
                    char c = (char)buffer[offset++];
                    if (c == '\n') {
                        if (Line.Length > 0 && Line[Line.Length - 1] == '\r') {
                            this.Line.Length--;
                        }
                        return 1;
                    } else {
                        Line.Append(c);
                    }
                }
                return 0;
            }catch{
                return -2;
            }
        }
        public string ReadLine(byte[] buffer, ref int offset, int count) {
            try{
                if (ReadLineRaw(buffer, ref offset, count) == 1) {
                    string line = Line.ToString();
                    Line.Length = 0;
                    line = line.Trim();
                    // A bare word such as 'Header' becomes 'BEGIN:Header' ('B:Header' with short
                    // names), and the literal 'END' becomes 'END:'. Empty lines, comment lines and
                    // lines that already hold the separator pass through trimmed.
                    if ((line.Length > 0)
                    &&  String.Compare(line, 0, this.MarkComment, 0, this.MarkComment.Length, false) != 0
                    &&  line.IndexOf(this.MarkSep) < 0
                    ){
                        if (String.Compare(line, "END", false) == 0){
                            line += this.MarkSep;
                        }else{
                            line = MarkBEGIN + line;
                        }
                    }
                    return line;
                } else {
                    return null;
                }
            }catch{
                return null;
            }
        }
        /// <summary>
        /// Returns 1 once a line starting with MarkEND is added, 0 when the buffer runs out first,
        /// and -1 on an exception; on 0, arS keeps the lines so far for the next call. With Trim,
        /// empty and comment lines are dropped, a begin line restarts the block and other lines are
        /// ignored until a begin line is seen. With long names, 'Block', 'a:1', 'END' give arS =
        /// ['BEGIN:Block', 'a:1', 'END:'] and return 1.
        /// </summary>
        public int ParseBlock(byte[] buffer, ref int offset, int count, bool Trim) {
            try{
                if (arS == null) {
                    arS = new ArrayList();
                }
                string Line;
                while ((Line = ReadLine(buffer, ref offset, count)) != null) {
                    if (Trim) {
                        if ((Line.Length <= 0) || (String.Compare(Line, 0, this.MarkComment, 0, this.MarkComment.Length, false) == 0))
                        {
                            continue;
                        } else if (String.Compare(Line, 0, this.MarkBEGIN, 0, this.MarkBEGIN.Length, false) == 0) {
                            arS.Clear();
                        } else {
                            if (arS.Count <= 0) continue;
                        }
                    }
                    arS.Add(Line);
                    if (String.Compare(Line, 0, this.MarkEND, 0, this.MarkEND.Length, false) == 0) {
                        return 1;
                    }
                }
                return 0;
            }catch{
                return -1;
            }
        }
        public static void ParseLine(string markSep, string Line, out int idx) {
            try{
                idx = -1;
                if (Line == null || Line.Length <= 0) {
                    return;
                }
                idx = Line.IndexOf(markSep);
            }catch{
                idx = -1;
            }
        }
        public void ParseLine(string Line, out int idx) {
            ParseLine(this.MarkSep, Line, out idx);
        }
        public void ParseLine(int Idx, out int idx) {
            if (arS == null || Idx < 0 || Idx >= arS.Count) {
                idx = -1;
                return;
            }
            this.ParseLine((string)arS[Idx], out idx);
        }
        /// <summary>
        /// Splits at the first separator, so 'a:1:2' gives Name 'a' and Value '1:2'; with no
        /// separator, or one at position 0, Name is the whole line and Value is empty.
        /// </summary>
        public static void ParseLine(string markSep, string Line, out string Name, out string Value) {
            try{
                int idx;
                ParseLine(markSep, Line, out idx);
                if (idx <= 0) {
                    Name = Line;
                    Value = "";
                    return;
                }
                Name = Line.Substring(0, idx);
                Value = Line.Substring(idx + 1);
            }catch{
                Name = "";
                Value = "";
            }
        }
        /// <summary>
        /// Breaks a line into its separated parts, so 'a:b:c' yields 'a', 'b', 'c'. The loop ends
        /// when the remaining value is empty, so a trailing separator adds no empty part.
        /// </summary>
        public static void ParseLine(string markSep, string Line, List<string> NameVal) {
            try{
                NameVal.Clear();
                string Name, Value;
                while (! string.IsNullOrEmpty(Line)){
                    ParseLine(markSep, Line, out Name, out Value);
                    NameVal.Add(Name);
                    Line = Value;
                }
            }catch{
            }
        }
        public void ParseLine(string Line, out string Name, out string Value) {
            ParseLine(this.MarkSep, Line, out Name, out Value);
        }
        public void ParseLine(int Idx, out string Name, out string Value) {
            if (arS == null || Idx < 0 || Idx >= arS.Count) {
                Name = "";
                Value = "";
                return;
            }
            this.ParseLine((string)arS[Idx], out Name, out Value);
        }
        public int GetBlockSize() {
            if (arS == null) {
                return -1;
            }
            return arS.Count;
        }
        public string GetBlockName() {
            return GetBlockName(arS);
        }
        /// <summary>
        /// Returns the text after the begin marker on the first begin line, e.g. 'Block' from
        /// 'BEGIN:Block', or null when there is none.
        /// </summary>
        public string GetBlockName(ArrayList arS) {
            try{
                if (arS == null) {
                    return null;
                }
                foreach (string Line in arS) {
                    if (String.Compare(Line, 0, this.MarkBEGIN, 0, this.MarkBEGIN.Length, false) == 0) {
                        return Line.Substring(this.MarkBEGIN.Length);
                    }
                }
                return null;
            }catch{
                return null;
            }
        }
        /// <summary>
        /// idx must be a position within the line, such as the one ParseLine(Idx, out idx) returns.
        /// </summary>
        public void GetName(int Idx, int idx, out string Name) {
            if (arS == null || Idx < 0 || Idx >= arS.Count) {
                Name = null;
                return;
            }
            Name = ((string)arS[Idx]).Substring(0, idx);
        }
        /// <summary>
        /// Default is returned only when the line has no separator or starts with it; 'a:' returns
        /// an empty string, not Default.
        /// </summary>
        public string GetValString(string Line, string Default)
        {
            string Name, Value;
            int idx;
            this.ParseLine(Line, out Name, out Value);
            this.ParseLine(Line, out idx);
            if (Value == null || idx <= 0){
                return Default;
            }else{
                return Value;
            }
        }
        /// <summary>
        /// Returns the value of the first line whose name equals Name exactly. Names and values are
        /// not trimmed, so 'a :1' has the name 'a '. A null list ends in the catch and gives
        /// Default.
        /// </summary>
        public string GetValString(ArrayList arS, string Name, string Default) {
            try{
                foreach (string Line in arS) {
                    string myName, myValue;
                    this.ParseLine(Line, out myName, out myValue);
                    if (String.Compare(Name, myName, false) == 0) {
                        if (myValue == null) {
                            return Default;
                        }
                        return myValue;
                    }
                }
                return Default;
            }catch{
                return Default;
            }
        }
        /// <summary>
        /// Default is turned into a string and back; a found value that is empty or not numeric
        /// makes Convert.ToInt32 throw.
        /// </summary>
        public int GetValInt32(string Line, int Default) {
            return Convert.ToInt32(this.GetValString(Line, Default.ToString()));
        }
        public int GetValInt32(ArrayList arS, string Name, int Default) {
            return Convert.ToInt32(this.GetValString(arS, Name, Default.ToString()));
        }
        public double GetValDouble(string Line, double Default) {
            return Convert.ToDouble(this.GetValString(Line, Default.ToString()));
        }
        public double GetValDouble(ArrayList arS, string Name, double Default) {
            return Convert.ToDouble(this.GetValString(arS, Name, Default.ToString()));
        }

    };
}
