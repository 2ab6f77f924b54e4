/*
 * Records and replays a frame-based input stream. Key events (frame, key, value) and Vec3 state
 * snapshots are appended in frame order, each storing its FrameDelta from the previous entry, and
 * both lists are serialized with protobuf. Playback keeps one read cursor per list: ReadEvent and
 * ReadState hand out the entry at the cursor only when its frame equals the requested one, while
 * SeekEvent, SeekState and their Back variants move the cursors. The last frame given to a read, a
 * backward seek or Rewind is remembered, and TrimToFrame cuts both lists there so recording can
 * resume. Searches and trimming assume ascending frame order.
 */
using System;
using System.Collections.Generic;
using Achievements;
using App.Core;
using ProtoBuf;

namespace AdGeometry
{
    /// <summary>
    /// The ProtoMember numbers here and in the nested structs are the field tags of the serialized
    /// form, so they must stay unchanged for data already written. Fields without a tag, including
    /// the cursors and remembered frames, are not serialized.
    /// </summary>
    [ProtoContract]
    public class KeyEventStream
    {
        [ProtoContract]
        public struct KeyEvent
        {
            [ProtoMember(1)]
            public int Frame;

            /// <summary>
            /// Frame minus the previous entry's frame, or the frame itself for the first entry.
            /// </summary>
            [ProtoMember(2)]
            public int FrameDelta;

            [ProtoMember(3)]
            public int Key;

            [ProtoMember(4)]
            public float Value;
        }

        [ProtoContract]
        public struct KeyState
        {
            [ProtoMember(1)]
            public int Frame;

            [ProtoMember(2)]
            public int FrameDelta;

            [ProtoMember(3)]
            public Vec3 State;
        }

        private const int CurrentVersion = 2;

        public const char EndMarker = 'ÿ';

        [ProtoMember(2)]
        protected List<KeyEvent> events = new List<KeyEvent>();

        /// <summary>
        /// Last frame given to ReadEvent, SeekEventBack or Rewind; TrimToFrame removes events at or
        /// after it.
        /// </summary>
        private int eventFrame;

        /// <summary>
        /// Counterpart of eventFrame for states, set by ReadState, SeekStateBack and Rewind.
        /// </summary>
        private int stateFrame;

        [ProtoMember(3)]
        protected int serializedEventCount;

        protected int eventIndex;

        [ProtoMember(5)]
        protected List<KeyState> states = new List<KeyState>();

        protected int stateIndex;

        private int formatVersion;

        [ProtoMember(4)]
        protected int serializedStateCount;

        public KeyEventStream()
            : base()
        {
            FormatVersion = 2;
        }

        public int EventCount()
        {
            return events.Count;
        }

        public KeyEvent GetEvent(int index)
        {
            return events[index];
        }

        [ProtoMember(1)]
        public int FormatVersion
        {
            get { return formatVersion; }
            protected set { formatVersion = value; }
        }

        /// <summary>
        /// Re-adds every event and state through AddEvent and AddState, so FrameDelta values are
        /// recomputed against this stream's last entries. Cursors are not moved, and a null stream
        /// adds nothing.
        /// </summary>
        public void AppendFrom(ref KeyEventStream other)
        {
            if (other != null)
            {
                for (int i = 0; i < other.GetEvents().Count; i++)
                {
                    KeyEvent keyEvent = other.GetEvents()[i];
                    AddEvent(keyEvent.Frame, keyEvent.Key, keyEvent.Value);
                }
                for (int i = 0; i < other.states.Count; i++)
                {
                    AddState(other.states[i].Frame, other.states[i].State);
                }
            }
        }

        /// <summary>
        /// Empties both lists and sets the cursors and serialized counts to 0; the remembered
        /// frames and FormatVersion are kept.
        /// </summary>
        public void Reset()
        {
            eventIndex = 0;
            stateIndex = 0;
            serializedEventCount = 0;
            serializedStateCount = 0;
            events.Clear();
            states.Clear();
        }

        public void Rewind(int frame)
        {
            eventFrame = frame;
            stateFrame = frame;
            TrimToFrame();
        }

        /// <summary>
        /// Walks each list from the end, removing entries whose frame is at or after the remembered
        /// frame and stopping at the first earlier one. Events at [10, 20, 30] cut at 20 lose 30
        /// and 20. Because some were removed, two key 255 events with values 1 then 0 are appended
        /// at the surviving last frame 10 (or 0 if none survive), giving [10, 10, 10]. Both cursors
        /// end past the last entry.
        /// </summary>
        public void TrimToFrame()
        {
            int previousCount = events.Count;
            int lastFrame = 0;
            for (int i = events.Count - 1; i >= 0; i--)
            {
                if (events[i].Frame >= eventFrame)
                {
                    events.RemoveAt(i);
                }
                else
                {
                    lastFrame = events[i].Frame;
                    break;
                }
            }
            for (int i = states.Count - 1; i >= 0; i--)
            {
                if (states[i].Frame >= stateFrame)
                {
                    states.RemoveAt(i);
                }
                else
                {
                    break;
                }
            }
            stateIndex = states.Count;
            int newCount = events.Count;
            if (newCount < previousCount)
            {
                AddEvent(lastFrame, 255, 1f);
                AddEvent(lastFrame, 255, 0f);
            }
            eventIndex = events.Count;
        }

        /// <summary>
        /// Copies entries with fromFrame &lt;= frame &lt; toFrame into a new stream. Deltas are
        /// recomputed, so the first copied entry's FrameDelta equals its frame, and this stream's
        /// cursors are untouched.
        /// </summary>
        public KeyEventStream CopyRange(int fromFrame, int toFrame)
        {
            KeyEventStream result = new KeyEventStream();
            for (int i = 0; i < events.Count; i++)
            {
                if (events[i].Frame >= fromFrame)
                {
                    if (events[i].Frame < toFrame)
                    {
                        result.AddEvent(events[i].Frame, events[i].Key, events[i].Value);
                    }
                }
            }
            for (int i = 0; i < states.Count; i++)
            {
                if (states[i].Frame >= fromFrame)
                {
                    if (states[i].Frame < toFrame)
                    {
                        result.AddState(states[i].Frame, states[i].State);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Forward search: the cursor is clamped to the last index, then advanced before each
        /// comparison, so the starting entry itself is never tested. It stops on the first state at
        /// or after the target frame, or on the last index. With frames [0, 10, 20] and the cursor
        /// at 0, SeekState(15) checks 10, then 20, and stops at index 2.
        /// </summary>
        public void SeekState(int frame)
        {
            if (states.Count == 0)
            {
                return;
            }
            if (stateIndex >= states.Count)
            {
                stateIndex = states.Count - 1;
            }
            bool searching;
            do
            {
                searching = true;
                stateIndex++;
                if (stateIndex >= states.Count)
                {
                    stateIndex = states.Count - 1;
                    searching = false;
                }
                else
                {
                    KeyState keyState = states[stateIndex];
                    int stateFrameValue = keyState.Frame;
                    if (stateFrameValue >= frame)
                    {
                        searching = false;
                    }
                }
            }
            while (searching);
        }

        /// <summary>
        /// Same forward search as SeekState, applied to events; an empty list leaves the cursor
        /// alone.
        /// </summary>
        public void SeekEvent(int frame)
        {
            if (EventCount() == 0)
            {
                return;
            }
            if (eventIndex >= EventCount())
            {
                eventIndex = EventCount() - 1;
            }
            bool searching;
            do
            {
                searching = true;
                eventIndex++;
                if (eventIndex >= EventCount())
                {
                    eventIndex = EventCount() - 1;
                    searching = false;
                }
                else if (events[eventIndex].Frame >= frame)
                {
                    searching = false;
                }
            }
            while (searching);
        }

        /// <summary>
        /// Returns the internal list itself, so callers that change it change the stream.
        /// </summary>
        public List<KeyEvent> GetEvents()
        {
            return events;
        }

        /// <summary>
        /// Only the last entry of each list is compared, relying on frame order; the result is 0
        /// when both lists are empty.
        /// </summary>
        public int LastFrame()
        {
            int lastFrame = 0;
            if (EventCount() > 0)
            {
                lastFrame = events[EventCount() - 1].Frame;
            }
            if (states.Count > 0)
            {
                if (states[states.Count - 1].Frame > lastFrame)
                {
                    lastFrame = states[states.Count - 1].Frame;
                }
            }
            return lastFrame;
        }

        /// <summary>
        /// Frame of the next unread event, or -1 when the cursor is past the end.
        /// </summary>
        public int PeekEventFrame()
        {
            if (eventIndex >= EventCount())
            {
                return -1;
            }
            return events[eventIndex].Frame;
        }

        public List<KeyState> GetStates()
        {
            return states;
        }

        /// <summary>
        /// Appends without checking order: events at 5 then 12 get deltas 5 and 7, and an earlier
        /// frame would give a negative delta. The read cursor is not moved.
        /// </summary>
        public void AddEvent(int frame, int key, float value)
        {
            KeyEvent keyEvent;
            keyEvent.Frame = frame;
            keyEvent.Key = key;
            keyEvent.Value = value;
            int previousFrame = 0;
            if (events.Count > 0)
            {
                KeyEvent last = events[events.Count - 1];
                previousFrame = last.Frame;
            }
            keyEvent.FrameDelta = frame - previousFrame;
            events.Add(keyEvent);
        }

        public void AddState(int frame, Vec3 state)
        {
            KeyState keyState;
            int previousFrame = 0;
            if (states.Count > 0)
            {
                previousFrame = states[states.Count - 1].Frame;
            }
            keyState.Frame = frame;
            keyState.FrameDelta = frame - previousFrame;
            keyState.State = state;
            states.Add(keyState);
        }

        /// <summary>
        /// Returns the event at the cursor only if its frame equals the requested one, then
        /// advances by one, so several events on the same frame need one call each. Otherwise key
        /// is -1 and value 0. If the requested frame is already past the event, a missed-events
        /// error is logged and the cursor stays put until a seek moves it.
        /// </summary>
        public bool ReadEvent(int frame, out int key, out float value)
        {
            eventFrame = frame;
            key = -1;
            value = 0f;
            if (eventIndex >= EventCount())
            {
                return false;
            }
            KeyEvent keyEvent = events[eventIndex];
            if (keyEvent.Frame == frame)
            {
                key = keyEvent.Key;
                value = keyEvent.Value;
                eventIndex++;
            }
            else
            {
                if (frame > keyEvent.Frame)
                {
                    Global.LogError("KeyEventStream::ReadEvent: missed events, frame=" + frame + ", event=" + keyEvent.Frame);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Follows the same rules as ReadEvent for states, with Vec3.Zero as the empty result.
        /// </summary>
        public bool ReadState(int frame, out Vec3 state)
        {
            stateFrame = frame;
            state = Vec3.Zero;
            if (stateIndex >= states.Count)
            {
                return false;
            }
            KeyState keyState = states[stateIndex];
            if (keyState.Frame == frame)
            {
                state = keyState.State;
                stateIndex++;
            }
            else
            {
                if (frame > keyState.Frame)
                {
                    Global.LogError("KeyEventStream::ReadState: missed events, frame=" + frame + ", event=" + keyState.Frame);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Moves the cursor back to the first state at or after the frame, moving the index before
        /// each comparison. From past the end it first checks the last state: with frames [0, 10,
        /// 20], SeekStateBack(25) keeps the cursor past the end, while SeekStateBack(15) checks 20,
        /// steps to 10, which is earlier, and settles on index 2. Stepping below 0 stops at 0.
        /// </summary>
        public void SeekStateBack(int frame)
        {
            stateFrame = frame;
            if (states.Count == 0)
            {
                return;
            }
            if (stateIndex >= states.Count)
            {
                stateIndex = states.Count - 1;
                if (states[stateIndex].Frame < frame)
                {
                    stateIndex++;
                    return;
                }
            }
            bool searching;
            do
            {
                searching = true;
                stateIndex--;
                if (stateIndex < 0)
                {
                    stateIndex = 0;
                    searching = false;
                }
                else
                {
                    KeyState keyState = states[stateIndex];
                    int stateFrameValue = keyState.Frame;
                    if (stateFrameValue < frame)
                    {
                        stateIndex++;
                        searching = false;
                    }
                }
            }
            while (searching);
        }

        /// <summary>
        /// Same backward search as SeekStateBack, applied to events and eventFrame.
        /// </summary>
        public void SeekEventBack(int frame)
        {
            eventFrame = frame;
            if (EventCount() == 0)
            {
                return;
            }
            if (eventIndex >= EventCount())
            {
                eventIndex = EventCount() - 1;
                if (events[eventIndex].Frame < frame)
                {
                    eventIndex++;
                    return;
                }
            }
            bool searching;
            do
            {
                searching = true;
                eventIndex--;
                if (eventIndex < 0)
                {
                    eventIndex = 0;
                    searching = false;
                }
                else
                {
                    KeyEvent keyEvent = events[eventIndex];
                    if (keyEvent.Frame < frame)
                    {
                        eventIndex++;
                        searching = false;
                    }
                }
            }
            while (searching);
        }
    }
}
