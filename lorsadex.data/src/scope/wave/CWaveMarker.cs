/*
 * A serialisable marker placed at a time offset on a wave, carrying a type and text and identified
 * by a GUID. Json.NET writes its fields rather than its public properties. CloneDeep copies type,
 * GUID, offset and text into a fresh marker. CreateBuddyMarker gives the source a new GUID before
 * cloning, so both markers share that identifier.
 */
using System;
using Newtonsoft.Json;

namespace lorsadex.data.scope.wave
{
    [Serializable()]
    [JsonObject(MemberSerialization.Fields)]
    public class CWaveMarker 
    {
        public CWaveMarker()
        {
            version = 0;
        }
        public int version { get; set; }
        public CWaveMarker(eMarkerType MarkerType) : this()
        {
            this.MarkerType = MarkerType;
        }

        public CWaveMarker CloneDeep()
        {
            return CloneDeep(this, new CWaveMarker(this.MarkerType));
        }
        /// <summary>
        /// Returns dst unchanged when either argument is null; version is not copied.
        /// </summary>
        public CWaveMarker CloneDeep(CWaveMarker src, CWaveMarker dst)
        {
            if (src == null || dst == null)
            {
                return dst;
            }
            dst.MarkerGUID = src.MarkerGUID;
            dst.MarkerType = src.MarkerType;
            dst.OffsetSeconds = src.OffsetSeconds;
            dst.Text = src.Text;
            return dst;
        }
        public static CWaveMarker CreateBuddyMarker(CWaveMarker WaveMarker)
        {
            WaveMarker.MarkerGUID = Guid.NewGuid();
            return WaveMarker.CloneDeep();
        }
        public eMarkerType MarkerType { get; set; }

        public Guid MarkerGUID { get; set; }

        public decimal OffsetSeconds { get; set; }

        public string Text { get; set; }
    }
}
