using System;
using System.Linq;
using drabetia.share.utils;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace lorsadex.data.study
{
	/// <summary>
	/// Where a site is: the body location plus its attribute bits (side, artery or vein, n1..n16).
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class CRegion
	{
		public CRegion()
		{
		}

		public CRegion(eRegionLocation Location, eRegionAttribute LocationAttribute)
		{
			this.Location = Location;
			this.LocationAttribute = LocationAttribute;
		}

		[JsonProperty]
		public eRegionLocation Location { get; set; }

		[JsonProperty]
		public eRegionAttribute LocationAttribute { get; set; }

		/// <summary>
		/// Display text without the side, which callers show apart: e.g. "Ankle Tibial Posterior",
		/// "Digit Toe 1", or "Calf 2" for the n2 site of a location.
		/// </summary>
		public string Description
		{
			get
			{
				string name = Location.FirstName();
				name = Regex.Replace(name, "^(df|dt)([1-5])$", m => (m.Groups[1].Value == "df" ? "Digit Finger " : "Digit Toe ") + m.Groups[2].Value);
				name = Regex.Replace(name, "(?<=[a-z])(?=[A-Z])", " ");
				int n = NAttribute();
				return char.ToUpper(name[0]) + name.Substring(1) + (n > 0 ? " " + n : "");
			}
		}

		/// <summary>
		/// True when any bit of the argument is set.
		/// </summary>
		public bool IsAttribute(eRegionAttribute attribute)
		{
			return (LocationAttribute & attribute) != 0;
		}

		public bool IsLocation(params eRegionLocation[] locations)
		{
			return locations.Contains(Location);
		}

		/// <summary>
		/// 1..16 for the n1..n16 bit set (bits 8 to 23), 0 if none.
		/// </summary>
		public int NAttribute()
		{
			for (int n = 1; n <= 16; n++)
			{
				if (((ulong)LocationAttribute & (1UL << (7 + n))) != 0)
				{
					return n;
				}
			}
			return 0;
		}
	}
}
