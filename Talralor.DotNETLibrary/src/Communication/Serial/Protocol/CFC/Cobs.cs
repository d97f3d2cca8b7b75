using System;
using System.Collections.Generic;

namespace Talralor.DotNETLibrary.Communication.Serial.Protocol.CFC
{
    /// <summary>
    /// Methods to enable encoding and decoding of COBS frames according to the algorithm described in http://conferences.sigcomm.org/sigcomm/97/papers/p062.pdf 
    /// </summary>
    public static class Cobs
    {

        /// <summary>
        /// Encodes the passed frame content using the COBS algorithm. The result is a byte array that doesn't contain any zero bytes any more.
        /// </summary>
        /// <param name="decodedFrame">The raw data that should be encoded.</param>
        /// <returns>The encoded result. Note that the pure frame encoding does not add any framing bytes (like for example 0x00 delimiters!) to the encoded result.</returns>
        #region Encode(byte[] buffer)
        public static byte[] Encode(byte[] decodedFrame)
        {
            // Create a buffer that will contain the encoded result. It needs more space than the original frame, according to the following calculation.
            byte[] encodedFrame = new byte[MaxEncodedSize(decodedFrame.Length)];

            // Encode the frame and store the encoded result to the encodedFrame variable.
            int encodedFrameLength = Encode(decodedFrame, 0, decodedFrame.Length, encodedFrame, 0, encodedFrame.Length);

            // Copy the encoded bytes we actually need to a new buffer (no unnecessary empty bytes).
            byte[] result = new byte[encodedFrameLength];
            // The encoded length is usually below MaxEncodedSize, which is only an upper bound, so
            // the result is trimmed to it.
            Array.Copy(encodedFrame, 0, result, 0, encodedFrameLength);

            return result;
        }
        #endregion

        /// <summary>
        /// Encodes the passed frame content using the COBS algorithm. The result is a byte array that doesn't contain any zero bytes any more.
        /// </summary>
        /// <param name="buffer">The buffer to encode.</param>
        /// <param name="offset">The offset of the buffer to encode.</param>
        /// <param name="count">The number of bytes to encode.</param>
        /// <returns>The encoded result. Note that the pure frame encoding does not add any framing bytes (like for example 0x00 delimiters!) to the encoded result.</returns>
        #region Encode(byte[] decodedFrame, int offset, int count)
        public static byte[] Encode(byte[] buffer, int offset, int count)
        {
            // Create a buffer that will contain the encoded result. It needs more space than the original frame, according to the following calculation.
            byte[] encodedFrame = new byte[MaxEncodedSize(count)];

            // Encode the frame and store the encoded result to the encodedFrame variable.
            int encodedFrameLength = Encode(buffer, offset, count, encodedFrame, 0, encodedFrame.Length);

            // Copy the encoded bytes we actually need to a new buffer (no unnecessary empty bytes).
            byte[] result = new byte[encodedFrameLength];
            Array.Copy(encodedFrame, 0, result, 0, encodedFrameLength);

            return result;
        }
        #endregion

        /// <summary>
        /// Encodes a buffer to an existing list.
        /// </summary>
        /// <param name="src">The buffer to encode.</param>
        /// <param name="from">The offset to encode from.</param>
        /// <param name="to">The offset to encode to.</param>
        /// <param name="dest">The list to store the result to.</param>
        #region Encode(byte[] src, int from, int to, List<byte[]> dest) (obsolete)
        [Obsolete("This message is inefficient and will be removed later. Use methods with provided input and output buffers.")]
        public static void Encode(byte[] src, int from, int to, List<byte[]> dest)
        {
            // The to argument is inclusive. For example, from 2 to 5 encodes 4 bytes.
            byte[] block = Cobs.Encode(src, from, to - from + 1);
            dest.Add(block);
        }
        #endregion

        /// <summary>
        /// Decodes a COBS encoded frame.
        /// </summary>
        /// <param name="encodedFrame">The buffer to read data to decode from.</param>
        /// <returns>The decoded frame.</returns>
        #region Decode(byte[] framingFrame)
        public static byte[] Decode(byte[] encodedFrame)
        {
            // Create the output byte[] buffer
            int decodedFrameMaxSize = encodedFrame.Length;
            // Decoded output is never longer than its input, so the input length is enough.
            byte[] decodedFrame = new byte[decodedFrameMaxSize];

            int actualUsedBytes = Decode(encodedFrame, 0, encodedFrame.Length, decodedFrame, 0, decodedFrame.Length);

            byte[] result = new byte[actualUsedBytes];
            Array.Copy(decodedFrame, 0, result, 0, actualUsedBytes);

            return result;
        }
        #endregion

        /// <summary>
        /// Decodes a COBS encoded frame.
        /// </summary>
        /// <param name="buffer">The buffer to read data to decode from.</param>
        /// <param name="offset">The offset from which data should be decoded.</param>
        /// <param name="count">The number of bytes to decode.</param>
        /// <returns>The decoded frame.</returns>
        #region Decode (byte[] framingFrame, int offset, int count)
        public static byte[] Decode(byte[] buffer, int offset, int count)
        {
            // Create the output byte[] buffer
            int decodedFrameMaxSize = count;
            byte[] decodedFrame = new byte[decodedFrameMaxSize];

            int actualUsedBytes = Decode(buffer, offset, count, decodedFrame, 0, decodedFrame.Length);

            byte[] result = new byte[actualUsedBytes];
            Array.Copy(decodedFrame, 0, result, 0, actualUsedBytes);

            return result;
        }
        #endregion

        /// <summary>
        /// Decodes a buffer to an existing list.
        /// </summary>
        /// <param name="src">The buffer to decode.</param>
        /// <param name="from">The offset to decode from.</param>
        /// <param name="to">The offset to decode to.</param>
        /// <param name="dest">The list to store the result to.</param>
        #region Decode (byte[] src, int from, int to, List<byte[]> dest) (obsolete)
        [Obsolete("This message is inefficient and will be removed later. Use methods with provided input and output buffers.")]
        public static void Decode(byte[] src, int from, int to, List<byte[]> dest)
        {
            // The to argument is inclusive here as well: from 2 to 5 decodes 4 bytes.
            byte[] block = Cobs.Decode(src, from, to - from + 1);
            dest.Add(block);
        }
        #endregion

        /// <summary>
        /// Encodes data specified in <paramref name="inputBuffer"/> using the COBS algorithm to a new location specified in <paramref name="outputBuffer"/>.
        /// </summary>
        /// <param name="inputBuffer">The source that should be encoded.</param>
        /// <param name="inputOffset">The offset within the source buffer to read the data from.</param>
        /// <param name="inputCount">The number of bytes to read.</param>
        /// <param name="outputBuffer">The destination buffer to write the encoded result to.</param>
        /// <param name="outputOffset">The offset within the destination buffer where encoded data should be written.</param>
        /// <param name="outputMaxCount">The maximum number of bytes that the destination buffer can receive without overflowing.</param>
        /// <returns>The number of actually encoded bytes.</returns>
        #region Encode(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, int outputMaxCount)
        public static int Encode(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, int outputMaxCount)
        {
            // Check input parameters
            if (inputOffset < 0 || inputCount <= 0 || inputOffset + inputCount > inputBuffer.Length) { throw new System.ArgumentException("Input array parameters invalid"); }

            // Check output parameters
            int maxEncodedSize = Cobs.MaxEncodedSize(inputCount);
            // The buffer must hold the worst case, even when the actual result would be shorter.
            if (outputMaxCount < maxEncodedSize) { throw new System.ArgumentException(string.Format("Output buffer too small. Encoding {0} bytes require an output buffer of up to {1} bytes.", inputCount, maxEncodedSize)); }
            if (outputOffset < 0 || outputMaxCount <= 0 || outputOffset + outputMaxCount > outputBuffer.Length) { throw new System.ArgumentException("Output array parameters invalid"); }

            byte value;

            // Set up block parameters
            int outputIndex = outputOffset;
            // The code byte's slot is reserved now and filled in once the block's length is known.
            int zeroOffsetByte = outputIndex++;     // Remember the start position of the block and skip the first byte as the starting block pointer needs to be set later
            // blockCounter is the distance from the code byte to the next code byte, counting the
            // code byte itself.
            int blockCounter = 1;                   // Start with 1 as the starting block pointer will be the first byte

            // Set up the number of remaining bytes
            int endOfBuffer = inputCount - 1;
            int index = inputOffset;

            // Encode the complete input buffer to the output buffer
            for (; endOfBuffer >= 0; endOfBuffer--)
            {
                // endOfBuffer counts down the remaining input bytes and reaches 0 on the last one.
                value = inputBuffer[index++];
                if (value == 0x00)
                {
                    // This block is complete as we have found a zero byte and we should from now on start a new block
                    outputBuffer[zeroOffsetByte] = (byte)blockCounter;

                    // Start a new block   
                    blockCounter = 1;                       // Reset the block counter
                    // The zero itself is not written; the code byte of the next block stands for
                    // it.
                    zeroOffsetByte = outputIndex;           // Remember the start position of the block, it represents the next block's starting block pointer
                    outputIndex++;
                }
                else
                {
                    // If the value is a normal value just copy it to the destination
                    outputBuffer[outputIndex++] = value;
                    blockCounter++;
                }

                // If the maximum amount of bytes for one block has been reached the block is complete
                if (blockCounter == 0xFF)
                {
                    // A full block of 254 nonzero bytes gets code 0xFF, which tells the decoder
                    // that no zero follows.
                    outputBuffer[zeroOffsetByte] = (byte)blockCounter;
                    blockCounter = 1;
                    zeroOffsetByte = outputIndex;
                    // If the input ends exactly on a full block, no further code byte is reserved.
                    // The write below then lands outside the returned length.
                    if (endOfBuffer != 0 || value == 0x00)
                    {
                        outputIndex++;
                    }
                }
            }

            // This closes the last block. For example, 11 00 22 encodes to 02 11 02 22.
            outputBuffer[zeroOffsetByte] = (byte)blockCounter;

            return outputIndex - outputOffset;
        }
        #endregion

        /// <summary>
        /// Decodes data specified in <paramref name="inputBuffer"/> using the COBS algorithm to a new location specified in <paramref name="outputBuffer"/>.
        /// </summary>
        /// <param name="inputBuffer">The source that should be decoded.</param>
        /// <param name="inputOffset">The offset within the source buffer to read the data from.</param>
        /// <param name="inputCount">The number of bytes to read.</param>
        /// <param name="outputBuffer">The destination buffer to write the decoded result to.</param>
        /// <param name="outputOffset">The offset within the destination buffer where decoded data should be written.</param>
        /// <param name="outputMaxCount">The maximum number of bytes that the destination buffer can receive without overflowing.</param>
        /// <returns>The number of actually decoded bytes.</returns>
        #region Decode(byte[] framingFrame, int framingFrameOffset, int framingFrameCount, byte[] decodedFrame, int decodedFrameOffset, int decodedFrameMaxSize)
        public static int Decode(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset, int outputMaxCount)
        {
            // Check input parameters
            if (inputOffset < 0 || inputCount <= 0 || inputOffset + inputCount > inputBuffer.Length) { throw new System.ArgumentException("Input array parameters invalid"); }

            // Check output parameters
            if (outputMaxCount < inputCount) { throw new System.ArgumentException(string.Format("Output buffer too small. Decoding {0} bytes require an output buffer of up to {1} bytes.", inputCount, inputCount)); }
            if (outputOffset < 0 || outputMaxCount <= 0 || outputOffset + outputMaxCount > outputBuffer.Length) { throw new System.ArgumentException("Output array parameters invalid"); }

            // Fill input buffer indizes
            int inputIndex = inputOffset;
            // Only count bytes are read, starting at inputOffset.
            int inputEndIndex = inputOffset + inputCount;

            // Fill output buffer indizes
            int outputIndex = outputOffset;

            // Block related indizes
            int blockCounter = 0;
            // Starting at 255 makes the first code byte emit no leading zero.
            int blockLength = 255;

            while (inputIndex < inputEndIndex)
            {
                byte value = inputBuffer[inputIndex++];

                // We never should find a 0x00 byte inside the encoded data
                if (value == 0x00)
                {
                    // A zero is the frame delimiter, so it can't be valid encoded content.
                    throw new System.Exception("Encoded COBS frame must not contain a 0 byte");
                }

                // Check if we are inside a block
                if (blockCounter != 0)
                {
                    // Since we are inside the block just copy the current byte to the output
                    outputBuffer[outputIndex++] = value;
                }
                else
                {
                    // Block counter reached 0 and we are at the end of the block
                    // Block lengths of 255 don't include an added zero byte at the beginning, otherwise we would encode the last byte wrong
                    if (blockLength != 0xFF)
                    {
                        // A code below 0xFF means a zero followed that block in the source. It is
                        // emitted when the next block starts, so no zero follows the final block.
                        // For example, 02 11 02 22 decodes to 11 00 22.
                        outputBuffer[outputIndex++] = 0x00;
                    }

                    // Start of a new block
                    blockLength = value;
                    blockCounter = value;
                }

                // Decrement the counter
                blockCounter--;
            }

            // Check that everything is properly decoded
            if (blockCounter != 0) { throw new System.Exception("COBS frame encoding is invalid"); }

            // Calculate the number of decoded bytes
            return outputIndex - outputOffset;
        }
        #endregion


        /// <summary>
        /// Calculates the maximum encoded size for an input buffer with a specified size.
        /// </summary>
        /// <param name="size">The size of a buffer that is foreseen to be encoded using the COBS algorithm.</param>
        /// <returns>The maximum number of bytes of the encoded result.</returns>
        #region MaxEncodedSize(int size)
        public static int MaxEncodedSize(int size)
        {
            // One code byte plus one extra per 254 input bytes. For example, 10 gives 11 and 254
            // gives 256.
            return size + 1 + (size / 254);
        }
        #endregion
    }
}
