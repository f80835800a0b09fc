/*
 * Computes MD5 in plain managed code. gl pads the input and runs each 64-byte block through 64
 * mixing rounds driven by the Shifts and Sines tables. It then writes the four state words out,
 * low byte first, as the 16-byte digest.
 */
using System;

/// <summary>
/// MD5 digest (RFC 1321) computed without System.Security.Cryptography, for hosts where
/// MD5.Create() throws.
/// </summary>
static class HashUtility
{
    /// <summary>
    /// These are the left-rotation amounts for each round, one row of sixteen for each of the four
    /// round groups.
    /// </summary>
    static readonly int[] Shifts =
    {
        7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22, 7, 12, 17, 22,
        5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20, 5, 9, 14, 20,
        4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23, 4, 11, 16, 23,
        6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21, 6, 10, 15, 21
    };

    static readonly uint[] Sines = BuildSines();

    /// <summary>
    /// T[i] = floor(2^32 * |sin(i + 1)|), the table of RFC 1321 section 3.4.
    /// </summary>
    static uint[] BuildSines()
    {
        uint[] table = new uint[64];
        for (int i = 0; i < 64; i++)
        {
            // Because |sin| is below 1, the product is below 2^32 and the floored value fits in a
            // uint.
            table[i] = (uint)(long)Math.Floor(Math.Abs(Math.Sin(i + 1)) * 4294967296.0);
        }
        return table;
    }

    /// <summary>
    /// Returns the 16-byte MD5 digest of data.
    /// </summary>
    public static byte[] gl(byte[] data)
    {
        // Padding: a 0x80 byte, zeros up to 56 bytes mod 64, then the bit length, little-endian.
        int paddedLength = ((data.Length + 8) / 64 + 1) * 64;
        // For 55 bytes, (63 / 64 + 1) * 64 = 64, which is one block. For 56 bytes, (64 / 64 + 1) *
        // 64 = 128, because the 0x80 byte and the 8-byte length no longer fit in one block.
        byte[] message = new byte[paddedLength];
        Buffer.BlockCopy(data, 0, message, 0, data.Length);
        message[data.Length] = 0x80;
        // The bit length fills the last 8 bytes, least significant byte first. The bytes between
        // the 0x80 byte and the length stay zero from allocation.
        ulong bitLength = (ulong)data.Length * 8;
        for (int i = 0; i < 8; i++)
        {
            message[paddedLength - 8 + i] = (byte)(bitLength >> (8 * i));
        }

        uint a0 = 0x67452301, b0 = 0xefcdab89, c0 = 0x98badcfe, d0 = 0x10325476;
        uint[] words = new uint[16];
        // Each block is mixed into a working copy of the state, and the result is then added back,
        // so the state carries from one block to the next.
        for (int block = 0; block < paddedLength; block += 64)
        {
            for (int i = 0; i < 16; i++)
            {
                words[i] = ReadWordLittleEndian(message, block + i * 4);
            }
            uint a = a0, b = b0, c = c0, d = d0;
            for (int i = 0; i < 64; i++)
            {
                uint f;
                int g;
                // The four round groups differ in the boolean function f and in which word g is
                // read: in order, then 5i+1, 3i+5 and 7i, all mod 16. For example, round i = 17
                // reads word 86 % 16 = 6.
                if (i < 16)
                {
                    f = (b & c) | (~b & d);
                    g = i;
                }
                else if (i < 32)
                {
                    f = (d & b) | (~d & c);
                    g = (5 * i + 1) % 16;
                }
                else if (i < 48)
                {
                    f = b ^ c ^ d;
                    g = (3 * i + 5) % 16;
                }
                else
                {
                    f = c ^ (b | ~d);
                    g = (7 * i) % 16;
                }
                uint sum = a + f + Sines[i] + words[g];
                a = d;
                d = c;
                c = b;
                // Sum is rotated left by this round's shift and added to b, while the other three
                // words move down one place.
                b = b + ((sum << Shifts[i]) | (sum >> (32 - Shifts[i])));
            }
            a0 += a;
            b0 += b;
            c0 += c;
            d0 += d;
        }

        byte[] digest = new byte[16];
        uint[] state = { a0, b0, c0, d0 };
        for (int i = 0; i < 16; i++)
        {
            // Byte i of the digest is byte i % 4 of state word i / 4, so a0 supplies bytes 0 to 3,
            // lowest byte first.
            digest[i] = (byte)(state[i / 4] >> (8 * (i % 4)));
        }
        return digest;
    }

    /// <summary>
    /// Builds a word from four bytes at offset, with the first byte as the least significant.
    /// </summary>
    static uint ReadWordLittleEndian(byte[] bytes, int offset)
    {
        return (uint)(bytes[offset] | bytes[offset + 1] << 8 | bytes[offset + 2] << 16 | bytes[offset + 3] << 24);
    }
}
