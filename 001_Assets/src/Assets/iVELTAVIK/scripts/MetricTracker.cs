using System;

namespace VELTAVIK
{
	/// <summary>
	/// Metric tracker.
	/// This class tracks encoding time and encoding sizes for VELTAVIK events, as dictated by a specified wrapper object.
	/// This class Also provides a custom formatted string output 
	/// </summary>
	public class MetricTracker
	{
		private int timesCalled;
		private uint bytesSent;
		private uint maxBytesSent;
		private uint minBytesSent;

		private long minEncodeTime;
		private long maxEncodeTime;
		private long totalEncodeTime;

		/// <summary>
		/// Initializes a new instance of the <see cref="VELTAVIK.MetricTracker"/> class.
		/// </summary>
		public MetricTracker()
		{
			timesCalled = 0;
			bytesSent = 0;
			maxBytesSent = 0;
			// Min fields start at the type maximum and max fields at the type minimum, so the
			// first Track replaces them. Until then MinBytes reads uint.MaxValue, MinTime
			// long.MaxValue and MaxTime long.MinValue.
			minBytesSent = uint.MaxValue;
			
			minEncodeTime = long.MaxValue;
			maxEncodeTime = long.MinValue;
		}

		/// <summary>
		/// Gets the avg bytes.
		/// </summary>
		/// <value>The avg bytes.</value>
		public float AvgBytes {
			get {
				// Example: 300 bytes over 3 calls gives 100. Before any Track call this is 0/0 in
				// float, which is NaN, not an exception.
				return (float) bytesSent / timesCalled;
			}
		}

		/// <summary>
		/// Gets the total time.
		/// </summary>
		/// <value>The total time.</value>
		public long TotalTime {
			get {
				return totalEncodeTime;
			}
		}

		/// <summary>
		/// Gets the minimum encode time.
		/// </summary>
		/// <value>The minimum encode time.</value>
		public long MinTime {
			get {
				return minEncodeTime;
			}
		}

		/// <summary>
		/// Gets the maximum encode time.
		/// </summary>
		/// <value>The maximum encode time.</value>
		public long MaxTime {
			get {
				return maxEncodeTime;
			}
		}

		/// <summary>
		/// Gets the avg encode time.
		/// </summary>
		/// <value>The avg encode time.</value>
		public float AvgTime {
			get {
				// Same as AvgBytes: NaN until Track has been called at least once.
				return (float) totalEncodeTime / timesCalled;
			}
		}

		/// <summary>
		/// Gets the minimum bytes encoded to the JSON string representing the object
		/// </summary>
		/// <value>The minimum bytes.</value>
		public uint MinBytes {
			get {
				return minBytesSent;
			}
		}

		/// <summary>
		/// Gets the maximum bytes encoded to the JSON string representing the object.
		/// </summary>
		/// <value>The maximum bytes.</value>
		public uint MaxBytes {
			get {
				return maxBytesSent;
			}
		}

		/// <summary>
		/// Gets the number of times tracking has occurred
		/// </summary>
		/// <value>The count.</value>
		public int Count {
			get {
				return timesCalled;
			}
		}

		/// <summary>
		/// Gets the total bytes encoded.
		/// </summary>
		/// <value>The total bytes.</value>
		public uint TotalBytes {
			get {
				return bytesSent;
			}
		}

		/// <summary>
		/// Track the specified event. 
		/// </summary>
		/// <param name="dataLength">Data length.</param>
		/// <param name="encodeTime">Encode time.</param>
		public void Track(int dataLength, long encodeTime) {
			// The cast is unchecked by default, so -1 becomes 4294967295. bytesSent also wraps
			// silently past uint.MaxValue.
			uint dLen = (uint) dataLength;
			timesCalled++;
			bytesSent += dLen;
			totalEncodeTime += encodeTime;
			if (dLen < minBytesSent) {
				minBytesSent = dLen;
			}
			if (dLen > maxBytesSent) {
				maxBytesSent = dLen;
			}
			if (encodeTime < minEncodeTime) {
				minEncodeTime = encodeTime;
			}
			if (encodeTime > maxEncodeTime) {
				maxEncodeTime = encodeTime;
			}
		}

		/// <summary>
		/// Converts the value of the current <see cref="VELTAVIK.MetricTracker"/> to a <see cref="System.String"/>.
		/// </summary>
		public override string ToString ()
		{
			 return "c: " + Count + " Bytes: (" + TotalBytes + " / " + MinBytes + " / " + MaxBytes + " / " + AvgBytes + " )   Time : ( " + TotalTime + " / " + MinTime + " / " + MaxTime + " / " + AvgTime + " )";
		}
	}
}
