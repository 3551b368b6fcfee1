/*
 * Decodes Monero's block-wise Base58. The input is cut into 11-character blocks that each yield 8
 * bytes, plus an optional shorter tail whose byte count comes from a length table. Decode sizes
 * the output and walks the blocks, and DecodeBlock turns one block into a big-endian number,
 * checks that it fits and writes its bytes. A bad character, an invalid tail length or an
 * oversized block raises FormatException.
 */
using System;

namespace MoneroCustomWallet
{
    public static class MoneroBase58
    {
        /// <summary>
        /// Indexed by the tail length in characters, it gives the tail's decoded byte count; -1
        /// marks lengths that no byte count encodes to.
        /// </summary>
        private static readonly int[] EncodedToDecoded = new int[]
        {
            0, -1, 1, 2, -1, 3, 4, 5, -1, 6, 7, 8
        };

        private const string Alphabet =
            "123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz";

        public static byte[] Decode(string encoded)
        {
            if (string.IsNullOrEmpty(encoded))
                return Array.Empty<byte>();

            // For a 95-char input this gives 8 full blocks and a 7-char tail, which the table maps
            // to 5 bytes, so the output is 8*8+5 = 69 bytes.
            int fullBlocks = encoded.Length / 11;
            int lastBlockLen = encoded.Length % 11;

            int lastBlockDecoded = 0;

            if (lastBlockLen > 0)
            {
                if (lastBlockLen >= EncodedToDecoded.Length ||
                    EncodedToDecoded[lastBlockLen] < 0)
                {
                    throw new FormatException(
                        $"Invalid Monero Base58 length (last block {lastBlockLen} chars)");
                }

                lastBlockDecoded = EncodedToDecoded[lastBlockLen];
            }

            byte[] result = new byte[fullBlocks * 8 + lastBlockDecoded];

            int destOffset = 0;

            for (int i = 0; i < fullBlocks; i++)
            {
                DecodeBlock(
                    encoded,
                    i * 11,
                    11,
                    result,
                    destOffset,
                    8);

                destOffset += 8;
            }

            if (lastBlockLen > 0)
            {
                DecodeBlock(
                    encoded,
                    fullBlocks * 11,
                    lastBlockLen,
                    result,
                    destOffset,
                    lastBlockDecoded);
            }

            return result;
        }

        private static void DecodeBlock(
            string src,
            int srcOffset,
            int srcLen,
            byte[] dest,
            int destOffset,
            int outputSize)
        {
            UInt128 value = 0;
            UInt128 multiplier = 1;

            // Walks right to left so each digit gets the next power of 58; UInt128 is needed
            // because 58^11 exceeds the 64-bit range.
            for (int i = srcOffset + srcLen - 1;
                i >= srcOffset;
                i--)
            {
                int digit = Alphabet.IndexOf(src[i]);

                if (digit < 0)
                {
                    throw new FormatException(
                        $"Invalid Base58 char: '{src[i]}'");
                }

                value += (ulong)digit * multiplier;
                multiplier *= 58;
            }

            // Rejects blocks whose value needs more than outputSize bytes, for example an 11-char
            // block whose value is above 2^64-1.
            if (value >> (8 * outputSize) != 0)
            {
                throw new FormatException(
                    $"Invalid Monero Base58 block: value exceeds {outputSize} bytes");
            }

            // Fills from the last byte back, so the most significant byte lands first
            // (big-endian).
            for (int i = outputSize - 1;
                i >= 0;
                i--)
            {
                dest[destOffset + i] =
                    (byte)(value & 0xFF);

                value >>= 8;
            }
        }
    }
}
