using System;
using System.Linq;

using log4net;

using LorreTro.Virtualization.Performance;

using MethodBase = System.Reflection.MethodBase;

namespace LorreTro.Optimizer.Service {
	/// <summary>
	/// Container for storing average value obtained via Hyper-V.
	/// Values are taken from a number of points with some time delay
	/// </summary>
	internal class AverageContainer {
		/// <summary>
		/// Counter type
		/// </summary>
		internal CounterType Counter { get; private set; }
		/// <summary>
		/// Calculated average value
		/// </summary>
		internal float Average { get; private set; }
		/// <summary>
		/// Calculated delta between seted maximum and calculated average
		/// </summary>
		internal float Delta { get; private set; }
		/// <summary>
		/// Exceeding seted maximum or not
		/// </summary>
		internal bool ExceedsMax {
			get { return Delta > 0; }
		}

		/// <summary>
		/// Constructor
		///  </summary>
		///  <param name="average">Average value for current counter type</param>
		///  <param name="max">Maximum value for current counter type</param>
		///  <param name="counter">Type of counter</param>
		internal AverageContainer(float average, float max, CounterType counter) {
			Average = average;
			// Positive Delta means the average is above max; average 85 with max 80 gives Delta 5.
			Delta = average - max;
			Counter = counter;
		}
		
		/// <summary>
		/// Return difference between errors of two container types
		/// </summary>
		internal float CalculateDifference(AverageContainer[] anotherContainers) {
			/* Uses fractional error */
			AverageContainer anotherContainer = anotherContainers.First(p => p.Counter == Counter);
			// Average - Delta equals max, so each term is average over its max: 85/80 - 60/80 =
			// 0.3125. A zero max gives infinity or NaN, not an exception.
			var result = Average/(Average - Delta) - anotherContainer.Average / (anotherContainer.Average - anotherContainer.Delta);
			
			// Doubles the result when this counter is over its max.
			return ExceedsMax ? result * 2 : result;
		}
	}
}
