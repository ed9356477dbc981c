/*
 * Decrypts y in place with bytes from a linear congruential generator seeded from x[0..2] and y's
 * length, chaining each encrypted byte into the next, and returns y.
 */
using System;

internal static class Decryptor {
    public static byte[] Decrypt(byte[] x, byte[] y) {
        byte k1 = x[1];
        int len = y.Length;
        byte ofs = (byte)(len + 11 ^ k1 + 7);
        uint s0 = (uint)(x[0] | x[2] << 8) + ((uint)ofs << 3);
        ushort s = 0; byte c = 0, t;
        for (Int32 i = 0; i < len; i++) {
            if ((i & 1) == 0) {
                // One generator step yields 16 bits, used as two key bytes, low byte first.
                s0 = unchecked(s0 * 214013u + 2531011u);
                s = (UInt16)(s0 >> 0x10);
            }
            c = (byte)s;
            s >>= 0x08;
            t = y[i];
            y[i] = (byte)(t ^ k1 ^ ofs + 3 ^ c);
            ofs = t;
        }
        return y;
    }
}
