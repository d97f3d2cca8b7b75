namespace Talralor.Bluetooth.Adapter.Common.Compression {
   /// <summary>
   /// A Huffman code with its bit length.
   /// </summary>
   internal struct HuffmanCode {
      /// <summary>
      /// Holds the code bits assigned for a given Length; a Length of 0 marks a symbol that is not
      /// used.
      /// </summary>
      public int Code;
      public int Length;
   }
}
