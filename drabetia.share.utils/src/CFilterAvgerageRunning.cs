/*
 * Keeps a moving average of the last avgOrder samples for each of several channels, and releases a
 * result only once every decimation inputs. Callers feed samples through In and then call Out on
 * the same channel, which returns the scaled average when enough samples have arrived and
 * otherwise hands back the caller's own sample. Arithmetic on the generic T is done through
 * dynamic, so T must support +, -, * and / at run time.
 */
using Microsoft.CSharp;
using System.Runtime.CompilerServices;
using Microsoft.CSharp.RuntimeBinder;

namespace drabetia.share.utils
{
  public class CFilterAvgerageRunning <T>
  {
    /// <summary>
    /// One independent ring buffer and running sum per channel, indexed by the chan argument of the
    /// public methods.
    /// </summary>
    private FilterChan<T>[] filterChannels;

    public CFilterAvgerageRunning(int numChannels, int avgOrder, int decimation = 1, int xInBitKeep = 1)
    {
      InitFilter(numChannels, avgOrder,decimation,xInBitKeep);
    }

    public void InitFilter(int numChannels, int avgOrder, int decimation, int xInBitKeep)
    {
      FiltersOn = true;

      this.numChannels = numChannels;
      this.avgOrder = avgOrder;
      this.decimation = decimation;
      this.xInBitKeep = xInBitKeep;
      filterChannels = new FilterChan<T>[numChannels];
      for (int ichan = 0; ichan < numChannels; ichan++)
      {
        filterChannels[ichan] = new FilterChan<T>(avgOrder,decimation,xInBitKeep); 
      }
      ClearInput();
    }

    public bool FiltersOn { get; set; }
    public int numChannels  { get; private set; }
    public int xInBitKeep { get; set; }
    public int avgOrder { get; private set; }
    public int decimation { get; set; }

    public bool In(int chan, T xIn)
    {
      if ((chan < 0) || (chan >= numChannels))
        return false; // Unsuccessful operation, invalid chan
      return filterChannels[chan].In(xIn);
    }

    public bool OutReady(int chan)
    {
      if ((chan < 0) || (chan >= numChannels))
        return false; // Unsuccessful operation, invalid chan
    // The channel's count starts at decimation and In lowers it by one; with decimation 2, the
    // second In after a reset makes this true.
    return (filterChannels[chan].decimationCount <= 0);
    }

    public void ClearInput()
    {
      for (int ichan = 0; ichan < numChannels; ichan++)
      {
        filterChannels[ichan].ClearInput();
      }
    }

    public T Out(int chan, T xIn)
    {
      if ((chan < 0) || (chan >= numChannels))
        return (dynamic)FilterChan<T>.zero; // Unsuccessful operation, invalid chan
      if (FiltersOn)
      {
        if (OutReady(chan))
        {
          FilterChan<T> channel = filterChannels[chan];
          // Reloads the countdown from the outer decimation property, so a later change to it
          // takes effect here. The channel's own copy, used by ClearInput, keeps the value from
          // InitFilter. xInBitKeep likewise reaches channels only through InitFilter.
          channel.decimationCount = decimation;
          return channel.OutCurrent();
        }
      }
      // If filtering is off or the channel is not ready yet, the input passes through unchanged.
      return xIn;
    }

    


    private class FilterChan<TT>
    {
      int avgOrder;
      int decimation;
      internal TT[] filter;
      internal int filterIdx;
      internal int decimationCount;
      internal TT filterAvg;
      int xInBitKeep;

      internal FilterChan(int avgOrder, int decimation, int xInBitKeep)
      {
        this.avgOrder = avgOrder;
        this.decimation = decimation;
        this.decimationCount = decimation;
        this.xInBitKeep = xInBitKeep;
        filter = new TT[avgOrder];
      }

      internal bool In(TT xIn)
      {
        // Advances the ring slot first; that slot holds the oldest sample, which is then dropped
        // from the sum. This keeps filterAvg equal to the sum of the last avgOrder inputs without
        // rescanning the buffer.
        filterIdx++;
        if (filterIdx >= avgOrder) filterIdx = 0;
        filterAvg += (dynamic)xIn;
        filterAvg -= (dynamic)this.filter[filterIdx];
        filter[filterIdx] = xIn;
        this.decimationCount--;
        return (this.decimationCount <= 0);
      }

      internal void ClearInput()
      {
        filterIdx = 0;
        filterAvg = (dynamic)zero;
        if (this.filter != null)
        {
          for (int iIdx = 0; iIdx < avgOrder; iIdx++)
            filter[iIdx] = (dynamic)zero;
        }
        this.decimationCount = decimation;
      }

      internal T OutCurrent()
      {
        // For integer types, rounds half away from zero before dividing: sum 10, avgOrder 4,
        // xInBitKeep 1 gives (10+2)*1/4 = 3, sum -10 gives -3. The product can overflow T before
        // the division.
        dynamic sum = filterAvg;
        if (typeof(TT) == typeof(float) || typeof(TT) == typeof(double) || typeof(TT) == typeof(decimal))
          return sum * xInBitKeep / avgOrder;
        return (sum >= 0 ? sum + avgOrder / 2 : sum - avgOrder / 2) * xInBitKeep / avgOrder;
      }

      /// <summary>
      /// Boxed int zero, converted to TT through dynamic when the sum and slots are cleared.
      /// </summary>
      static internal object zero = (object)0; // Cached object, object can be casted size specific
    }

  }
}
