/*
 * Decodes fixed-layout binary records held in byte arrays into value structs. The
 * BitConverterWithLimitCheck helpers read integers, floats and small composite types, and return
 * zero, false or a default struct instead of throwing when the array is null or too short.
 * emrCOMMENT keeps a comment record's payload and its DataSize, and each of its methods decodes
 * one kind of embedded record at a caller-given start offset: first the 16-byte header (type,
 * flags, record size, data size) from start+4, then that record's own fields. None of these
 * methods checks Type, so the caller must pick the method matching the record. Several methods
 * check declared sizes and throw DataMisalignedException on a mismatch; emfPlusDrawLines keeps raw
 * point bytes and decodes a point only when asked.
 */
using System;

namespace EmfProcessor
{
    /// <summary>
    /// Every method checks that the whole field fits before reading, so a short or null array gives
    /// a zero or default value rather than an exception.
    /// </summary>
    public static class BitConverterWithLimitCheck
    {
        /// <summary>
        /// Builds the value least significant byte first, whatever the machine's byte order. Bytes
        /// 0xFE, 0xFF give 254 + 255*256 = 65534, and the cast to short turns that into -2.
        /// </summary>
        public static short ToInt16(Byte[] data, int startOffset)
        {
            if (data == null || startOffset < 0 || (data.Length < startOffset + 2))
                return 0;
            return (short)(data[startOffset] + data[1 + startOffset] * 256);
        }

        public static UInt16 ToUInt16(Byte[] data, int startOffset)
        {
            if (data == null || startOffset < 0 || (data.Length < startOffset + 2))
                return 0;
            return (UInt16)(data[startOffset] + data[1 + startOffset] * 256);
        }

        /// <summary>
        /// Unlike the 16-bit readers, this guard does not test startOffset for being negative.
        /// </summary>
        public static int ToInt32(Byte[] data, int startOffset)
        {
            if (data == null || (data.Length < startOffset + 4))
                return 0;
            // The top byte times 16777216 goes past int.MaxValue for bytes of 0x80 or more. In
            // unchecked arithmetic it wraps, so bytes 00 00 00 FF give -16777216, which is the
            // two's-complement value.
            return data[startOffset] + data[1 + startOffset] * 256 + data[2 + startOffset] * 65536 + data[3 + startOffset] * 16777216;
        }

        public static UInt32 ToUInt32(Byte[] data, int startOffset)
        {
            if (data == null || (data.Length < startOffset + 4))
                return 0;
            // BitConverter follows the machine's byte order, while ToInt16, ToUInt16 and ToInt32
            // above always read least significant byte first.
            return BitConverter.ToUInt32(data, startOffset);
        }

        public static float ToSingle(Byte[] data, int startOffset)
        {
            if (data == null || (data.Length < startOffset + 4))
                return 0;
            return BitConverter.ToSingle(data, startOffset);
        }

        /// <summary>
        /// Returns false and leaves the array untouched when the four bytes would not fit.
        /// Otherwise it writes the value in the machine's byte order and returns true.
        /// </summary>
        public static bool SetBytesFromUInt32(Byte[] data, int startOffset, uint value)
        {
            if (data == null || (data.Length < startOffset + 4))
                return false;
            byte[] arr = BitConverter.GetBytes(value);
            for (int i = 0; i < 4; i++)
                data[startOffset + i] = arr[i];
            return true;
        }

        /// <summary>
        /// A null or short array gives a default struct with both coordinates 0, so callers cannot
        /// tell it from a real point at the origin.
        /// </summary>
        public static tagPOINTS MsbByteArrayToPOINTS(Byte[] data, int startOffset)
        {
            tagPOINTS temp = new tagPOINTS();
            if (data == null || (data.Length < startOffset + 4))
                return temp;
            temp.X = BitConverter.ToInt16(data, startOffset);
            temp.Y = BitConverter.ToInt16(data, startOffset + 2);
            return temp;
        }

        public static tagPOINTL MsbByteArrayToPOINTL(Byte[] data, int startOffset)
        {
            tagPOINTL temp = new tagPOINTL();
            if (data == null || (data.Length < startOffset + 8))
                return temp;
            temp.X = BitConverter.ToInt32(data, startOffset);
            temp.Y = BitConverter.ToInt32(data, startOffset + 4);
            return temp;
        }

        public static tagSIZEL MsbByteArrayToSIZEL(Byte[] data, int startOffset)
        {
            tagSIZEL temp = new tagSIZEL();
            if (data == null || (data.Length < startOffset + 8))
                return temp;
            temp.Width = BitConverter.ToInt32(data, startOffset);
            temp.Height = BitConverter.ToInt32(data, startOffset + 4);
            return temp;
        }

        /// <summary>
        /// Reads four 32-bit edges in the order left, top, right, bottom from 16 consecutive bytes.
        /// </summary>
        public static tagRECTL MsbByteArrayToRECTL(Byte[] data, int startOffset)
        {
            tagRECTL temp = new tagRECTL();
            if (data == null || (data.Length < startOffset + 16))
                return temp;
            temp.Left = BitConverter.ToInt32(data, startOffset);
            temp.Top = BitConverter.ToInt32(data, startOffset + 4);
            temp.Right = BitConverter.ToInt32(data, startOffset + 8);
            temp.Bottom = BitConverter.ToInt32(data, startOffset + 12);
            return temp;
        }

        /// <summary>
        /// Unlike RECTL, this reads a float origin followed by a float width and height rather than
        /// four edges.
        /// </summary>
        public static emfRECTF MsbByteArrayToRECTF(Byte[] data, int startOffset)
        {
            emfRECTF temp = new emfRECTF();
            if (data == null || (data.Length < startOffset + 16))
                return temp;
            temp.X = BitConverter.ToSingle(data, startOffset);
            temp.Y = BitConverter.ToSingle(data, startOffset + 4);
            temp.Width = BitConverter.ToSingle(data, startOffset + 8);
            temp.Height = BitConverter.ToSingle(data, startOffset + 12);
            return temp;
        }

        /// <summary>
        /// Reads six consecutive floats in the order M11, M12, M21, M22, Dx, Dy, 24 bytes in all.
        /// </summary>
        public static tagXFORM MsbByteArrayToXFORM(Byte[] data, int startOffset)
        {
            tagXFORM temp = new tagXFORM();
            if (data == null || (data.Length < startOffset + 24))
                return temp;
            temp.M11 = BitConverter.ToSingle(data, startOffset);
            temp.M12 = BitConverter.ToSingle(data, startOffset + 4);
            temp.M21 = BitConverter.ToSingle(data, startOffset + 8);
            temp.M22 = BitConverter.ToSingle(data, startOffset + 12);
            temp.Dx = BitConverter.ToSingle(data, startOffset + 16);
            temp.Dy = BitConverter.ToSingle(data, startOffset + 20);
            return temp;
        }

        /// <summary>
        /// Bytes are taken in the order red, green, blue, reserved. MsbByteArrayToLOGPALENTRY reads
        /// the same four bytes in the reverse order.
        /// </summary>
        public static tagCOLOR MsbByteArrayToCOLOR(Byte[] data, int startOffset)
        {
            tagCOLOR temp = new tagCOLOR();
            if (data == null || (data.Length < startOffset + 4))
                return temp;
            temp.Red = data[startOffset];
            temp.Green = data[startOffset + 1];
            temp.Blue = data[startOffset + 2];
            temp.Reserved = data[startOffset + 3];
            return temp;
        }

        /// <summary>
        /// Same size and guard as the colour reader, but the first byte is Reserved and Red comes
        /// last.
        /// </summary>
        public static tagLOGPALENTRY MsbByteArrayToLOGPALENTRY(Byte[] data, int startOffset)
        {
            tagLOGPALENTRY temp = new tagLOGPALENTRY();
            if (data == null || (data.Length < startOffset + 4))
                return temp;
            temp.Reserved = data[startOffset];
            temp.Blue = data[startOffset + 1];
            temp.Green = data[startOffset + 2];
            temp.Red = data[startOffset + 3];
            return temp;
        }

        /// <summary>
        /// Twelve bytes: the style at +4 bytes before the colour, the colour read by
        /// MsbByteArrayToCOLOR at +4, and the hatch at +8.
        /// </summary>
        public static tagLOGBRUSH MsbByteArrayToLOGBRUSH(Byte[] data, int startOffset)
        {
            tagLOGBRUSH temp = new tagLOGBRUSH();
            if (data == null || (data.Length < startOffset + 12))
                return temp;
            temp.Style = BitConverter.ToUInt32(data, startOffset);
            temp.ColorRef = MsbByteArrayToCOLOR(data, startOffset + 4);
            temp.Hatch = BitConverter.ToUInt32(data, startOffset + 8);
            return temp;
        }

        /// <summary>
        /// The 92-byte minimum is the 28 bytes of numeric and byte fields plus 32 two-byte
        /// face-name characters (28 + 64).
        /// </summary>
        public static tagLOGFONT MsbByteArrayToLogFont(Byte[] data, int startOffset)
        {
            tagLOGFONT temp = new tagLOGFONT();
            if (data == null || (data.Length < startOffset + 92))
                return temp;
            temp.Height = BitConverter.ToInt32(data, startOffset);
            temp.Width = BitConverter.ToInt32(data, startOffset + 4);
            temp.Escapement = BitConverter.ToInt32(data, startOffset + 8);
            temp.Orientation = BitConverter.ToInt32(data, startOffset + 12);
            temp.Weight = BitConverter.ToInt32(data, startOffset + 16);
            temp.Italic = data[startOffset + 20];
            temp.Underline = data[startOffset + 21];
            temp.StrikeOut = data[startOffset + 22];
            temp.CharSet = data[startOffset + 23];
            temp.OutPrecision = data[startOffset + 24];
            temp.ClipPrecision = data[startOffset + 25];
            temp.Quality = data[startOffset + 26];
            temp.PitchAndFamily = data[startOffset + 27];
            // All 32 characters are copied, including any after a terminating zero, so the face
            // name is not trimmed here.
            temp.Facename = new char[32];
            for (int i = 0; i < 32; i++)
                temp.Facename[i] = BitConverter.ToChar(data, startOffset + 28 + i * 2);
            return temp;
        }
    }

    /// <summary>
    /// Holds a comment record's payload in CommentData, with DataSize as its declared length. Every
    /// guard below tests DataSize, not CommentData.Length, so the two must agree.
    /// </summary>
    public struct emrCOMMENT
    {
        public UInt32 DataSize;
        public Byte[] CommentData;

        /// <summary>
        /// The first four payload bytes, read as one uint, act as the type tag that the
        /// CommentIdentifierIs properties compare against.
        /// </summary>
        public UInt32 CommentTypeIdentifier { get { return DataSize >= 4 ? BitConverter.ToUInt32(CommentData, 0) : 0; } }
        /// <summary>
        /// Maps each of the first four bytes straight to a char, byte value to code point, so the
        /// tag becomes a four-character name. Below four bytes the result is empty.
        /// </summary>
        public string CommentTypeName
        {
            get
            {
                if (DataSize < 4)
                    return string.Empty;
                string name = "";
                for (int i = 0; i < 4; i++)
                    name += ((char)CommentData[i]).ToString();
                return name;
            }
        }
        /// <summary>
        /// This test needs DataSize of at least 4, while the two properties below need more than 4.
        /// </summary>
        public bool CommentIdentifierIsEmfPlus { get { return DataSize >= 4 ? BitConverter.ToUInt32(CommentData, 0) == 0x2B464D45 : false; } }
        public bool CommentIdentifierIsEmfPublic { get { return DataSize > 4 ? BitConverter.ToUInt32(CommentData, 0) == 0x43494447 : false; } }
        public bool CommentIdentifierIsEmfSpool { get { return DataSize > 4 ? BitConverter.ToUInt32(CommentData, 0) == 0x00000000 : false; } }

        /// <summary>
        /// These four read the record header at recordStart+4 to +15, but each guard checks
        /// DataSize only against a fixed size and does not take recordStart into account.
        /// </summary>
        public UInt16 EmfPlusPreviewType(int recordStart) { return DataSize >= 6 ? BitConverter.ToUInt16(CommentData, recordStart + 4) : (UInt16)0; }
        public UInt16 EmfPlusPreviewFlags(int recordStart) { return DataSize >= 8 ? BitConverter.ToUInt16(CommentData, recordStart + 6) : (UInt16)0; }
        public UInt32 EmfPlusPreviewRecordSize(int recordStart) { return DataSize >= 12 ? BitConverter.ToUInt32(CommentData, recordStart + 8) : 0; }
        public UInt32 EmfPlusPreviewDataSize(int recordStart) { return DataSize >= 16 ? BitConverter.ToUInt32(CommentData, recordStart + 12) : 0; }

        /// <summary>
        /// DataSize is uint and start is int, so the difference is computed as long. A start past
        /// DataSize gives a negative number, which is less than 16 and returns an empty result.
        /// </summary>
        public emfPlusObject EmfPlusObject(int start)
        {
            emfPlusObject result = new emfPlusObject();
            if ((DataSize - start) < 16)
                return result;
            // The record begins at start+4, so start points four bytes before the Type field. The
            // flags word's low byte, at start+6, is the object ID, and its high byte, at start+7,
            // holds the continuation bit and the 7-bit object type.
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.Continued = (CommentData[start + 7] & 0x80) != 0;
            result.ObjectType = (Byte)(CommentData[start + 7] & 0x7f);
            result.ObjectID = CommentData[start + 6];
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            // A continued part holds TotalObjectSize first in its data, so DataSize counts 4 bytes
            // before the object's own. A part that is not continued has no such field, and
            // TotalObjectSize repeats DataSize.
            int sizeFieldStart = result.Continued ? start + 16 : start + 12;
            result.TotalObjectSize = BitConverter.ToUInt32(CommentData, sizeFieldStart);
            // Example: a part that is not continued, with start 0 and DataSize 20, reads its size
            // field at 12 and copies 20 bytes from offset 16. For a continued part whose DataSize
            // is below 4, the uint subtraction wraps to a huge value in unchecked arithmetic, and
            // the check below then throws.
            uint objectSize = result.Continued ? result.DataSize - 4 : result.DataSize;
            // The long arithmetic keeps the bound from overflowing. The object bytes, starting
            // just after the size field, must lie wholly inside CommentData.
            if ((long)objectSize > CommentData.Length - (sizeFieldStart + 4L))
                throw new System.DataMisalignedException("DataSize doesn't match.");
            result.ObjectData = new Byte[objectSize];
            for (uint i = 0; i < objectSize; i++)
                result.ObjectData[i] = CommentData[sizeFieldStart + 4 + i];
            return result;
        }

        /// <summary>
        /// Decodes a 16-byte header and copies every byte from start+16 up to the comment's
        /// DataSize into RectData.
        /// </summary>
        public emfPlusDrawEllipse EmfPlusDrawEllipse(int start)
        {
            emfPlusDrawEllipse result = new emfPlusDrawEllipse();
            if ((DataSize - start) < 16)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.ObjectReserved0 = (CommentData[start + 7] & 0x80) != 0;
            result.ObjectIsCompressed = (CommentData[start + 7] & 0x40) != 0;
            result.ObjectID = CommentData[start + 6];
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            // The length comes from the comment's DataSize, not from the record's own DataSize, so
            // RectData runs to the end of the comment payload.
            result.RectData = new Byte[DataSize - (start + 16)];
            for (int i = 0; start + 16 + i < DataSize; i++)
                result.RectData[i] = CommentData[start + 16 + i];
            return result;
        }

        /// <summary>
        /// Same layout as the ellipse drawer, plus a brush ID or colour at +16, so the data starts
        /// at +20.
        /// </summary>
        public emfPlusFillEllipse EmfPlusFillEllipse(int start)
        {
            emfPlusFillEllipse result = new emfPlusFillEllipse();
            if ((DataSize - start) < 20)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            // Splits the flags' high byte into its single bits (0x80, 0x40, 0x20, 0x10) and a low
            // 4-bit field.
            result.ObjectIsRgb = (CommentData[start + 7] & 0x80) != 0;
            result.ObjectIsCompressed = (CommentData[start + 7] & 0x40) != 0;
            result.Reserved3 = (CommentData[start + 7] & 0x20) != 0;
            result.Reserved4 = (CommentData[start + 7] & 0x10) != 0;
            result.Reserved5 = (Byte)(CommentData[start + 7] & 0x0f);
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.BrushIDOrColor = BitConverter.ToUInt32(CommentData, start + 16);
            result.RectData = new Byte[DataSize - (start + 20)];
            for (int i = 0; start + 20 + i < DataSize; i++)
                result.RectData[i] = CommentData[start + 20 + i];
            return result;
        }

        /// <summary>
        /// Adds a rectangle Count at +16 before the raw rectangle bytes. The bytes copied run to
        /// the comment's DataSize.
        /// </summary>
        public emfPlusDrawRects EmfPlusDrawRects(int start)
        {
            emfPlusDrawRects result = new emfPlusDrawRects();
            if ((DataSize - start) < 20)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.ObjectReserved0 = (CommentData[start + 7] & 0x80) != 0;
            result.ObjectIsCompressed = (CommentData[start + 7] & 0x40) != 0;
            result.ObjectID = CommentData[start + 6];
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.Count = BitConverter.ToUInt32(CommentData, start + 16);
            result.RectData = new Byte[DataSize - (start + 20)];
            for (int i = 0; start + 20 + i < DataSize; i++)
                result.RectData[i] = CommentData[start + 20 + i];
            return result;
        }

        /// <summary>
        /// Both the brush or colour (+16) and the Count (+20) come before the rectangles, so the
        /// data starts at +24.
        /// </summary>
        public emfPlusFillRects EmfPlusFillRects(int start)
        {
            emfPlusFillRects result = new emfPlusFillRects();
            if ((DataSize - start) < 24)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.ObjectIsRgb = (CommentData[start + 7] & 0x80) != 0;
            result.ObjectIsCompressed = (CommentData[start + 7] & 0x40) != 0;
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.BrushIDOrColor = BitConverter.ToUInt32(CommentData, start + 16);
            result.Count = BitConverter.ToUInt32(CommentData, start + 20);
            result.RectData = new Byte[DataSize - (start + 24)];
            for (int i = 0; start + 24 + i < DataSize; i++)
                result.RectData[i] = CommentData[start + 24 + i];
            return result;
        }

        /// <summary>
        /// The size checks below make a mismatched record throw instead of returning a partly
        /// filled struct.
        /// </summary>
        public emfPlusDrawLines EmfPlusDrawLines(int start)
        {
            emfPlusDrawLines result = new emfPlusDrawLines();
            if ((DataSize - start) < 20)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            // Bit 0x40 marks 16-bit point pairs and 0x08 marks relative pairs. The relative bit is
            // tested first in the size checks, so it wins when both are set.
            result.ObjectIsCompressed = (CommentData[start + 7] & 0x40) != 0;
            result.ObjectIsClosed = (CommentData[start + 7] & 0x20) != 0;
            result.ObjectIsRelative = (CommentData[start + 7] & 0x08) != 0;
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.Count = BitConverter.ToUInt32(CommentData, start + 16);
            // Expected RecordSize is the point bytes plus 4 for Count plus the 12 header bytes
            // after Type and Flags. Example: 3 compressed points give 3*4 + 4 + 12 = 28. Relative
            // points are counted at 2 bytes each.
            UInt32 sizecheck = result.ObjectIsRelative ? result.Count * 2 + 4 + 12 : (result.ObjectIsCompressed ? (result.Count * 4 + 4 + 12) : (result.Count * 8 + 4 + 12));
            if (sizecheck != result.RecordSize)
                throw new System.DataMisalignedException("RecordSize doesn't match.");
            // The same sum without the 12 header bytes must equal DataSize: 16 for the three
            // compressed points.
            sizecheck = result.ObjectIsRelative ? result.Count * 2 + 4 : (result.ObjectIsCompressed ? (result.Count * 4 + 4) : (result.Count * 8 + 4));
            if (sizecheck != result.DataSize)
                throw new System.DataMisalignedException("DataSize doesn't match.");
            // The point bytes are copied from start+20 up to the comment's DataSize and decoded
            // later by GetPointR, GetPointS or GetPointF.
            result.PointData = new Byte[DataSize - (start + 20)];
            for (int i = 0; start + 20 + i < DataSize; i++)
                result.PointData[i] = CommentData[start + 20 + i];
            return result;
        }

        /// <summary>
        /// Brush or colour at +16 and Count at +20 come before the points, so the point bytes start
        /// at +24.
        /// </summary>
        public emfPlusFillPolygon EmfPlusFillPolygon(int start)
        {
            emfPlusFillPolygon result = new emfPlusFillPolygon();
            if ((DataSize - start) < 24)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.ObjectIsRgb = (CommentData[start + 7] & 0x80) != 0;
            result.ObjectIsCompressed = (CommentData[start + 7] & 0x40) != 0;
            result.ObjectIsRelative = (CommentData[start + 7] & 0x08) != 0;
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.BrushIDOrColor = BitConverter.ToUInt32(CommentData, start + 16);
            result.Count = BitConverter.ToUInt32(CommentData, start + 20);
            // The relative form is rounded up to a multiple of 4 by (n + 3) / 4 * 4. Example:
            // Count 3 gives 6 + 8 + 12 = 26, and (26 + 3) / 4 * 4 = 28. The other forms are not
            // rounded.
            UInt32 sizecheck = result.ObjectIsRelative ? ((result.Count * 2 + 8 + 12 + 3) / 4 * 4) : (result.ObjectIsCompressed ? (result.Count * 4 + 8 + 12) : (result.Count * 8 + 8 + 12));
            if (sizecheck != result.RecordSize)
                throw new System.DataMisalignedException("RecordSize doesn't match.");
            // Same rule without the 12 header bytes: Count 3 relative gives (6 + 8 + 3) / 4 * 4 =
            // 16.
            sizecheck = result.ObjectIsRelative ? ((result.Count * 2 + 8 + 3) / 4 * 4) : (result.ObjectIsCompressed ? (result.Count * 4 + 8) : (result.Count * 8 + 8));
            if (sizecheck != result.DataSize)
                throw new System.DataMisalignedException("DataSize doesn't match.");
            result.PointData = new Byte[DataSize - (start + 24)];
            for (int i = 0; start + 24 + i < DataSize; i++)
                result.PointData[i] = CommentData[start + 24 + i];
            return result;
        }

        /// <summary>
        /// The 44-byte minimum covers the header, brush, format, length and the 16-byte layout
        /// rectangle. The characters follow from start+44.
        /// </summary>
        public emfPlusDrawString EmfPlusDrawString(int start)
        {
            emfPlusDrawString result = new emfPlusDrawString();
            if ((DataSize - start) < 44)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.ObjectIsRgb = (CommentData[start + 7] & 0x80) != 0;
            result.ObjectID = CommentData[start + 6];
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            // The Index_ constants on emfPlusDrawString are offsets from start: +16 for the brush
            // and +20 for the format.
            result.BrushIDOrColor = BitConverter.ToUInt32(CommentData, start + emfPlusDrawString.Index_BrushIDOrColor);
            // Four bytes are read, but only the low byte is kept, because of the cast to Byte.
            result.FormatID = (Byte)BitConverter.ToUInt32(CommentData, start + emfPlusDrawString.Index_FormatID);
            result.Length = BitConverter.ToUInt32(CommentData, start + 24);
            // Each character takes two bytes. The long product keeps a large Length from
            // overflowing, so a string running past the array throws before any allocation.
            if ((long)result.Length * 2 > CommentData.Length - (start + 44L))
                throw new System.DataMisalignedException("Length doesn't match.");
            result.LayoutRect = BitConverterWithLimitCheck.MsbByteArrayToRECTF(CommentData, start + 28);
            result.StringData = new char[result.Length];
            for (int i = 0; i < result.Length; i++)
                result.StringData[i] = (char)BitConverterWithLimitCheck.ToUInt16(CommentData, start + 44 + i * 2);
            return result;
        }

        /// <summary>
        /// An end record carries only the header, so nothing past start+16 is read.
        /// </summary>
        public emfPlusEndOfFile EmfPlusEndOfFile(int start)
        {
            emfPlusEndOfFile result = new emfPlusEndOfFile();
            if ((DataSize - start) < 16)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            return result;
        }
        /// <summary>
        /// Version sits at +16, and the Index_ constants place the flags and the two DPI values at
        /// +20, +24 and +28.
        /// </summary>
        public emfPlusHeader EmfPlusHeader(int start)
        {
            emfPlusHeader result = new emfPlusHeader();
            if ((DataSize - start) < 32)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.Version = BitConverter.ToUInt32(CommentData, start + 16);
            result.EmfPlusFlags = BitConverter.ToUInt32(CommentData, start + emfPlusHeader.Index_EmfPlusFlags);
            result.LogicalDpiX = BitConverter.ToUInt32(CommentData, start + emfPlusHeader.Index_LogicalDpiX);
            result.LogicalDpiY = BitConverter.ToUInt32(CommentData, start + emfPlusHeader.Index_LogicalDpiY);
            return result;
        }

        /// <summary>
        /// The two floats at +16 and +20 are read with BitConverter and so follow the machine's
        /// byte order.
        /// </summary>
        public emfPlusTranslateWorldTransform EmfPlusTranslateWorldTransform(int start)
        {
            emfPlusTranslateWorldTransform result = new emfPlusTranslateWorldTransform();
            if ((DataSize - start) < 16 + 8)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.Dx = BitConverter.ToSingle(CommentData, start + 16);
            result.Dy = BitConverter.ToSingle(CommentData, start + 20);
            return result;
        }

        public emfPlusScaleWorldTransform EmfPlusScaleWorldTransform(int start)
        {
            emfPlusScaleWorldTransform result = new emfPlusScaleWorldTransform();
            if ((DataSize - start) < 16 + 8)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.Sx = BitConverter.ToSingle(CommentData, start + 16);
            result.Sy = BitConverter.ToSingle(CommentData, start + 20);
            return result;
        }

        /// <summary>
        /// Unlike the other record readers, this fills the rectangle with the limit-checked
        /// ToSingle, so any float lying beyond CommentData reads as 0 instead of throwing.
        /// </summary>
        public emfPlusSetClipRect EmfPlusSetClipRect(int start)
        {
            emfPlusSetClipRect result = new emfPlusSetClipRect();
            if (DataSize - start < 16 + 16)
                return result;
            result.Type = BitConverter.ToUInt16(CommentData, start + 4);
            result.Flags = BitConverter.ToUInt16(CommentData, start + 6);
            result.RecordSize = BitConverter.ToUInt32(CommentData, start + 8);
            result.DataSize = BitConverter.ToUInt32(CommentData, start + 12);
            result.ClipRect = new emfRECTF();
            result.ClipRect.X = BitConverterWithLimitCheck.ToSingle(CommentData, start + 16);
            result.ClipRect.Y = BitConverterWithLimitCheck.ToSingle(CommentData, start + 20);
            result.ClipRect.Width = BitConverterWithLimitCheck.ToSingle(CommentData, start + 24);
            result.ClipRect.Height = BitConverterWithLimitCheck.ToSingle(CommentData, start + 28);
            return result;
        }
    }

    /// <summary>
    /// Filled by emrCOMMENT.EmfPlusHeader. The Index_ fields give where each later field sits
    /// relative to the start offset passed there.
    /// </summary>
    public struct emfPlusHeader
    {
        public UInt16 Type;
        public UInt16 Flags;
        public UInt32 RecordSize;
        public UInt32 DataSize;
        public UInt32 Version;
        public UInt32 EmfPlusFlags;
        public UInt32 LogicalDpiX;
        public UInt32 LogicalDpiY;

        /// <summary>
        /// These offsets are public static fields that can be assigned, and
        /// emrCOMMENT.EmfPlusHeader reads them on every call.
        /// </summary>
        public static int Index_EmfPlusFlags = 20;
        public static int Index_LogicalDpiX = 24;
        public static int Index_LogicalDpiY = 28;

        /// <summary>
        /// Splits Version into its upper 20 bits and lower 12 bits: 0x12345678 gives a signature of
        /// 0x12345 and a graphics version of 0x678.
        /// </summary>
        public UInt32 MetafileSignature { get { return (Version & 0xfffff000) >> 12; } }
        public GraphicsVersion GraphicsVersion { get { return (GraphicsVersion)(Version & 0x00000fff); } }
        /// <summary>
        /// Only bit 0 of EmfPlusFlags is tested.
        /// </summary>
        public Boolean IsVideoDisplay { get { return (EmfPlusFlags & 0x00000001) != 0; } }
    }

    /// <summary>
    /// The properties decode on each access from PenAndBrushData and return 0 when it is null or
    /// too short.
    /// </summary>
    public struct emfPlusPenObject
    {
        public UInt32 Version;
        public UInt32 Type;
        public Byte[] PenAndBrushData;
        
        public UInt32 PenDataFlags { get { return BitConverterWithLimitCheck.ToUInt32(PenAndBrushData, 0); } }
        public UInt32 PenUnit { get { return BitConverterWithLimitCheck.ToUInt32(PenAndBrushData, 4); } }
        public Single PenWidth { get { return BitConverterWithLimitCheck.ToSingle(PenAndBrushData, 8); } }
    }

    public struct emfPlusBrushObject
    {
        public UInt32 Version;
        public UInt32 Type;
        public Byte[] BrushData;
        /// <summary>
        /// Reads the first four bytes of BrushData as red, green, blue, reserved, and gives a
        /// default colour when fewer are present.
        /// </summary>
        public tagCOLOR SolidBrushColor { get { return BitConverterWithLimitCheck.MsbByteArrayToCOLOR(BrushData, 0); } }
    }

    /// <summary>
    /// Filled by emrCOMMENT.EmfPlusDrawString. The Index_ fields are offsets from that method's
    /// start argument.
    /// </summary>
    public struct emfPlusDrawString
    {
        public UInt16 Type;
        public UInt16 Flags;
        public bool ObjectIsRgb;
        public byte ObjectID;
        public UInt32 RecordSize;
        public UInt32 DataSize;
        public UInt32 BrushIDOrColor;
        public byte FormatID;
        public UInt32 Length;
        public emfRECTF LayoutRect;
        public Char[] StringData;
        public Char[] AlignmentPadding;

        public static int Index_BrushIDOrColor = 16;
        public static int Index_FormatID = 20;
    }

    public struct emfPlusDrawLines
    {
        public UInt16 Type;
        public UInt16 Flags;
        public bool ObjectIsCompressed;
        public bool ObjectIsClosed;
        public bool ObjectIsRelative;
        public UInt32 RecordSize;
        public UInt32 DataSize;
        public UInt32 Count;
        public Byte[] PointData;

        /// <summary>
        /// Relative entries vary in length, so the pairs are walked in order from byte 0 up to
        /// index. The pair at index is returned as decoded, not added to the earlier pairs.
        /// </summary>
        public tagPOINTS GetPointR(int index)
        {
            tagPOINTS result = new tagPOINTS();
            if (index < 0 || index >= Count)
                return result;
            int st = 0;
            for (int i = 0; i < Count; i++)
            {
                // With the high bit clear, the coordinate is one byte holding a signed 7-bit
                // value.
                if ((PointData[st] & 0x80) == 0)
                {
                    // Shifting left 25 puts bit 6 in the int's sign bit, and the arithmetic shift
                    // back copies it: 0x05 gives 5 and 0x7F gives -1.
                    result.X = (short)((PointData[st] << 25) >> 25);
                    st++;
                }
                else
                {
                    // With the high bit set, two bytes form a big-endian word. The left shift of
                    // 17 drops the flag bit and the right shift sign-extends the other 15 bits:
                    // 0x80 0x10 gives 16 and 0xFF 0xFF gives -1.
                    result.X = (short)(((PointData[st] << 8 | PointData[st + 1]) << 17) >> 17);
                    st += 2;
                }
                if ((PointData[st] & 0x80) == 0)
                {
                    result.Y = (short)((PointData[st] << 25) >> 25);
                    st++;
                }
                else
                {
                    result.Y = (short)(((PointData[st] << 8 | PointData[st + 1]) << 17) >> 17);
                    st += 2;
                }
                // Stopping here leaves result holding the pair just decoded at the requested
                // index.
                if (i == index)
                    break;
            }
            return result;
        }

        /// <summary>
        /// Compressed points are fixed 4-byte pairs of 16-bit coordinates, so pair n starts at n*4.
        /// A pair past the end of PointData reads as 0 through the limit-checked reader.
        /// </summary>
        public tagPOINTS GetPointS(int index)
        {
            tagPOINTS result = new tagPOINTS();
            if (index < 0 || index >= Count)
                return result;
            int st = index * 4;
            result.X = BitConverterWithLimitCheck.ToInt16(PointData, st);
            result.Y = BitConverterWithLimitCheck.ToInt16(PointData, st + 2);
            return result;
        }
        
        /// <summary>
        /// Float points take 8 bytes each, so index 2 reads X at byte 16 and Y at byte 20.
        /// </summary>
        public emfPOINTF GetPointF(int index)
        {
            emfPOINTF result = new emfPOINTF();
            if (index < 0 || index >= Count)
                return result;
            int st = index * 8;
            result.X = BitConverterWithLimitCheck.ToSingle(PointData, st);
            result.Y = BitConverterWithLimitCheck.ToSingle(PointData, st + 4);
            return result;
        }
    }
}
