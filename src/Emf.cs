/*
 * Structs that hold the fields of decoded EMF+ drawing and filling records, with accessors that
 * read the nth point or rectangle out of a raw byte array. Fixed-size forms find an element by
 * multiplying the index by the element size. The relative point form walks every earlier entry
 * instead. All values are read through BitConverterWithLimitCheck. Nothing here inspects Flags, so
 * the caller must pick the accessor that matches how the bytes were encoded. An index outside 0 to
 * Count - 1 returns a default, all-zero struct rather than throwing.
 */
using System;
using static EmfProcessor.GDI_CONST;

namespace EmfProcessor
{
    #region ENHMETARECORD

    /// <summary>
    /// PointData holds Count points in one of three encodings: relative, 16-bit or float. The
    /// struct does not record which one, so GetPointR, GetPointS or GetPointF must be chosen to
    /// match it.
    /// </summary>
    public struct emfPlusFillPolygon
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectIsRgb;
        public bool ObjectIsCompressed;
        public bool ObjectIsRelative;
        public uint RecordSize;
        public uint DataSize;
        public uint BrushIDOrColor;
        public uint Count;
        public byte[] PointData;

        ///<summary>EmfPlusFlags :Is16BitData==false</summary>
        public tagPOINTS GetPointR(int index)
        {
            tagPOINTS p = new tagPOINTS();
            if (index < 0 || index >= Count) return p;

            int offset = 0;
            for (int i = 0;i < Count; i++)
            {
                // Relative entries have variable length, so every earlier point must be decoded to
                // find where the requested one starts. Bit 7 clear means a one-byte signed 7-bit
                // value of -64 to 63, so 0x7F gives -1.
                if ((PointData[offset] & 0x80) == 0)
                {
                    // Shifting left by 25 moves bit 6 into the int's sign bit, and the arithmetic
                    // right shift copies it back down. For example, 0x40 becomes -64.
                    p.X = (short)((PointData[offset] << 25) >> 25);
                    offset++;
                }
                else
                {
                    // With bit 7 set, the low 7 bits are the high part of a signed 15-bit value
                    // and the next byte its low part. For example, 0x85 0x02 gives 5 * 256 + 2 =
                    // 1282, and 0xFF 0xFE gives -2.
                    p.X = (short)(((PointData[offset] << 8 | PointData[offset + 1]) << 17) >> 17);
                    offset += 2;
                }

                // Y immediately follows X, so offset must already have been advanced past X's one
                // or two bytes before this test.
                if ((PointData[offset] & 0x80) == 0)
                {
                    p.Y = (short)((PointData[offset] << 25) >> 25);
                    offset++;
                }
                else
                {
                    p.Y = (short)(((PointData[offset] << 8 | PointData[offset + 1]) << 17) >> 17);
                    offset += 2;
                }

                // Breaking here leaves p holding the requested point. Without the break, the loop
                // would run on and return the last point instead.
                if (i == index) break;
            }
            return p;
        }
        ///<summary>EmfPlusFlags : Is16BitData==true</summary>
        public tagPOINTS GetPointS(int index)
        {
            tagPOINTS p = new tagPOINTS();
            if (index < 0 || index >= Count) return p;
            // A 16-bit point takes 4 bytes, X then Y. For example, index 3 reads offsets 12 and
            // 14.
            int offset = index * 4;
            p.X = BitConverterWithLimitCheck.ToInt16(PointData, offset);
            p.Y = BitConverterWithLimitCheck.ToInt16(PointData, offset + 2);
            return p;
        }
        public emfPOINTF GetPointF(int index)
        {
            emfPOINTF p = new emfPOINTF();
            if (index < 0 || index >= Count) return p;
            // A float point takes 8 bytes. For example, index 2 reads X at offset 16 and Y at
            // offset 20.
            int offset = index * 8;
            p.X = BitConverterWithLimitCheck.ToSingle(PointData, offset);
            p.Y = BitConverterWithLimitCheck.ToSingle(PointData, offset + 4);
            return p;
        }
    }

    /// <summary>
    /// RectData holds Count rectangles, each stored as X, Y, Width and Height. They are either four
    /// Int16 values (8 bytes each) or four floats (16 bytes each), and the caller picks GetRectS or
    /// GetRectF to match.
    /// </summary>
    public struct emfPlusDrawRects
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectReserved0;
        public bool ObjectIsCompressed;
        public byte ObjectID;
        public uint RecordSize;
        public uint DataSize;
        public uint Count;

        public byte[] RectData;

        public emfRECTS GetRectS(int index)
        {
            emfRECTS rs = new emfRECTS();
            if (index < 0 || index >= Count) return rs;
            // For example, index 2 reads offsets 16, 18, 20 and 22.
            int offset = index * 8;
            rs.X = BitConverterWithLimitCheck.ToInt16(RectData, offset);
            rs.Y = BitConverterWithLimitCheck.ToInt16(RectData, offset + 2);
            rs.Width = BitConverterWithLimitCheck.ToInt16(RectData, offset + 4);
            rs.Height = BitConverterWithLimitCheck.ToInt16(RectData, offset + 6);
            return rs;
        }

        public emfRECTF GetRectF(int index)
        {
            emfRECTF rf = new emfRECTF();
            if (index < 0 || index >= Count) return rf;
            // For example, index 1 reads floats at offsets 16, 20, 24 and 28.
            int offset = index * 16;
            rf.X = BitConverterWithLimitCheck.ToSingle(RectData, offset);
            rf.Y = BitConverterWithLimitCheck.ToSingle(RectData, offset + 4);
            rf.Width = BitConverterWithLimitCheck.ToSingle(RectData, offset + 8);
            rf.Height = BitConverterWithLimitCheck.ToSingle(RectData, offset + 12);
            return rf;
        }
    }

    /// <summary>
    /// Uses the same rectangle layout and accessors as emfPlusDrawRects. Only the header fields
    /// differ.
    /// </summary>
    public struct emfPlusFillRects
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectIsRgb;
        public bool ObjectIsCompressed;
        public uint RecordSize;
        public uint DataSize;
        public uint BrushIDOrColor;
        public uint Count;
        public byte[] RectData;

        public emfRECTS GetRectS(int index)
        {
            emfRECTS rs = new emfRECTS();
            if (index < 0 || index >= Count) return rs;
            int offset = index * 8;
            rs.X = BitConverterWithLimitCheck.ToInt16(RectData, offset);
            rs.Y = BitConverterWithLimitCheck.ToInt16(RectData, offset + 2);
            rs.Width = BitConverterWithLimitCheck.ToInt16(RectData, offset + 4);
            rs.Height = BitConverterWithLimitCheck.ToInt16(RectData, offset + 6);
            return rs;
        }

        public emfRECTF GetRectF(int index)
        {
            emfRECTF rf = new emfRECTF();
            if (index < 0 || index >= Count) return rf;
            int offset = index * 16;
            rf.X = BitConverterWithLimitCheck.ToSingle(RectData, offset);
            rf.Y = BitConverterWithLimitCheck.ToSingle(RectData, offset + 4);
            rf.Width = BitConverterWithLimitCheck.ToSingle(RectData, offset + 8);
            rf.Height = BitConverterWithLimitCheck.ToSingle(RectData, offset + 12);
            return rf;
        }
    }

    /// <summary>
    /// RectData holds a single bounding rectangle, so the accessors take no index and always read
    /// from offset 0. There is no Count check, so RectData must hold at least 8 bytes for GetRectS
    /// or 16 bytes for GetRectF.
    /// </summary>
    public struct emfPlusDrawEllipse
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectReserved0;
        public bool ObjectIsCompressed;
        public byte ObjectID;
        public uint RecordSize;
        public uint DataSize;
        public byte[] RectData;
        public emfRECTS GetRectS()
        {
            return new emfRECTS()
            {
                X = BitConverterWithLimitCheck.ToInt16(RectData, 0),
                Y = BitConverterWithLimitCheck.ToInt16(RectData, 2),
                Width = BitConverterWithLimitCheck.ToInt16(RectData, 4),
                Height = BitConverterWithLimitCheck.ToInt16(RectData, 6)
            };
        }
        public emfRECTF GetRectF()
        {
            return new emfRECTF()
            {
                X = BitConverterWithLimitCheck.ToSingle(RectData, 0),
                Y = BitConverterWithLimitCheck.ToSingle(RectData, 4),
                Width = BitConverterWithLimitCheck.ToSingle(RectData, 8),
                Height = BitConverterWithLimitCheck.ToSingle(RectData, 12)
            };
        }
    }

    /// <summary>
    /// Stores one bounding rectangle, with the same layout and accessors as emfPlusDrawEllipse.
    /// </summary>
    public struct emfPlusFillEllipse
    {
        public ushort Type;
        public ushort Flags;
        public bool ObjectIsRgb;
        public bool ObjectIsCompressed;
        public bool Reserved3;
        public bool Reserved4;
        public byte Reserved5;
        public uint RecordSize;
        public uint DataSize;
        public uint BrushIDOrColor;
        public byte[] RectData;

        public emfRECTS GetRectS()
        {
            return new emfRECTS()
            {
                X = BitConverterWithLimitCheck.ToInt16(RectData, 0),
                Y = BitConverterWithLimitCheck.ToInt16(RectData, 2),
                Width = BitConverterWithLimitCheck.ToInt16(RectData, 4),
                Height = BitConverterWithLimitCheck.ToInt16(RectData, 6)
            };
        }

        public emfRECTF GetRectF()
        {
            return new emfRECTF()
            {
                X = BitConverterWithLimitCheck.ToSingle(RectData, 0),
                Y = BitConverterWithLimitCheck.ToSingle(RectData, 4),
                Width = BitConverterWithLimitCheck.ToSingle(RectData, 8),
                Height = BitConverterWithLimitCheck.ToSingle(RectData, 12)
            };
        }
    }

    #endregion ENHMETARECORD
}
