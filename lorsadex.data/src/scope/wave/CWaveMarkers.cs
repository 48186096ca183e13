/*
 * Holds the markers placed on a wave, which Newtonsoft.Json persists from fields. Markers that
 * share a MarkerGUID form buddy pairs: GetMarker finds the first marker of a type, GetBuddyMarker
 * finds its partner, and the pair helpers order the two by OffsetSeconds. Other members clone the
 * list, compute window bounds from the offsets and shift all markers.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lorsadex.data.scope.wave
{
	[Serializable]
	[JsonObject(MemberSerialization.Fields)]
	public class CWaveMarkers
    {
		public CWaveMarkers()
		{
			version = 0;
		}

		public int version { get; set; }

		public CWaveMarkers CloneDeep()
		{
			return CloneDeep(this, new CWaveMarkers());
		}

		/// <summary>
		/// Appends clones of src's markers to dst without clearing dst. Nothing else is copied, so
		/// version stays as dst had it.
		/// </summary>
		public CWaveMarkers CloneDeep(CWaveMarkers src, CWaveMarkers dst)
		{
			if ((src == null) || (dst == null))
			{
				return dst;
			}
			if (src.WaveMarkers != null)
			{
				foreach (CWaveMarker WaveMarker in src.WaveMarkers)
				{
					dst.AddMarker(WaveMarker.CloneDeep());
				}
			}
			return dst;
		}

		public List<CWaveMarker> WaveMarkers { get; set; }

		public void VerifyAtLeastOneMarker()
		{
			if (WaveMarkers == null)
			{
				WaveMarkers = new List<CWaveMarker>();
			}
			if (WaveMarkers.Count <= 0)
			{
				// An empty or null list gains a single Offset marker.
				WaveMarkers.Add(new CWaveMarker(eMarkerType.Offset));
			}
		}

		public void AddMarker(CWaveMarker WaveMarker)
		{
			if (WaveMarkers == null)
			{
				WaveMarkers = new List<CWaveMarker>();
			}
			WaveMarkers.Add(WaveMarker);
		}

		public CWaveMarker GetFirstMarker()
		{
			if ((WaveMarkers == null) || (WaveMarkers.Count <= 0))
			{
				return null;
			}
			return WaveMarkers[0];
		}

		public CWaveMarker GetMarker(eMarkerType MarkerType)
		{
			if (WaveMarkers != null)
			{
				foreach (CWaveMarker WaveMarker in WaveMarkers)
				{
					if (WaveMarker.MarkerType == MarkerType)
					{
						return WaveMarker;
					}
				}
			}
			return null;
		}

		public CWaveMarker GetBuddyMarker(CWaveMarker BuddyMarker)
		{
			if ((WaveMarkers != null) && (BuddyMarker != null))
			{
				foreach (CWaveMarker WaveMarker in WaveMarkers)
				{
					// The reference check skips the marker itself, so only a different list entry
					// with the same GUID counts as a buddy.
					if ((WaveMarker.MarkerGUID == BuddyMarker.MarkerGUID) && !ReferenceEquals(WaveMarker, BuddyMarker))
					{
						return WaveMarker;
					}
				}
			}
			return null;
		}

		public bool GetBuddyMarkerPair(eMarkerType MarkerType, out CWaveMarker BuddyMarker1, out CWaveMarker BuddyMarker2)
		{
			BuddyMarker1 = GetMarker(MarkerType);
			BuddyMarker2 = GetBuddyMarker(BuddyMarker1);
			return (BuddyMarker1 != null) && (BuddyMarker2 != null);
		}

		public CWaveMarker GetBuddyMarkerRight(eMarkerType MarkerType)
		{
			CWaveMarker WaveMarker1;
			CWaveMarker WaveMarker2;
			// Returns the pair member with the smaller offset. With no buddy or with equal
			// offsets, it returns the first marker of the type, which may be null.
			if (GetBuddyMarkerPair(MarkerType, out WaveMarker1, out WaveMarker2) && (WaveMarker2.OffsetSeconds < WaveMarker1.OffsetSeconds))
			{
				return WaveMarker2;
			}
			return WaveMarker1;
		}

		public CWaveMarker GetBuddyMarkerLeft(eMarkerType MarkerType)
		{
			CWaveMarker WaveMarker1;
			CWaveMarker WaveMarker2;
			// Works like GetBuddyMarkerRight but prefers the larger offset.
			if (GetBuddyMarkerPair(MarkerType, out WaveMarker1, out WaveMarker2) && (WaveMarker2.OffsetSeconds > WaveMarker1.OffsetSeconds))
			{
				return WaveMarker2;
			}
			return WaveMarker1;
		}

		/// <summary>
		/// Returns the absolute difference of the two offsets; both markers must be non-null.
		/// </summary>
		public decimal GetDistance(CWaveMarker WaveMarker1, CWaveMarker WaveMarker2)
		{
			if (WaveMarker1.OffsetSeconds > WaveMarker2.OffsetSeconds)
			{
				return WaveMarker1.OffsetSeconds - WaveMarker2.OffsetSeconds;
			}
			return WaveMarker2.OffsetSeconds - WaveMarker1.OffsetSeconds;
		}

		/// <summary>
		/// An Offset marker's offset wins. Otherwise the result is the earlier measurement marker
		/// minus 10 s, floored at 0: offsets 25 and 40 give 15, and offsets 5 and 30 give 0. With
		/// neither, the result is 0.
		/// </summary>
		public decimal WaveWindowSeconds()
		{
			CWaveMarker WaveMarker = GetMarker(eMarkerType.Offset);
			if (WaveMarker != null)
			{
				return WaveMarker.OffsetSeconds;
			}
			WaveMarker = GetMarker(eMarkerType.Measurement);
			if (WaveMarker != null)
			{
				CWaveMarker BuddyMarker = GetBuddyMarker(WaveMarker);
				if (BuddyMarker != null)
				{
					decimal WindowSeconds = (WaveMarker.OffsetSeconds > BuddyMarker.OffsetSeconds) ? BuddyMarker.OffsetSeconds : WaveMarker.OffsetSeconds;
					WindowSeconds -= 10.0M;
					if (WindowSeconds < 0.0M)
					{
						WindowSeconds = 0.0M;
					}
					return WindowSeconds;
				}
			}
			return 0.0M;
		}

		public void GetWaveWindowSecondsMinMax(out decimal minSeconds, out decimal maxSeconds)
		{
			minSeconds = decimal.MaxValue;
			maxSeconds = decimal.MinValue;
			foreach (CWaveMarker wm in WaveMarkers ?? Enumerable.Empty<CWaveMarker>())
			{
				if (wm == null)
				{
					continue;
				}
				if (minSeconds > wm.OffsetSeconds)
				{
					minSeconds = wm.OffsetSeconds;
				}
				if (maxSeconds < wm.OffsetSeconds)
				{
					maxSeconds = wm.OffsetSeconds;
				}
			}
			// Max is floored at 0. Because that only raises it, min ends above max only when there
			// were no markers, and then both become 0.
			if (maxSeconds < 0)
			{
				maxSeconds = 0;
			}
			if (minSeconds > maxSeconds)
			{
				minSeconds = maxSeconds;
			}
		}

		public void AdjustWaveMarkers(decimal adjustSeconds)
		{
			foreach (CWaveMarker wm in WaveMarkers ?? Enumerable.Empty<CWaveMarker>())
			{
				if (wm == null)
				{
					continue;
				}
				wm.OffsetSeconds += adjustSeconds;
			}
		}
	}
}
