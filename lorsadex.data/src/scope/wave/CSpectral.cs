/*
 * Keeps a fixed-size ring buffer of spectral sample byte arrays for one wave, taking its capacity,
 * sample rate and time/distance conversions from that wave. Enqueue writes at the head and wraps
 * around. Readers pull from the tail, or from their own cursor, until they meet the head.
 * DataFromIndexHead looks back from the newest sample. Capacity comes from the wave, so the wave
 * must be set before Init allocates the list.
 */
using System;
using System.Collections.Generic;

namespace lorsadex.data.scope.wave
{
   //
    // Summary:
    //     Each wave also owns a spectral (e.g. PW or CW duplex)
   public class CSpectral
    {
        private int _TotalSeen;
        /// <summary>
        /// Counts how often the head wrapped onto the tail; the tail is not moved, so after an
        /// overflow head equals tail and readers see an empty buffer.
        /// </summary>
        public int BufOverFlow;

        protected int BufHead;
        protected int BufTail;
        protected int BufSizeSeconds;
        protected List<byte[]> Buf;

        protected CWave _wave;

        private CSpectral()
        {
            Buf = null;
            Clear();
        }

        public CSpectral(CWave waveDoppler) : this()
        {
            _wave = waveDoppler;
            Init();
            Clear();
        }
        public int version { get; set; }

        public void Init()
        {
            // Only reserves capacity; Enqueue fills slots lazily.
            Buf = new List<byte[]>(BufSize);
        }

        public void Clear()
        {
            _TotalSeen = 0;
            BufHead = 0;
            BufTail = BufHead;
            BufOverFlow = 0;
        }

        public void Enqueue(byte[] Sample)
        {
            if (Buf != null)
            {
                // The list starts with no elements, so it is padded with nulls until the head
                // index exists.
                while (BufHead >= Buf.Count)
                {
                    Buf.Add(null);
                }
                Buf[BufHead] = Sample;
                IncHeadIndex();
                // Saturates instead of wrapping negative.
                if (_TotalSeen < int.MaxValue)
                {
                    _TotalSeen++;
                }
            }
        }

        public decimal SampleRate => this._wave.SampleRate;

        
        public int TotalSeen => _TotalSeen;
        public int TotalSamples()
        {
            if (Buf == null)
            {
                return 0;
            }

            // -1, because we don't want to roll-over head and walk into tail
            int max = BufSize - 1;

            if (TotalSeen < max)
            {
                return TotalSeen;
            }

            return max;
        }
        public decimal TotalSamplesSeconds()
        {
            // For example, 500 samples at a rate of 100 give 5 seconds.
            return this.TotalSamples() / this.SampleRate;
        }
        public bool Dequeue(ref byte[] Sample)
        {
            return Dequeue(out Sample, ref BufTail);
        }
        /// <summary>
        /// Walks a caller-owned cursor and leaves the shared tail alone, unless BufTail itself is
        /// passed, as the one-argument overload does.
        /// </summary>
        public bool Dequeue(out byte[] Sample, ref int BufIdx)
        {
            if (Buf == null || BufIdx == BufHead)
            {
                Sample = null;
                return false;
            }
            Sample = Buf[BufIdx];
            IncBufIndex(ref BufIdx);
            return true;
        }
        /// <summary>
        /// Places the tail index samples behind the head and returns the count actually used after
        /// clamping.
        /// </summary>
        public int ResetTailPtr(int index)
        {
            BufTail = this.IndexFromHead(ref index);
            return (index);
        }

        private void IncHeadIndex()
        {
            IncBufIndex(ref BufHead);
            // Hitting the tail means the oldest unread data is now overwritten.
            if (BufHead == BufTail)
            {
                BufOverFlow++;
            }
        }

        private void IncTailIndex()
        {
            if (BufTail != BufHead)
            {
                IncBufIndex(ref BufTail);
            }
        }

        private void IncBufIndex(ref int index)
        {
            if (++index >= BufSize)
            {
                index = 0;
            }
        }

        /// <summary>
        /// Index 0 is the newest sample: it becomes 1, one slot behind the head. With BufSize 10
        /// and BufHead 3, index 4 becomes 5 and maps to 10-(5-3)=8. An empty buffer clamps the
        /// index to 0 and returns null.
        /// </summary>
        public byte[] DataFromIndexHead(int index)
        {
            index++;
            int head = IndexFromHead(ref index);
            if (head < 0 || index <= 0)
            {
                return null;
            }
            return Buf[head];
        }

        /// <summary>
        /// Counts back index slots from the head, clamping index to the number of valid samples and
        /// writing the clamped value back to the caller.
        /// </summary>
        private int IndexFromHead(ref int index)
        {
            // The the total number of valid samples
            int maxRange = TotalSamples();

            if (index > maxRange)
            {
                index = maxRange;
            }

            int ret;
            if (index <= BufHead)
            {
                ret = BufHead - index;
            }
            else
            {
                ret = BufSize - (index - BufHead);
            }
            return ret;
        }

        public int IndexFromSeconds(decimal seconds)
        {
            return this._wave.IndexFromSeconds(seconds);
        }
        public decimal OffsetMM(decimal OffsetSeconds)
        {
            return _wave.OffsetMM(OffsetSeconds);
        }
        public decimal OffsetSeconds(decimal OffsetMM)
        {
            return _wave.OffsetSeconds(OffsetMM);
        }

        protected int BufSize => _wave.BufSize;
    }
}
