/*
 * Measures seconds since construction or since the previous GetDeltaSeconds call, restarting on
 * each read so successive calls give per-frame deltas.
 */
using System.Diagnostics;

namespace TE
{
	public class PrecisionTimer
	{
        readonly Stopwatch watch;

		public PrecisionTimer()
		{
			watch = new Stopwatch();
            watch.Start();
		}

		public float GetDeltaSeconds()
		{ 
			// TimeSpan ticks are 100 ns, so 10,000,000 make a second; 5,000,000 ticks give 0.5.
			double ret = (double)watch.Elapsed.Ticks / (double)10000000;
			watch.Reset();
			watch.Start();
			return (float)ret;
		}
	}
}
