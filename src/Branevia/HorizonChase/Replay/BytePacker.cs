/*
 * Serialises integers, quantised floats, rectangles, 3D points, unit directions and strings into a
 * caller-supplied byte array and reads them back. Apart from the string pair, each Pack and Unpack
 * method starts at startIdx and returns the index just past its bytes, so calls chain, and a
 * reader must unpack in the packing order with the same ranges and bit or byte counts. Integer
 * writers put the low byte first, building wider forms from narrower ones. FloatToFixed quantises
 * a float into 0..fixedRange and FixedToFloat reverses it; the float, point and direction formats
 * rest on this pair. The array must be large enough.
 */
using System;
using UnityEngine;


namespace Branevia.HorizonChase.Replay
{
    /// <summary>
    /// Compact serialization library for Unity.
    /// </summary>
    internal static class BytePacker
    {
        /// <summary>
        /// Writes the low 16 bits as two bytes, low byte first: 0x1234 becomes 0x34 then 0x12.
        /// </summary>
        internal static int PackShort(byte[] bytes, int startIdx, ushort value)
        {
            bytes[startIdx++] = (byte)(value & (uint)byte.MaxValue);
            bytes[startIdx++] = (byte)((value >> 8) & (uint)byte.MaxValue);
            return startIdx;
        }

        /// <summary>
        /// Reverses PackShort, taking the first byte as the low half and the second as the high
        /// half.
        /// </summary>
        internal static int UnpackShort(byte[] bytes, int startIdx, out ushort value)
        {
            byte b1 = bytes[startIdx++];
            byte b2 = bytes[startIdx++];
            value = (ushort)(b1 | (b2 << 8));
            return startIdx;
        }

        /// <summary>
        /// Writes only the low 24 bits as three low-first bytes, and higher bits are dropped:
        /// 0x01ABCDEF is stored as EF CD AB and reads back as 0xABCDEF.
        /// </summary>
        internal static int PackSemiInt(byte[] bytes, int startIdx, uint value)
        {
            bytes[startIdx++] = (byte)(value & byte.MaxValue);
            bytes[startIdx++] = (byte)((value >> 8) & byte.MaxValue);
            bytes[startIdx++] = (byte)((value >> 16) & byte.MaxValue);
            return startIdx;
        }

        /// <summary>
        /// Rebuilds a 24-bit value, so the top byte of the result is always zero.
        /// </summary>
        internal static int UnpackSemiInt(byte[] bytes, int startIdx, out uint value)
        {
            byte b1 = bytes[startIdx++];
            byte b2 = bytes[startIdx++];
            byte b3 = bytes[startIdx++];
            value = b1 | ((uint)b2 << 8) | ((uint)b3 << 16);
            return startIdx;
        }

        /// <summary>
        /// Four bytes, low byte first, written as the low 16-bit half followed by the high half.
        /// </summary>
        internal static int PackInt(byte[] bytes, int startIdx, uint value)
        {
            startIdx = PackShort(bytes, startIdx, (ushort)(value & ushort.MaxValue));
            startIdx = PackShort(bytes, startIdx, (ushort)((value >> 16) & ushort.MaxValue));
            return startIdx;
        }

        /// <summary>
        /// Reads the halves in the order PackInt wrote them and shifts the second into the upper 16
        /// bits.
        /// </summary>
        internal static int UnpackInt(byte[] bytes, int startIdx, out uint value)
        {
            ushort low;
            startIdx = UnpackShort(bytes, startIdx, out low);
            ushort high;
            startIdx = UnpackShort(bytes, startIdx, out high);
            value = low | ((uint)high << 16);
            return startIdx;
        }

        /// <summary>
        /// Bias added before a rectangle component is stored as unsigned, so negatives become large
        /// positives: -5 is stored as 1073741819 and the bias is subtracted again on reading.
        /// </summary>
        private const int _signedIntOffset = 1 << 30;

        /// <summary>
        /// Stores x, y, width and height in that order as 16 bytes; each is rounded to the nearest
        /// integer first, so fractional parts are lost.
        /// </summary>
        internal static int PackIntRect(byte[] bytes, int startIdx, Rect value)
        {
            startIdx = PackInt(bytes, startIdx, (uint)(Mathf.RoundToInt(value.x) + _signedIntOffset));
            startIdx = PackInt(bytes, startIdx, (uint)(Mathf.RoundToInt(value.y) + _signedIntOffset));
            startIdx = PackInt(bytes, startIdx, (uint)(Mathf.RoundToInt(value.width) + _signedIntOffset));
            startIdx = PackInt(bytes, startIdx, (uint)(Mathf.RoundToInt(value.height) + _signedIntOffset));
            return startIdx;
        }

        /// <summary>
        /// Removes the bias from each field in the order PackIntRect wrote them; every decoded
        /// field is a whole number.
        /// </summary>
        internal static int UnpackIntRect(byte[] bytes, int startIdx, out Rect value)
        {
            var rect = new Rect();
            uint val;
            startIdx = UnpackInt(bytes, startIdx, out val);
            rect.x = (int)(val - (1 << 30));
            startIdx = UnpackInt(bytes, startIdx, out val);
            rect.y = (int)(val - (1 << 30));
            startIdx = UnpackInt(bytes, startIdx, out val);
            rect.width = (int)(val - (1 << 30));
            startIdx = UnpackInt(bytes, startIdx, out val);
            rect.height = (int)(val - (1 << 30));
            value = rect;
            return startIdx;
        }

        /// <summary>
        /// Eight bytes, low 32-bit half first.
        /// </summary>
        internal static int PackLong(byte[] bytes, int startIdx, ulong value)
        {
            startIdx = PackInt(bytes, startIdx, (uint)(value & uint.MaxValue));
            startIdx = PackInt(bytes, startIdx, (uint)((value >> 32) & uint.MaxValue));
            return startIdx;
        }

        internal static int UnpackLong(byte[] bytes, int startIdx, out ulong value)
        {
            uint low;
            startIdx = UnpackInt(bytes, startIdx, out low);
            uint high;
            startIdx = UnpackInt(bytes, startIdx, out high);
            value = low | ((ulong)high << 32);
            return startIdx;
        }

        /// <summary>
        /// Writes 7 bits per byte, least significant group first, setting the top bit on every byte
        /// but the last: 300 gives 0xAC 0x02. Values below 128 take one byte and the largest uint
        /// takes five.
        /// </summary>
        internal static int PackVarInt(byte[] bytes, int startIdx, uint value)
        {
            int c = 0;

            for (; c < 5; c++)
            {
                byte b = (byte)(value & 127);
                value >>= 7;
                if (value != 0) b |= 128;
                bytes[startIdx++] = b;

                // Stopping only after the byte is written means zero still takes one byte.
                if (value == 0) break;
            }

            if (c == 5)
                Debug.LogWarning("[BytePacker::PackVarInt] Number seems to be too big. Something probably went wrong...");

            return startIdx;
        }

        /// <summary>
        /// Reverses PackVarInt: 0xAC 0x02 gives 44 | (2 &lt;&lt; 7) = 300. Reading stops at the
        /// first byte with its top bit clear, or after five bytes.
        /// </summary>
        internal static int UnpackVarInt(byte[] bytes, int startIdx, out uint value)
        {
            value = 0;

            int c = 0;
            for (; c < 5; c++)
            {
                uint b = bytes[startIdx++];
                value = value | ((b & 127) << (7 * c));
                if ((b & 128) == 0) break;
            }

            // c reaches 5 only when none of the five bytes read had its top bit clear.
            if (c == 5)
                Debug.LogWarning("[BytePacker::UnpackVarInt] Number seems to be too big. Something probably went wrong...");

            return startIdx;
        }

        /// <summary>
        /// Writes the lowest numBytes bytes of value, low byte first; bytes above them are
        /// discarded.
        /// </summary>
        internal static int PackFixedLong(byte[] bytes, int startIdx, ulong value, int numBytes)
        {
            for (int i = 0; i < numBytes; i++)
            {
                bytes[startIdx++] = (byte)(value & byte.MaxValue);
                value >>= 8;
            }

            return startIdx;
        }

        /// <summary>
        /// Reads numBytes bytes, low byte first, so the upper bytes of the result stay zero.
        /// </summary>
        internal static int UnpackFixedLong(byte[] bytes, int startIdx, out ulong value, int numBytes)
        {
            value = 0;

            for (int i = 0; i < numBytes; i++)
            {
                value = value | ((ulong)bytes[startIdx++] << (8 * i));
            }

            return startIdx;
        }

        /// <summary>
        /// Maps num linearly from [minValue, maxValue] onto 0..fixedRange and rounds; values
        /// outside the range clamp to 0 or fixedRange. Example: 25 in [0, 100] with range 255 gives
        /// 63.75, stored as 64.
        /// </summary>
        internal static uint FloatToFixed(float num, int fixedRange, float minValue, float maxValue)
        {
            return (uint)Mathf.RoundToInt(Mathf.Clamp01((num - minValue) / (maxValue - minValue)) * fixedRange);
        }

        /// <summary>
        /// Linear inverse of FloatToFixed: 64 in [0, 100] with range 255 returns about 25.098, so
        /// an in-range value comes back within half a step of (maxValue - minValue) / fixedRange.
        /// </summary>
        internal static float FixedToFloat(uint num, int fixedRange, float minValue, float maxValue)
        {
            return ((float)num / fixedRange) * (maxValue - minValue) + minValue;
        }

        /// <summary>
        /// Stores a direction as two quantised angles: pitch in precisionX bits over -90..90
        /// degrees in the high bits, heading in precisionY bits over -180..180 in the low bits.
        /// Magnitude is not stored.
        /// </summary>
        internal static uint EncodeDirectionWithPrecision(Vector3 value, int precisionX, int precisionY)
        {
            int rangeX = (1 << precisionX) - 1;
            int rangeY = (1 << precisionY) - 1;

            Vector3 directionFlat = value;
            directionFlat.y = 0;
            // Heading is measured in the XZ plane from +Z and made negative for directions towards
            // -X.
            float anglePlanar = Vector3.Angle(Vector3.forward, directionFlat);
            if (directionFlat.x < 0)
                anglePlanar = -anglePlanar;
            // Pitch comes from the normalised y and is negated for upward vectors, because a
            // positive rotation about Vector3.right, as the decoder applies it, tilts forward
            // downwards.
            float angleVertical = Mathf.Abs(Mathf.Asin(Mathf.Clamp(value.normalized.y, -1f, 1f))) * Mathf.Rad2Deg;
            if (value.y > 0)
                angleVertical = -angleVertical;

            // An exact zero angle falls between steps: with 12 bits, 0 degrees maps to 2047.5 and
            // rounds to a neighbour about 0.02 degrees away.
            uint fixedVertical = FloatToFixed(angleVertical, rangeX, -90, 90);
            uint fixedPlanar = FloatToFixed(anglePlanar, rangeY, -180, 180);

            // With 12 and 12 bits this fills 24 bits, matching PackSemiInt; with 7 and 9 it fills
            // 16, matching PackShort.
            uint packedDirection = (fixedVertical << precisionY) | (fixedPlanar << 0);

            return packedDirection;

        }

        /// <summary>
        /// Splits the value with the same bit layout, rebuilds both angles, then rotates
        /// Vector3.forward by the pitch about X and the heading about Y, so the result always has
        /// unit length.
        /// </summary>
        internal static Vector3 DecodeDirectionWithPrecision(uint packed, int precisionX, int precisionY)
        {
            int rangeX = (1 << precisionX) - 1;
            int rangeY = (1 << precisionY) - 1;

            float angleVertical = FixedToFloat((uint)((packed >> precisionY) & rangeX), rangeX, -90, 90);
            float anglePlanar = FixedToFloat((uint)((packed >> 0) & rangeY), rangeY, -180, 180);

            Vector3 value = Quaternion.AngleAxis(anglePlanar, Vector3.up) * Quaternion.AngleAxis(angleVertical, Vector3.right) * Vector3.forward;

            return value;
        }

        /// <summary>
        /// One byte: 255 steps across [minValue, maxValue].
        /// </summary>
        internal static int PackSmallFloat(byte[] bytes, int startIdx, float value, float minValue, float maxValue)
        {
            bytes[startIdx++] = (byte)FloatToFixed(value, byte.MaxValue, minValue, maxValue);
            return startIdx;
        }

        internal static int UnpackSmallFloat(byte[] bytes, int startIdx, out float value, float minValue, float maxValue)
        {
            value = FixedToFloat(bytes[startIdx++], byte.MaxValue, minValue, maxValue);
            return startIdx;
        }

        /// <summary>
        /// Copies the float's four raw bytes exactly, in the byte order BitConverter uses on this
        /// machine.
        /// </summary>
        internal static int PackHighPrecisionFloat(byte[] bytes, int startIdx, float value)
        {
            byte[] valueBytes = BitConverter.GetBytes(value);
            for (int i = 0; i < valueBytes.Length; i++)
            {
                bytes[startIdx++] = valueBytes[i];
            }
            return startIdx;
        }

        /// <summary>
        /// Reads four bytes in BitConverter's order and advances by four.
        /// </summary>
        internal static int UnpackHighPrecisionFloat(byte[] bytes, int startIdx, out float value)
        {
            value = BitConverter.ToSingle(bytes, startIdx);
            return startIdx + 4;
        }
        
        /// <summary>
        /// Two bytes: 65535 steps across [minValue, maxValue], so a 0..100 range resolves to about
        /// 0.0015.
        /// </summary>
        internal static int PackFloat(byte[] bytes, int startIdx, float value, float minValue, float maxValue)
        {
            startIdx = PackShort(bytes, startIdx, (ushort)FloatToFixed(value, ushort.MaxValue, minValue, maxValue));
            return startIdx;
        }

        internal static int UnpackFloat(byte[] bytes, int startIdx, out float value, float minValue, float maxValue)
        {
            ushort packed;
            startIdx = UnpackShort(bytes, startIdx, out packed);
            value = FixedToFloat(packed, ushort.MaxValue, minValue, maxValue);
            return startIdx;
        }

		/// <summary>
		/// Six bytes, 16 bits per axis.
		/// </summary>
		internal static int PackLargePoint(byte[] bytes, int startIdx, Vector3 value, Vector3 minValue, Vector3 maxValue)
		{
			return PackPoint(bytes, startIdx, value, minValue, maxValue, 6);
		}

		internal static int UnpackLargePoint(byte[] bytes, int startIdx, out Vector3 value, Vector3 minValue, Vector3 maxValue)
		{
			return UnpackPoint(bytes, startIdx, out value, minValue, maxValue, 6);
		}
		
		/// <summary>
		/// Four bytes: 11 bits for X and Z, 10 for Y.
		/// </summary>
		internal static int PackMediumPoint(byte[] bytes, int startIdx, Vector3 value, Vector3 minValue, Vector3 maxValue)
		{
			return PackPoint(bytes, startIdx, value, minValue, maxValue, 4);
		}

		internal static int UnpackMediumPoint(byte[] bytes, int startIdx, out Vector3 value, Vector3 minValue, Vector3 maxValue)
		{
			return UnpackPoint(bytes, startIdx, out value, minValue, maxValue, 4);
		}

		/// <summary>
		/// Three bytes, 8 bits per axis.
		/// </summary>
		internal static int PackSmallPoint(byte[] bytes, int startIdx, Vector3 value, Vector3 minValue, Vector3 maxValue)
		{
			return PackPoint(bytes, startIdx, value, minValue, maxValue, 3);
		}

		internal static int UnpackSmallPoint(byte[] bytes, int startIdx, out Vector3 value, Vector3 minValue, Vector3 maxValue)
		{
			return UnpackPoint(bytes, startIdx, out value, minValue, maxValue, 3);
		}

		/// <summary>
		/// Splits 8 * numBytes bits as ceil(total / 3) for X and Z, with the remainder for Y: 32
		/// bits give 11, 10 and 11; 48 give 16 each.
		/// </summary>
		internal static int PackPoint(byte[] bytes, int startIdx, Vector3 value, Vector3 minValue, Vector3 maxValue, int numBytes)
		{
			int totalBits = 8 * numBytes;
			int bitsX = Mathf.CeilToInt(totalBits / 3f);
			int bitsY = totalBits - 2 * bitsX;
			int bitsZ = bitsX;
			return PackPoint(bytes, startIdx, value, minValue, maxValue, bitsX, bitsY, bitsZ);
		}

		/// <summary>
		/// Repeats PackPoint's split so the bit fields line up.
		/// </summary>
		internal static int UnpackPoint(byte[] bytes, int startIdx, out Vector3 value, Vector3 minValue, Vector3 maxValue, int numBytes)
		{
			int totalBits = 8 * numBytes;
			int bitsX = Mathf.CeilToInt(totalBits / 3f);
			int bitsY = totalBits - 2 * bitsX;
			int bitsZ = bitsX;
			return UnpackPoint(bytes, startIdx, out value, minValue, maxValue, bitsX, bitsY, bitsZ);
		}

		/// <summary>
		/// Quantises each axis with its own range, a field of n bits having 2^n - 1 steps, then
		/// lays them out X highest, then Y, Z lowest, and writes the fewest bytes holding all bits.
		/// Total bits must stay within 64 and each field within 31.
		/// </summary>
		internal static int PackPoint(byte[] bytes, int startIdx, Vector3 value, Vector3 minValue, Vector3 maxValue, int bitsX, int bitsY, int bitsZ)
		{
			int maskX = (1 << bitsX) - 1;
			int maskY = (1 << bitsY) - 1;
			int maskZ = (1 << bitsZ) - 1;
			ulong fixedX = FloatToFixed(value.x, maskX, minValue.x, maxValue.x);
			ulong fixedY = FloatToFixed(value.y, maskY, minValue.y, maxValue.y);
			ulong fixedZ = FloatToFixed(value.z, maskZ, minValue.z, maxValue.z);
			ulong packedPoint = (fixedX << (bitsY + bitsZ)) | (fixedY << bitsZ) | (fixedZ);
			int totalNumBytes = Mathf.CeilToInt((bitsX + bitsY + bitsZ) / 8f);
			return PackFixedLong(bytes, startIdx, packedPoint, totalNumBytes);
		}

		/// <summary>
		/// Reads the same byte count and peels fields from the low end, Z then Y then X, the
		/// reverse of how PackPoint shifted them in.
		/// </summary>
		internal static int UnpackPoint(byte[] bytes, int startIdx, out Vector3 value, Vector3 minValue, Vector3 maxValue, int bitsX, int bitsY, int bitsZ)
		{
			int maskX = (1 << bitsX) - 1;
			int maskY = (1 << bitsY) - 1;
			int maskZ = (1 << bitsZ) - 1;
			ulong packedPoint;
			int totalNumBytes = Mathf.CeilToInt((bitsX + bitsY + bitsZ) / 8f);
			startIdx = UnpackFixedLong(bytes, startIdx, out packedPoint, totalNumBytes);
			uint fixedZ = (uint)(packedPoint & (uint)maskZ); packedPoint = packedPoint >> bitsZ;
			uint fixedY = (uint)(packedPoint & (uint)maskY); packedPoint = packedPoint >> bitsY;
			uint fixedX = (uint)(packedPoint & (uint)maskX);
			value.x = FixedToFloat(fixedX, maskX, minValue.x, maxValue.x);
			value.y = FixedToFloat(fixedY, maskY, minValue.y, maxValue.y);
			value.z = FixedToFloat(fixedZ, maskZ, minValue.z, maxValue.z);
			return startIdx;
		}

		/// <summary>
		/// Pass normalized as false when value may not be unit length; it is then normalised before
		/// encoding.
		/// </summary>
		internal static int PackDirection(byte[] bytes, int startIdx, Vector3 value, bool normalized)
		{
			if (normalized)
				return PackDirection(bytes, startIdx, value);
			else
				return PackDirection(bytes, startIdx, value.normalized);
		}

		/// <summary>
		/// Three bytes: 12 bits of pitch and 12 of heading.
		/// </summary>
		internal static int PackDirection(byte[] bytes, int startIdx, Vector3 value)
		{
			uint packed = EncodeDirectionWithPrecision(value, 12, 12);
			startIdx = PackSemiInt(bytes, startIdx, packed);
			return startIdx;
		}

		internal static int UnpackDirection(byte[] bytes, int startIdx, out Vector3 value)
		{
			uint packed;
			startIdx = UnpackSemiInt(bytes, startIdx, out packed);
			value = DecodeDirectionWithPrecision(packed, 12, 12);
			return startIdx;
		}

		/// <summary>
		/// Two bytes: 7 bits of pitch, in steps of about 1.4 degrees, and 9 of heading, in steps of
		/// about 0.7 degrees.
		/// </summary>
		internal static int PackMediumDirection(byte[] bytes, int startIdx, Vector3 value)
		{
			ushort packed = (ushort)EncodeDirectionWithPrecision(value, 7, 9);
			startIdx = PackShort(bytes, startIdx, packed);
			return startIdx;
		}

		internal static int UnpackMediumDirection(byte[] bytes, int startIdx, out Vector3 value)
		{
			ushort packed;
			startIdx = UnpackShort(bytes, startIdx, out packed);
			value = DecodeDirectionWithPrecision(packed, 7, 9);
			return startIdx;
		}

        /// <summary>
        /// Scratch space shared by every PackString call; the encoded string plus its terminating
        /// zero must fit in it.
        /// </summary>
        private static readonly byte[] _tempBuffer = new byte[4096]; //max string size

		/// <summary>
		/// Encodes value as UTF-8 into the scratch buffer, appends a zero byte and copies exactly
		/// numBytes into bytes as a fixed-width field. It returns nothing, so the caller advances
		/// index by numBytes. An encoding of numBytes bytes or more is cut off with no terminator,
		/// possibly mid-character.
		/// </summary>
		internal static void PackString(byte[] bytes, int index, string value, int numBytes)
		{
			int count = System.Text.Encoding.UTF8.GetBytes(value, 0, value.Length, _tempBuffer, 0);
			_tempBuffer[count] = 0;
            Array.Copy(_tempBuffer, 0, bytes, index, numBytes);
        }

		/// <summary>
		/// Decodes up to the first zero byte, or all numBytes if there is none, so padding after
		/// the terminator is not returned.
		/// </summary>
		internal static string UnpackString(byte[] bytes, int index, int numBytes)
		{
			int i = 0;
			while (i < numBytes && bytes[index + i] != 0)
			{
				i++;
			}
			return System.Text.Encoding.UTF8.GetString(bytes, index, i);
		}
	}
}
