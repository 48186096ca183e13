using System;
using System.Collections.Generic;
using System.Text;
using drabetia.share.utils;
using drabetia.share.devstream;

namespace lorsadex.scope.devices
{
    public class CSyncStreamAscii : CSyncStream
    {
        #region Public/Private Members
        private bool _IsFrameSynced;
        private StringBuilder lineBuffer;
        public List<string> NameValParsed = new List<string>();
        private char[] valSeperator = new char[] { ',' };
        #endregion

        // module.Name
        public string Name { get { return NameVal(0); } }

        // module.Val
        public string Val { get { return NameVal(1); } }

        public CSyncStreamAscii() : this(null) { }

        /// <summary>
        /// Uses a 1-byte buffer so each stream read yields exactly one character.
        /// </summary>
        public CSyncStreamAscii(CDevStream devStream) : base(1, devStream)
        {
            _IsFrameSynced = false;
            lineBuffer = new StringBuilder();
        }

        // get whether we're synced to the stream.
        public override bool IsFrameSynced()
        {
            return _IsFrameSynced;
        }

        // returns the parsed field at idx, or empty if there is none
        public string NameVal(int idx)
        {
            if (NameValParsed.Count <= idx)
            {
                return "";
            }
            else
            {
                return NameValParsed[idx];
            }
        }

        // returns the StringBuilder converted String
        public string LineBuffer
        {
            get { return lineBuffer.ToString(); }
        }

        // clear frame buffer and return to normal state.
        public override void ClearFrameBuffer()
        {
            _IsFrameSynced = false;
            if (lineBuffer != null)
            {
                // Clearing the buffer unlocks Read; NameValParsed keeps its old fields until the
                // next line is parsed.
                lineBuffer.Length = 0;
            }
        }

        public override int Read()
        {
            try
            {
                if (this.devStream != null && (!IsFrameSynced()))
                {
                    // read one byte at a time until a full line arrives
                    while (this.devStream.Read(this._frameBuffer, 0, this._frameBuffer.Length) > 0)
                    {
                        // The newline is never appended, but a "\r" before it would stay in the
                        // line.
                        if (this._frameBuffer[0] == '\n') // newline
                        {
                            // we read a whole line; change framesynced status to true and handling parsing into this.NameValParsed
                            this._IsFrameSynced = true;

                            string line = lineBuffer.ToString();
                            CMyNameVal.ParseLine(":", line, NameValParsed);
                            break;
                        }
                        else // accumulate the line's characters
                        {
                            // Each byte is cast directly to a char, so multi-byte UTF-8 text is
                            // not decoded.
                            lineBuffer.Append((char)this._frameBuffer[0]);
                            // A line of 4096 characters with no newline is discarded, and the read
                            // stops unsynced.
                            if (lineBuffer.Length < 4096)          // guard against bad firmware
                            {
                                continue;
                            }
                            else
                            {
                                lineBuffer.Length = 0;
                                break;
                            }
                        }
                    }
                }

                // Returns the length of the pending line, which stays unchanged after a sync until
                // ClearFrameBuffer runs.
                return lineBuffer.Length;
            }
            catch
            {
                return -1;
            }
        }

        // helper fn to convert a comma separated value into a list of ints
        public List<int> SplitInt(string val)
        {
            List<int> li = new List<int>();
            if (!(string.IsNullOrEmpty(val)))
            {
                // Empty entries are skipped, so "1,,2" yields [1, 2].
                string[] ns = val.Split(valSeperator, StringSplitOptions.RemoveEmptyEntries);

                if (ns != null)
                {
                    foreach (string n in ns)
                    {
                        try
                        {
                            // Entries that do not parse are logged and skipped, so the list can be
                            // shorter than the number of fields.
                            li.Add(int.Parse(n));
                        }
                        catch (Exception e)
                        {
                            CLogger.Log.Error(e);
                        }
                    }
                }
            }

            return li;
        }
    }
}
