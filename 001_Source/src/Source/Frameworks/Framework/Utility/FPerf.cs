/*
 * Collects named timing samples per frame and keeps rolling statistics over fixed frame windows.
 * FPerf.Begin and End bracket a section with an FPerfEvent stopwatch kept on a stack. End passes
 * the elapsed ticks to that name's FPerfEntry, and FPerf.FrameEnd closes the frame for every
 * entry. Each FPerfEntry keeps per-frame histories in circular buffers and updates its 100- and
 * 1000-frame FPerfInterval windows incrementally: it adds the new frame and subtracts the one
 * leaving. The public FPerf methods are marked Conditional on the symbol FALSE, so calls to them
 * are compiled away unless that symbol is defined.
 */
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

// ---------------------------------------------------
public class FPerfInterval
{
	// ---------------------------------------------------
	public FPerfInterval( int maxFrameCount )
	{
		MaxFrameCount = maxFrameCount;
	}

	// ---------------------------------------------------
	public int MaxFrameCount;
	/// <summary>
	/// FrameCount grows by one per FrameEnd until it reaches MaxFrameCount, so while the window
	/// fills, the per-frame averages divide by the frames actually seen.
	/// </summary>
	public int FrameCount;
	public long TotalTicks;
	public long TotalCalls;
	public long MaxTicks;
	public long TotalFrameLengthTicks;

	// ---------------------------------------------------
	public float AverageTicks { get { return (float)TotalTicks / TotalCalls; } }
	public float AverageMS { get { return FPerf.cMSPerTick * AverageTicks; } }
	public float MaxMS { get { return FPerf.cMSPerTick * MaxTicks; } }
	public float AverageCallsPerFrame { get { return (float)TotalCalls / FrameCount; } }
	public float AverageTicksPerFrame { get { return (float)TotalTicks / FrameCount; } }
	public float AverageMSPerFrame { get { return FPerf.cMSPerTick * AverageTicksPerFrame; } }
}

// ---------------------------------------------------
public class FPerfEntry
{
	// ---------------------------------------------------
	public FPerfEntry()
	{
		// All four buffers share the 1000-frame capacity of the longest interval, so both windows
		// read their leaving frames from the same history.
		mFrameTicks = new System.IO.CircularBuffer<long>( cFrameHistory, true );
		mFrameCalls = new System.IO.CircularBuffer<long>( cFrameHistory, true );
		mFrameMaxTicks = new System.IO.CircularBuffer<long>( cFrameHistory, true );
		mFrameLengths = new System.IO.CircularBuffer<long>( cFrameHistory, true );

		List<FPerfInterval> lIntervals = new List<FPerfInterval>();
		lIntervals.Add( new FPerfInterval( 100 ) );
		lIntervals.Add( new FPerfInterval( cFrameHistory ) );
		mIntervals = lIntervals;
	}

	// ---------------------------------------------------
	public const int cFrameHistory = 1000;
	protected System.IO.CircularBuffer<long> mFrameTicks;
	protected System.IO.CircularBuffer<long> mFrameCalls;
	protected System.IO.CircularBuffer<long> mFrameMaxTicks;
	protected System.IO.CircularBuffer<long> mFrameLengths;
	protected List<FPerfInterval> mIntervals;

	// ---------------------------------------------------
	public string Name { get; set; }
	public bool InEvent { get; set; }
	public long TotalTicks { get; set; }
	public long CurrentFrameTicks { get; set; }
	public long OverallMaxTicks { get; set; }
	public long CurrentFrameMaxTicks { get; set; }
	public int TotalCalls { get; set; }
	public int CurrentFrameCalls { get; set; }
	public List<FPerfInterval> Intervals { get { return mIntervals; } }

	// ---------------------------------------------------
	public void AddElapsed( long elapsedTicks )
	{
		// Called once per completed Begin/End pair. The current-frame counters feed FrameEnd and
		// are cleared there, while the totals and the overall max keep growing.
		TotalTicks += elapsedTicks;
		CurrentFrameTicks += elapsedTicks;
		OverallMaxTicks = System.Math.Max( OverallMaxTicks, elapsedTicks );
		CurrentFrameMaxTicks = System.Math.Max( CurrentFrameMaxTicks, elapsedTicks );
		TotalCalls++;
		CurrentFrameCalls++;
	}

	// ---------------------------------------------------
	public void FrameEnd( long frameTicks )
	{
		foreach ( FPerfInterval interval in mIntervals )
		{
			var intervalSize = interval.MaxFrameCount;
			if ( interval.FrameCount < intervalSize )
				interval.FrameCount++;

			// remove dropped data from averages
			if ( mFrameTicks.Size >= intervalSize )
			{
				// Once the history holds at least a window's worth of frames, the value at
				// Peek(intervalSize) is treated as the frame leaving this window. Its length,
				// ticks and calls are subtracted.
				interval.TotalFrameLengthTicks -= mFrameLengths.Peek( intervalSize );
				interval.TotalTicks -= mFrameTicks.Peek( intervalSize );
				interval.TotalCalls -= mFrameCalls.Peek( intervalSize );
				// If the leaving frame held the window's max, the max is rebuilt from the current
				// frame plus the buffered maxima at Peek(1) through Peek(intervalSize - 1). For
				// the long window that is up to 999 reads.
				if ( interval.MaxTicks == mFrameMaxTicks.Peek( intervalSize ) )
				{
					interval.MaxTicks = CurrentFrameMaxTicks;
					for ( int i = intervalSize - 1; i >= 1; i-- )
						interval.MaxTicks = System.Math.Max( interval.MaxTicks, mFrameMaxTicks.Peek( i ) );
				}
			}

			// add new data to averages
			interval.TotalFrameLengthTicks += frameTicks;
			// The new frame is added after the removal, so the totals follow the most recent
			// frames of each window.
			interval.TotalCalls += CurrentFrameCalls;
			interval.TotalTicks += CurrentFrameTicks;
			interval.MaxTicks = System.Math.Max( interval.MaxTicks, CurrentFrameMaxTicks );
		}

		// add new data to circular buffers
		mFrameLengths.Put( frameTicks );
		mFrameTicks.Put( CurrentFrameTicks );
		mFrameCalls.Put( CurrentFrameCalls );
		mFrameMaxTicks.Put( CurrentFrameMaxTicks );

		// Zeroing these starts the next frame's accumulation from scratch.
		CurrentFrameTicks = 0;
		CurrentFrameCalls = 0;
		CurrentFrameMaxTicks = 0;
	}

	// ---------------------------------------------------
	public void Log()
	{
		foreach ( FPerfInterval interval in Intervals )
		{
		}
	}
}

// ---------------------------------------------------
public class FPerfEvent
{
	public FPerfEvent( string name )
	{
		Name = name;
		// Timing starts at construction, so the event measures from Begin to End.
		Timer = Stopwatch.StartNew();
	}

	public string Name { get; set; }
	public Stopwatch Timer { get; set; }

	public long Stop()
	{
		Timer.Stop();
		return Timer.ElapsedTicks;
	}
}

// ---------------------------------------------------
public class FPerf
{
	// ---------------------------------------------------
	protected static MonoBehaviour mHelperBehaviour;

	// ---------------------------------------------------
	protected static List<FPerfEvent> mEventStack = new List<FPerfEvent>();
	protected static Dictionary<string, FPerfEntry> mEntries = new Dictionary<string, FPerfEntry>();
	protected static Stopwatch FrameTimer { get; set; }
	/// <summary>
	/// Converts Stopwatch ticks to milliseconds. With a Frequency of 10,000,000 ticks per second,
	/// one tick is 0.0001 ms.
	/// </summary>
	public static float cMSPerTick = 1000.0f / Stopwatch.Frequency;

	// ---------------------------------------------------
	[Conditional( "FALSE" )]
	public static void Init( MonoBehaviour helperBehaviour )
	{
		mHelperBehaviour = helperBehaviour;
		// Init must run before FrameEnd, because FrameEnd stops and restarts the FrameTimer
		// created here.
		mHelperBehaviour.StartCoroutine( FrameMonitor() );
		FrameTimer = Stopwatch.StartNew();
	}

	// ---------------------------------------------------
	protected static IEnumerator FrameMonitor()
	{
		while ( true )
		{
			yield return new WaitForEndOfFrame();
		}
	}

	// ---------------------------------------------------
	[Conditional( "FALSE" )]
	public static void Begin( string name )
	{
		// A name seen for the first time gets a new entry. A name already inside an open event is
		// ignored, so re-entering the same section, for example through recursion, is timed only
		// by its outermost Begin.
		FPerfEntry entry = mEntries.Get( name );
		if ( entry == null )
		{
			entry = new FPerfEntry();
			entry.Name = name;
			mEntries[name] = entry;
		}
		else if ( entry.InEvent )
			return;

		entry.InEvent = true;
		mEventStack.Add( new FPerfEvent( name ) );
	}

	// ---------------------------------------------------
	[Conditional( "FALSE" )]
	public static void End( string name )
	{
		// Only the top of the stack can be closed. An End with an empty stack, or with a name that
		// doesn't match the top, is ignored and leaves the stack unchanged.
		int iStackTop = mEventStack.Count - 1;
		if ( iStackTop < 0 )
			return;

		FPerfEvent evt = mEventStack[iStackTop];
		if ( evt.Name != name )
			return;

		long elapsedTicks = evt.Stop();
		mEventStack.RemoveAt( iStackTop );

		FPerfEntry entry = mEntries.Get( name );
		if ( entry == null )
			return;

		entry.AddElapsed( elapsedTicks );

		// Clearing InEvent lets the next Begin with this name push a new event.
		entry.InEvent = false;
	}

	// ---------------------------------------------------
	[Conditional( "FALSE" )]
	public static void FrameEnd()
	{
		FrameTimer.Stop();
		long frameTicks = FrameTimer.ElapsedTicks;
		// A fresh stopwatch starts at once, so the next frame's length is measured from this call.
		FrameTimer = Stopwatch.StartNew();

		// Every entry gets the same frame length, including entries not used this frame. Those
		// record zero ticks and zero calls for it.
		foreach ( var kvp in mEntries )
		{
			FPerfEntry entry = kvp.Value;
			entry.FrameEnd( frameTicks );
		}
	}

	// ---------------------------------------------------
	[Conditional( "FALSE" )]
	public static void LogAll()
	{
		foreach ( var kvp in mEntries )
		{
			FPerfEntry entry = kvp.Value;
			entry.Log();
		}
	}
}
