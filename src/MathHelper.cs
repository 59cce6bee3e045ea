/*
 * Splits a count of seconds into whole days, hours, minutes and seconds, using fixed 60, 3600 and
 * 86400 second units.
 */
using UnityEngine;
using System;

public class MathHelper {
	
	public struct CustomTime {
		public long day;
		public long hour;
		public long min;
		public long sec;
	}
	
	public static long minInSec = 60;
	public static long hourInSec = minInSec*60;
	public static long dayInSec = hourInSec*24;
	
	/// <summary>
	/// Convert time(sec) to CustomTime
	/// </summary>
	/// <returns>The custom time.</returns>
	/// <param name="sec">Seconds.</param>
	public static CustomTime convertToCustomTime(long sec) {
		CustomTime ct = new CustomTime();
		// Each step keeps only the remainder for the next unit; e.g. 90061 gives 1 day, 1 hour, 1
		// min and 1 sec.
		ct.day = sec / dayInSec;
		sec = sec % dayInSec;
		ct.hour = sec / hourInSec;
		sec = sec % hourInSec;
		ct.min = sec / minInSec;
		sec = sec % minInSec;
		ct.sec = sec;
		return ct;
	}
}
