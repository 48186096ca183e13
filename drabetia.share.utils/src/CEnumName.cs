using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace drabetia.share.utils
{
    /// <summary>
    /// Enum names as first declared. Where several names share a value (aliases), ToString and
    /// Enum.GetName may return any of them.
    /// </summary>
    public static class CEnumName
    {
        /// <summary>
        /// The first declared name of the value; for a [Flags] value with no name of its own, the
        /// first declared names of its parts, joined by ", " as ToString does.
        /// </summary>
        public static string FirstName(this Enum value)
        {
            Type type = value.GetType();
            var names = type.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Select(f => (f.Name, Bits: Bits(f.GetValue(null)))).GroupBy(f => f.Bits).Select(g => g.First()).ToList();
            ulong bits = Bits(value);
            string name = names.FirstOrDefault(f => f.Bits == bits).Name;
            if (name != null || bits == 0 || !type.IsDefined(typeof(FlagsAttribute), false))
                return name ?? value.ToString();
            var parts = new List<string>();
            foreach (var f in names.Where(f => f.Bits != 0).OrderByDescending(f => f.Bits))
            {
                if ((bits & f.Bits) == f.Bits)
                {
                    parts.Insert(0, f.Name);
                    bits &= ~f.Bits;
                }
            }
            return bits == 0 ? string.Join(", ", parts) : value.ToString();
        }

        static ulong Bits(object value)
        {
            return Convert.GetTypeCode(value) == TypeCode.UInt64 ? Convert.ToUInt64(value) : unchecked((ulong)Convert.ToInt64(value));
        }
    }
}
