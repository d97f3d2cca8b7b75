/*
 * Growable list of ints: Add stores a value and returns its index, doubling the backing array from
 * 16 slots when full. ToArray copies out only the Count stored values.
 */
using System;
namespace App.EmbeddedResources {
	internal class SymbolBuffer {
		private int[] items;
		private int count;
		public int Count {
			get {
				return this.count;
			}
		}
		public int this[int index] {
			get {
				return this.items[index];
			}
		}
		public SymbolBuffer() {
			this.items = new int[16];
		}
		public int Add(int value) {
			if (this.count == this.items.Length) {
				int[] array = new int[this.count * 2];
				Array.Copy(this.items, 0, array, 0, this.count);
				this.items = array;
			}
			this.items[this.count] = value;
			return this.count++;
		}
		public int[] ToArray() {
			int[] result = new int[this.count];
			Array.Copy(this.items, 0, result, 0, this.count);
			return result;
		}
	}
}
