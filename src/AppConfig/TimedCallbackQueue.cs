/*
 * Keeps callbacks in a list sorted by due key, folding callbacks with an equal key into one
 * multicast delegate. Update fires every entry whose key is at or before the given now, smallest
 * key first.
 */
using System;
using System.Collections.Generic;
using App.Core;

namespace AppConfig
{
  class TimedCallbackQueue<T0> where T0 : IComparable
  {
    private SortedList<T0, Action> mCallbacks = new SortedList<T0, Action>();

    public TimedCallbackQueue ()
    {
    }

    public void Add (T0 key, Action callback)
    {
      Action combined;
      if (mCallbacks.TryGetValue (key, out combined)) {
        combined += callback;
        mCallbacks.Remove (key);
      }
      else {
        combined = callback;
      }
      if (combined != null) {
        mCallbacks.Add (key, combined);
      }
      else {
        Global.Fail ("Timer.Add(): can't add empty callback");
      }
    }

    public void Clear ()
    {
      mCallbacks.Clear ();
    }

    public bool IsEmpty ()
    {
      return mCallbacks.Count <= 0;
    }

    public void Remove (Action callback)
    {
      for (int index = mCallbacks.Count - 1; index >= 0; index--) {
        Action combined = mCallbacks.Values [index];
        // Delegate subtraction drops only the last occurrence, so the loop repeats until nothing
        // changes; an emptied entry is removed, and walking backwards keeps RemoveAt from shifting
        // indices not yet visited.
        Action remaining = combined - callback;
        while (remaining != null && remaining != combined) {
          combined = remaining;
          remaining = combined - callback;
        }
        if (remaining == null) {
          mCallbacks.RemoveAt (index);
        }
        else {
          mCallbacks [mCallbacks.Keys [index]] = remaining;
        }
      }
    }

    public void Update (T0 now)
    {
      while (mCallbacks.Count > 0) {
        if (mCallbacks.Keys [0].CompareTo (now) > 0) {
          return;
        }
        Action callback = mCallbacks.Values [0];
        // The entry is removed before invoking, so a callback may add entries, and any due at or
        // before now also run in this same loop.
        mCallbacks.RemoveAt (0);
        if (callback != null) {
          callback ();
        }
        else {
          Global.Fail ("Timer.Update(): callback is null");
        }
      }
    }
  }
}
