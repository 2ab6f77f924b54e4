/*
 * Measures seconds elapsed since a marked moment, on either real time or Unity game time as chosen
 * by the TimeBase given to the constructor. Mark must be called before ElapsedSinceMark, and
 * Offset shifts an existing mark but leaves an unset one unset.
 */
using System;
using App.Core;
using AppConfig;
using UnityEngine;

namespace Achievements
{
  public class ElapsedTimer
  {
    private TimeBase mTimeBase;

    private Nullable<double> mTimestamp;

    //
    // Constructors
    //

    public ElapsedTimer (TimeBase timeBase)
    {
      mTimeBase = timeBase;
    }

    //
    // Methods
    //

    public double ElapsedSinceMark ()
    {
      Nullable<double> timestamp = mTimestamp;
      if (!timestamp.HasValue) {
        Global.Fail ("no timestamp set");
        return 0.0;
      }
      return GetTime () - mTimestamp.Value;
    }

    public void Mark ()
    {
      mTimestamp = new Nullable<double> (GetTime ());
    }

    /// <summary>
    /// A positive delta moves the mark later, so the elapsed result shrinks: mark at 10, Offset(2),
    /// now 15 gives 3.
    /// </summary>
    public void Offset (double delta)
    {
      ElapsedTimer timer = this;
      Nullable<double> current = timer.mTimestamp;
      Nullable<double> result;
      if (current.HasValue) {
        result = new Nullable<double> (current.Value + delta);
      }
      else {
        result = null;
      }
      timer.mTimestamp = result;
    }

    private double GetTime ()
    {
      switch (mTimeBase) {
      case TimeBase.REALTIME:
        return Global.RealtimeSeconds ();
        
      case TimeBase.GAMETIME:
        return Time.time;
        
      default:
        Global.Fail ("invalid value in mTimeBase");
        return 0.0;
      }
    }
  }
}
