/*
 * Delays each channel's input by one sample using a small ring buffer per channel. In stores the
 * newest value and remembers the slot written before it, so Out returns the value from the
 * previous In call. With avgOrder 1 there is only one slot, and Out returns the latest input.
 * Reset fills every slot with each channel's last input, so output continues from that value
 * instead of from the reset value.
 */
namespace drabetia.share.utils
{
  public class CFilterDelay<T>
  {
    private FilterChan[] filterChannels;

    public CFilterDelay(int numChannels, int avgOrder)
    {
      InitFilter(numChannels, avgOrder);
    }

    public void InitFilter(int numChannels, int avgOrder)
    {
      FiltersOn = true;

      this.numChannels = numChannels;
      this.avgOrder = avgOrder;
      filterChannels = new FilterChan[numChannels];
      for (int ichan = 0; ichan < numChannels; ichan++)
      {
        filterChannels[ichan] = new FilterChan(avgOrder);
      }
      ClearInput();
    }

    public bool FiltersOn { get; set; }
    public int numChannels { get; private set; }
    public int avgOrder { get; private set; }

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
      return filterChannels[chan].OutReady();
    }

    public void ClearInput(T resetValue)
    {
      for (int ichan = 0; ichan < numChannels; ichan++)
      {
        filterChannels[ichan].ClearInput(resetValue);
      }
    }

    public void ClearInput()
    {
      ClearInput(default(T));
    }

    public void Reset()
    {
      for (int ichan = 0; ichan < numChannels; ichan++)
      {
        filterChannels[ichan].ResetInputToLastIn();
      }
    }

    public T Out(int chan, T xIn)
    {
      // An invalid channel yields default(T) instead of throwing.
      if ((chan < 0) || (chan >= numChannels))
        return (T)default(T); // Unsuccessful operation, invalid chan
      if (FiltersOn)
      {
        if (OutReady(chan))
        {
          return filterChannels[chan].OutCurrent();
        }
      }
      // Because OutReady is always true, this pass-through is reached only when FiltersOn is
      // false.
      return xIn;
    }


    private class FilterChan
    {
      int avgOrder;
      internal T[] filter;
      internal int filterIdxPrevious;
      internal int filterIdx;

      internal FilterChan(int avgOrder)
      {
        this.avgOrder = avgOrder;
        filter = new T[avgOrder];
      }

      internal void IncFilterIdx()
      {
        // Records the slot of the previous write before moving on. With avgOrder 3, In(a) writes
        // slot 1 and In(b) writes slot 2, leaving the previous index at 1, so OutCurrent returns
        // a.
        filterIdxPrevious = filterIdx;
        filterIdx++;
        if (filterIdx >= avgOrder) filterIdx = 0;
      }

      internal bool In(T xIn)
      {
        IncFilterIdx();
        filter[filterIdx] = xIn;
        return true;
      }

      internal void ClearInput(T resetValue)
      {
        // Both indices go to 0, so the next Out returns resetValue until two inputs have arrived.
        filterIdx = 0;
        filterIdxPrevious = 0;
        if (this.filter != null)
        {
          for (int iIdx = 0; iIdx < avgOrder; iIdx++)
            filter[iIdx] = resetValue;
        }
      }

      internal void ClearInput()
      {
        ClearInput(default(T));
      }

      internal void ResetInputToLastIn()
      {
        // Reads the newest sample before ClearInput moves the index back to 0.
        ClearInput(OutLastIn());
      }

      internal T OutCurrent()
      {
        return filter[filterIdxPrevious];
      }

      internal T OutLastIn()
      {
        return filter[filterIdx];
      }

      internal bool OutReady()
      {
        return true;
      }

    }

  }
}
