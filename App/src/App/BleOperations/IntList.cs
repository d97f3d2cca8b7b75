using System;
namespace App.BleOperations
{
	
	
	/// <summary>Growing list of integers.</summary>
	internal class IntList
	{
		
		/// <summary>Custom growing array instead of List, to avoid unnecessary data copies.</summary>
		private int[] items = new int[16];
		
		/// <summary>Number of valid entries in the array.</summary>
		private int count = 0;
		
		/// <summary>Number of valid entries.</summary>
		public int Count
		{
			get
			{
				return this.count;
			}
		}
		
		/// <summary>Entry at the given position.</summary>
		/// <param name="index"> Entry index.</param>
		/// <returns> Stored value.</returns>
		public int this[int index]
		{
			get
			{
				// Indexes between count and the array length read stale or zero slots, not an
				// exception.
				return this.items[index];
			}
		}
		
		/// <summary>Appends a value.</summary>
		/// <param name="value"> Value to add.</param>
		/// <returns> Index of the added value.</returns>
		public int Add(int value)
		{
			
			// expand array if necessary
			if (this.count == items.Length)
			{
				// Doubling keeps appends amortized constant; the initial length is 16 and every
				// grown array stays positive, so doubling never yields zero.
				int[] copy = new int[this.count * 2];
				// Only the first count entries are copied, because nothing beyond them has been
				// written.
				Array.Copy(this.items, 0, copy, 0, this.count);
				this.items = copy;
			}
			
			// add new value
			this.items[this.count] = value;
			// Post-increment returns the slot just written, so the first value added gets index 0.
			return this.count++;
		}
		
		/// <summary>Copy of the valid entries.</summary>
		/// <returns> Copy of the array with the stored data.</returns>
		public int[] ToArray()
		{
			
			// return copy of data
			int[] copy = new int[this.count];
			// A zero count yields an empty array, and later appends never change the returned
			// copy.
			Array.Copy(this.items, 0, copy, 0, this.count);
			return copy;
		}
		
		/// <summary>Maps a code to its translated value.</summary>
		/// <param name="code"> Code to translate.</param>
		/// <returns> Translated value, or -1 for an unknown code.</returns>
		internal static int TranslateCode(int code)
		{
			// Codes not listed, including 0 and negatives, map to -1.
			switch (code)
			{
				case 128: return 23;
				case 132: return -242;
				case 133: return 5;
				case 135: return 2;
				case 136: return -2;
				case 140: return -30;
				case 144: return -249;
				case 151: return -26;
				case 154: return -29;
				default: return -1;
			}
		}
	}
}
