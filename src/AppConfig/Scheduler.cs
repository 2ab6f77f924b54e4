/*
 * Runs callbacks after a number of frames or real-time seconds by turning the delay into an
 * absolute due frame or time and storing the callback in one of two sorted queues. Nothing fires
 * on its own: Update must be called regularly, and it drains the time queue first, then the frame
 * queue. Many public methods are aliases that forward to AddAfterSeconds or Clear.
 */
using UnityEngine;

namespace AppConfig
{
  public class Scheduler
  {
    private TimedCallbackQueue<int> mFrameQueue = new TimedCallbackQueue<int> ();
    private TimedCallbackQueue<double> mTimeQueue = new TimedCallbackQueue<double> ();

    //
    // Constructors
    //

    public Scheduler ()
    {
    }

    //
    // Methods
    //

    public void AddAfterFrames (System.Action callback, int frames)
    {
      // The due frame is absolute, so with frames 0 the callback fires at the next Update, even
      // one later in the current frame.
      mFrameQueue.Add (Time.frameCount + frames, callback);
    }

    public void AddAfterSeconds (System.Action callback, double seconds)
    {
      mTimeQueue.Add (App.Core.Global.RealtimeSeconds () + seconds, callback);
    }

    public void Schedule (System.Action callback, float seconds)
    {
      AddAfterSeconds (callback, seconds);
    }

    public void Create (System.Action callback, float seconds) { AddAfterSeconds (callback, seconds); }

    public void Start (System.Action callback, double seconds) { AddAfterSeconds (callback, seconds); }

    public void Destroy () { Clear (); }

    public void StopAll () { Clear (); }

    public void DeactivateImmediately () { Clear (); }

    /// <summary>
    /// Schedules count separate calls, the n-th due at now + delay + interval * n and given n as
    /// its index; delay 1, interval 0.5, count 3 gives now+1, now+1.5 and now+2. A count of zero or
    /// less schedules nothing.
    /// </summary>
    public void AddRepeating (Scheduler.IndexedCallback callback, double delay, double interval, int count)
    {
      // One shared holder keeps the delegate while each invoker adds its own index, so every
      // queued Action is a distinct delegate.
      Scheduler.CallbackHolder holder = new Scheduler.CallbackHolder ();
      holder.Callback = callback;
      int n;
      for (n = 0; n < count; n++) {
        Scheduler.IndexedCallbackInvoker invoker = new Scheduler.IndexedCallbackInvoker();
        invoker.Holder = holder;
        invoker.Index = n;
        mTimeQueue.Add (App.Core.Global.RealtimeSeconds () + delay + interval * (double)n, new System.Action (invoker.Invoke));
      }
    }

    public void Add (System.Action callback, double seconds) { AddAfterSeconds (callback, seconds); }

    public void Reset () { Clear (); }

    public void Clear ()
    {
      mTimeQueue.Clear ();
      mFrameQueue.Clear ();
    }

    public bool IsEmpty ()
    {
      return mTimeQueue.IsEmpty () && mFrameQueue.IsEmpty ();
    }

    public void Remove (System.Action callback)
    {
      mFrameQueue.Remove (callback);
      mTimeQueue.Remove (callback);
    }

    public void Update ()
    {
      mTimeQueue.Update (App.Core.Global.RealtimeSeconds ());
      mFrameQueue.Update (Time.frameCount);
    }

    public delegate void IndexedCallback (int index);

    private sealed class CallbackHolder
    {
      internal Scheduler.IndexedCallback Callback;

      public CallbackHolder ()
      {
      }
    }

    private sealed class IndexedCallbackInvoker
    {
      internal int Index;

      internal Scheduler.CallbackHolder Holder;

      public IndexedCallbackInvoker ()
      {
      }

      internal void Invoke ()
      {
        Holder.Callback (Index);
      }
    }

    public void CancelAll () { Clear (); }

    public void DelayedCall (System.Action callback, double seconds) { AddAfterSeconds (callback, seconds); }
  }
}
