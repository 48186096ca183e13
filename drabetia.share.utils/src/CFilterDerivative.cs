namespace drabetia.share.utils
{
  /// <summary>
  /// Running average of first differences of long samples, with optional decimation and scaling
  /// like the averaging filter.
  /// </summary>
  public class CFilterDerivative
  {
    private FilterChan[] filterChannels;

    public CFilterDerivative(int numChannels, int avgOrder = 1, int decimation = 1, int xInBitKeep = 1)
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
      filterChannels = new FilterChan[numChannels];
      for (int ichan = 0; ichan < numChannels; ichan++)
      {
        filterChannels[ichan] = new FilterChan(avgOrder,decimation,xInBitKeep); 
      }
      ClearInput();
    }

    public bool FiltersOn { get; set; }
    public int numChannels  { get; private set; }
    public int xInBitKeep { get; set; }
    public int avgOrder { get; private set; }
    public int decimation { get; set; }

    public bool In(int chan, long xIn)
    {
      if ((chan < 0) || (chan >= numChannels))
        return false; // Unsuccessful operation, invalid chan
      return filterChannels[chan].In(xIn);
    }

    public bool OutReady(int chan)
    {
      if ((chan < 0) || (chan >= numChannels))
        return false; // Unsuccessful operation, invalid chan
    return (filterChannels[chan].decimationCount <= 0);
    }

    public void ClearInput()
    {
      for (int ichan = 0; ichan < numChannels; ichan++)
      {
        filterChannels[ichan].ClearInput();
      }
    }

    /// <summary>
    /// An invalid channel returns 0, so callers cannot tell it apart from a zero slope.
    /// </summary>
    public long Out(int chan, long xIn)
    {
      if ((chan < 0) || (chan >= numChannels))
        return (long)0; // Unsuccessful operation, invalid chan
      if (FiltersOn)
      {
        if (OutReady(chan))
        {
          FilterChan channel = filterChannels[chan];
          channel.decimationCount = decimation;
          return channel.OutCurrent();
        }
      }
      return xIn;
    }

    


    private class FilterChan
    {
      int avgOrder;
      int decimation;
      internal long[] filter;
      internal int filterIdx;
      internal int decimationCount;
      internal long filterAvg;
      internal long xInLast;
      int xInBitKeep;

      internal FilterChan(int avgOrder, int decimation, int xInBitKeep)
      {
        this.avgOrder = avgOrder;
        this.decimation = decimation;
        this.decimationCount = decimation;
        this.xInBitKeep = xInBitKeep;
        filter = new long[avgOrder];
      }

      /// <summary>
      /// The first sample after construction differences against 0, since xInLast starts at 0 and
      /// ClearInput does not reset it.
      /// </summary>
      internal bool In(long xIn)
      {
        long xInPrev = xInLast;
        xInLast = xIn;  // Cache it for later
        xIn -= xInPrev;  // Make a differential change in input signal
        filterIdx++;
        if (filterIdx >= avgOrder) filterIdx = 0;
        // Sum covers the latest avgOrder differences; inputs 0, 4, 10 with avgOrder 2 leave
        // differences 4 and 6, sum 10.
        filterAvg += xIn;
        filterAvg -= this.filter[filterIdx];
        filter[filterIdx] = xIn;
        this.decimationCount--;
        return (this.decimationCount <= 0);
      }

      internal void ClearInput()
      {
        filterIdx = 0;
        filterAvg = 0;
        if (this.filter != null)
        {
          for (int iIdx = 0; iIdx < avgOrder; iIdx++)
            filter[iIdx] = 0;
        }
        this.decimationCount = decimation;
      }

      internal long OutCurrent()
      {
        // Rounded mean difference times xInBitKeep: sum 10, avgOrder 2, xInBitKeep 1 gives
        // (10+1)/2 = 5.
        return ((filterAvg >= 0 ? filterAvg + avgOrder / 2 : filterAvg - avgOrder / 2) * xInBitKeep / avgOrder);
      }
    }
  }
}
