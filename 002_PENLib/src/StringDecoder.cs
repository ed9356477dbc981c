/*
 * Returns strings by integer id, reading encrypted records from an embedded resource stream. All
 * calls are serialized by a lock on the cache. The first call opens the reader, reads the key
 * header and the assembly's public key token, and builds a state value from the caller's stack
 * frame. Each record is located, decrypted with Decryptor, optionally masked and decompressed,
 * then interned and cached.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

internal static class StringDecoder {
    private static BinaryReader reader;
    private static byte[] sharedKey;
    private static Int16 defaultKeyLength;
    private static Int32 state;
    private static byte[] publicKeyToken;
    /// <summary>
    /// The capacity equals the cache count at which the reader and keys are released.
    /// </summary>
    private static readonly Dictionary<Int32, String> cache = new Dictionary<Int32, String>(831);
    [MethodImpl(MethodImplOptions.NoInlining)]
    internal static String DecodeString(Int32 x) {
        Assembly asb = null; Stream ss = null; Int32 c = -1; StackTrace reference = null;
        // Monitor is reentrant, so the recursive alias lookup below can take the same lock again.
        Monitor.Enter(cache);
        try {
            String s;
            // A cached id is served without the stream, so it still works after the reader has
            // been released.
            if (cache.TryGetValue(x, out s)) return s;
            if (reader == null) {
                asb = Assembly.GetExecutingAssembly();
                state = 1610370;
                ss = asb.GetManifestResourceStream("\u2007\u2000\u2001\u2009\u2004\u2007\u2003\u2001\u2008\u200B\u2005\u2007\u2006");
                c = 1;
                reference = new StackTrace(c, false);
                state ^= 6470 | c;
                c = c - 1;
                StackFrame sf = reference.GetFrame(c);
                MethodBase mb = sf != null ? sf.GetMethod() : null;
                state ^= c + 128;
                Type type = mb != null ? mb.DeclaringType : null;
                if (sf == null) {
                    state ^= 219315;
                }
                Boolean isHandle = type == typeof(RuntimeMethodHandle);
                state ^= 160;
                if (!isHandle) {
                    isHandle = type == null;
                    if (isHandle) {
                        state ^= 219283;
                    }
                }
                if (isHandle == (reference != null)) {
                    state ^= 32;
                }
                state ^= 6502 | c + 1;
                reader = new BinaryReader(ss);
                // A nonzero header length reads one key shared by every record; zero instead reads
                // a default key length, where -1 means each record stores its own.
                Int16 headerLength = (Int16)(reader.ReadInt16() ^ -21755);
                if (headerLength == 0) {
                    defaultKeyLength = (Int16)(reader.ReadInt16() ^ -23898);
                }
                else {
                    sharedKey = reader.ReadBytes(headerLength);
                }
                AssemblyName assemblyName;
                try {
                    assemblyName = asb.GetName();
                }
                catch {
                    assemblyName = new AssemblyName(asb.FullName);
                }
                // An empty token is treated the same as no token.
                publicKeyToken = assemblyName.GetPublicKeyToken();
                if ((publicKeyToken != null) && (publicKeyToken.Length == 0)) {
                    publicKeyToken = null;
                }
                state = state & 268435314 ^ 6788;
            }
            // The id, XORed with a constant, is the record's byte offset in the stream.
            Int32 ComputedKey = x ^ -1679855381;
            reader.BaseStream.Position = ComputedKey;
            byte[] keyBuffer;
            Int16 keyLength;
            if (sharedKey != null) {
                keyBuffer = sharedKey;
            }
            else {
                if (defaultKeyLength == -1) {
                    keyLength = (Int16)(reader.ReadInt16() ^ -16043 ^ ComputedKey);
                }
                else {
                    keyLength = defaultKeyLength;
                }
                if (keyLength == 0) {
                    keyBuffer = null;
                }
                else {
                    keyBuffer = reader.ReadBytes(keyLength);
                }
            }
            // The decoded word carries the Unicode flag in bit 31, the compression flag in bit 30
            // and the payload length in the low 30 bits.
            Int32 ContentLengthRaw = reader.ReadInt32() ^ ComputedKey ^ -1334095400;
            byte[] b;
            // A value of -2 marks an alias whose next four bytes give another id; the result is
            // cached under that id and not under the one requested.
            if (ContentLengthRaw == -2) {
                b = reader.ReadBytes(4);
                x = -1334095400;
                x = (b[2] | b[3] << 16 | b[0] << 8 | b[1] << 24) ^ -x;
                return DecodeString(x);
            }
            Boolean IsUnicode = (ContentLengthRaw & Int32.MinValue) != 0;
            Boolean IsCompressed = (ContentLengthRaw & 0x40000000) != 0;
            ContentLengthRaw = ContentLengthRaw & 0x3FFFFFFF;
            byte[] vBuffer = Decryptor.Decrypt(keyBuffer, reader.ReadBytes(ContentLengthRaw));
            if ((publicKeyToken != null) != (state != 1607814)) {
                for (Int32 i = 0; i < ContentLengthRaw; i++) {
                    // Each token byte is rotated left by 3 bits, so 0x81 becomes 0x0C, and the
                    // token repeats every 8 bytes.
                    byte k = publicKeyToken[i & 7];
                    k = (byte)(k << 3 | k >> 5);
                    vBuffer[i] = (byte)(vBuffer[i] ^ k);
                }
            }
            Int32 IntegrityCheck = state - 12; byte[] outputBuffer; Int32 outputLength;
            if (IsCompressed) {
                // The first four payload bytes give the output length, with byte 1 highest, then
                // bytes 0, 3 and 2; compressed data starts at offset 4.
                outputLength = (vBuffer[2] | vBuffer[0] << 16 | vBuffer[3] << 8 | vBuffer[1] << 24);
                outputBuffer = new byte[outputLength];
                Decompress(vBuffer, 4, outputBuffer);
            }
            else {
                outputBuffer = vBuffer;
                outputLength = ContentLengthRaw;
            }
            // With the Unicode flag set, each byte becomes one char; otherwise the bytes are
            // decoded as UTF-16LE, two bytes per char.
            if (IsUnicode && IntegrityCheck == 1607802) {
                Char[] d = new Char[outputLength];
                for (Int32 i = 0; i < outputLength; i++) {
                    d[i] = (Char)outputBuffer[i];
                }
                s = new String(d);
            }
            else {
                s = Encoding.Unicode.GetString(outputBuffer, 0, outputBuffer.Length);
            }
            // The shift applies to the whole sum, and if the result misses the expected value, the
            // text is replaced by a hex number derived from the id and length.
            IntegrityCheck += 127 + (IntegrityCheck & 3) << 5;
            if (IntegrityCheck != 1611930) {
                s = unchecked((x + ContentLengthRaw ^ 936568 ^ IntegrityCheck & 1293)).ToString("X");
            }
            s = String.Intern(s);
            cache.Add(x, s);
            // After 831 strings, the stream and keys are dropped, and a later uncached id reopens
            // them through the first-call path.
            if (cache.Count == 831) {
                reader.Close();
                reader = null;
                publicKeyToken = null;
                sharedKey = null;
            }
            return s;
        }
        finally {
            Monitor.Exit(cache);
        }
    }

    /// <summary>
    /// A flag byte precedes every 8 items, and mask starts at 128 so the first pass loads it. A set
    /// bit reads two bytes as a copy: the count is the top 6 bits plus 3, and the distance is the
    /// low 10 bits. For example, 0x0D 0x05 copies 6 bytes from 261 back. A clear bit copies one
    /// literal byte, and a distance reaching before the output start returns -1.
    /// </summary>
    private static Int32 Decompress(Byte[] input, Int32 offset, Byte[] output) {
        Int32 written = 0, flags = 0, mask = 128, length = output.Length, count, distance;
        while (written < length) {
            if ((mask = mask << 1) == 256) {
                mask = 1;
                flags = input[offset++];
            }
            if ((flags & mask) != 0) {
                count = (input[offset] >> 2) + 3;
                distance = (input[offset] << 8 | input[offset + 1]) & 1023;
                offset += 2;
                Int32 source = written - distance;
                if (source < 0) {
                    return -1;
                }
                while ((count = count - 1) >= 0 && written < length) {
                    output[written++] = output[source++];
                }
            }
            else {
                output[written++] = input[offset++];
            }
        }
        return 0;
    }
}
