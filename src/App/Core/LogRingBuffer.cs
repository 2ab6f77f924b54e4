/*
 * Keeps the most recent stack-trace strings in a circular array and turns them into one text dump,
 * oldest first and newest last. While IsEnabled is true, the first Record allocates Capacity
 * slots, and each Record advances a shared write pointer. BuildDump walks backwards from that
 * pointer and can fold consecutive identical entries into a count prefix.
 */
using System;
using System.Text.RegularExpressions;
using System.Linq;

namespace App.Core
{
	public static class LogRingBuffer
	{
		public static int TotalAdded;
		public static bool IsEnabled = false;
		
		/// <summary>
		/// Read only when the array is first allocated; changing it later does not resize an
		/// existing buffer.
		/// </summary>
		public static int Capacity = 200;
		private static string[] stackSave = null;
		private static int stackSaveNumbersOfCurValidData = 0;
		private static int highestStackValidData = 0;
		private static int stackTraceCurrentPointer = -1;
		
		public static void Record(string stackTrace)
		{
			if(IsEnabled == false)
			{
				return;
			}
			
			if(stackSave == null)
			{
				stackSave = new string[Capacity];
				
				for(int i = 0; i < stackSave.Length; i++)
				{
					stackSave[i] = string.Empty;
				}
			}
			
			// The pointer starts at -1 so the first record lands in slot 0; with Capacity 200, the
			// 201st record wraps back to slot 0.
			stackTraceCurrentPointer = (stackTraceCurrentPointer + 1) % stackSave.Length;		
			stackSave[stackTraceCurrentPointer] = stackTrace;			
			
			if(stackSaveNumbersOfCurValidData < stackSave.Length)
			{
				stackSaveNumbersOfCurValidData++;
			}
			
			if(highestStackValidData < stackSave.Length)
			{
				// Counts only records that differ from the previous slot's content, so this is the
				// number of runs of identical traces. DumpAll uses it as the budget when grouping.
				if(stackTrace != stackSave[((stackTraceCurrentPointer - 1) + stackSave.Length) % stackSave.Length])
				{
					highestStackValidData++;
				}
			}
			
			TotalAdded++;
		}
		
		/// <summary>
		/// Only the counters are cleared; stored strings and the write pointer remain, so BuildDump
		/// with an explicit size can still return older entries.
		/// </summary>
		public static void Reset()
		{
			int tmp = 0;
			
			highestStackValidData = tmp;
			stackSaveNumbersOfCurValidData = tmp;
			TotalAdded = tmp;
		}
		
		public static string DumpRecent(int trace_size, bool is_grouping)
		{
			return BuildDump(trace_size, 0, is_grouping);
		}
		
		public static string BuildDump(int trace_size, int last_trace, bool is_grouping)
		{
			if(IsEnabled == false || stackSave == null || trace_size == 0)
			{
				return string.Empty;
			}
			
			string stackString = string.Empty;
			int counter = 1;
			// last_trace skips that many newest entries; 0 starts at the newest.
			int stackIndex = (stackTraceCurrentPointer - last_trace + stackSave.Length) % stackSave.Length;
			
			for(int i = 0; i < System.Math.Min(trace_size, stackSave.Length); i++)
			{
				if(!string.IsNullOrEmpty(stackSave[stackIndex]))
				{
					if(i == 0 || is_grouping == false || stackSave[stackIndex] != stackSave[(stackIndex+1) % stackSave.Length])
					{
						stackString = stackSave[stackIndex] + stackString;
						counter = 1;
					}
					else
					{
						// A repeat doesn't use up the budget, so trace_size grows and the loop
						// still collects the requested number of distinct lines. The bound is
						// re-evaluated each pass but capped at the array length.
						trace_size++;
						counter++;
	
						if(counter > 2)
						{
							// For three identical traces T, the first pass gives T, the second
							// gives 2x >> T, and the third strips the 2x >> prefix and writes 3x
							// >> T.
							stackString = stackString.Substring((counter - 1 + "x >> ").Length);
						}
						
						stackString = counter + "x >> " + stackString;
					}
				}
				else
				{
					// Empty or unused slots also extend the budget instead of counting as lines.
					trace_size++;
				}
				
				stackIndex = (stackIndex - 1 + stackSave.Length) % stackSave.Length;
			}
			
			// Only the trailing CRLF of the newest entry is removed.
			return Regex.Replace(stackString, @"\r\n$", string.Empty);
		}
		
		public static string DumpAll(bool is_grouping)
		{			
			// Grouping uses the number of distinct runs, while non-grouping uses the number of
			// filled slots.
			return BuildDump(is_grouping ? highestStackValidData : stackSaveNumbersOfCurValidData, 0, is_grouping);
		}
	}
}
