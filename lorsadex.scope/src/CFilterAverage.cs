/*
 * Averages samples in blocks, optionally trimmed. In appends raw samples to a list, and OutReady
 * reports once at least avgOrder have arrived. Out sorts the list when medianDrop is set, discards
 * up to medianDrop values from each end, returns the rounded mean as an int and empties the list.
 * InitFilter must run first, because it creates the list and turns filtering on. When filtering is
 * off or the list is empty, Out just truncates the sample passed to it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using drabetia.share.utils;

namespace lorsadex.scope
{
    internal class CFilterAverage	// nothing to do with CFilterDevice...
    {
        internal bool FiltersOn { get; set; }
        internal int avgOrder { get; set; }
        internal int medianDrop { get; set; }
        List<double> filter;

        internal void InitFilter(int avgOrder, int medianDrop)
        {
            FiltersOn = true;
            this.avgOrder = avgOrder;
            this.medianDrop = medianDrop;
            filter = new List<double>();
        }

        internal void In(double xIn)
        {
            filter.Add(xIn);
        }

        internal bool OutReady()
        {
            return (filter.Count >= avgOrder);
        }

        internal void ClearInput()
        {
            filter.RemoveRange(0, filter.Count);
        }

        internal int Out(double xIn)
        {
            if (FiltersOn && filter.Count > 0)
            {
                int cnt = filter.Count;
                int startAt = 0;

                int endAt = cnt;
                double sum = 0;

                if (medianDrop > 0)
                {
                    filter.Sort();
                    // Each end is trimmed only while more than medianDrop values remain. Example:
                    // 5 sorted values with medianDrop 2 first lose the top two (cnt 3, endAt 3),
                    // then the bottom two (cnt 1, startAt 2), leaving only filter[2], the median.
                    if (cnt > medianDrop)
                    {
                        cnt -= medianDrop;
                        endAt -= medianDrop;
                    }
                    if (cnt > medianDrop)
                    {
                        cnt -= medianDrop;
                        startAt += medianDrop;
                    }
                }

                for (int i = startAt; i < endAt; i++)
                {
                    sum += filter[i];
                }

                // The rounding term is half of avgOrder, away from zero, not half of the count
                // actually averaged. Example: sum 10, avgOrder 4, cnt 4 gives (10+2)/4 = 3, sum -10 gives -3.
                int xOut = (int)((sum >= 0 ? sum + avgOrder / 2 : sum - avgOrder / 2) / cnt);

                ClearInput();

                return xOut;
            }
            else
            {
                return (int)xIn;
            }
        }
    }
}
