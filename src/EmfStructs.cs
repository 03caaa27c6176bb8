/*
 * Plain value structs that mirror GDI objects, EMF record bodies and EMF+ record bodies field by
 * field, in stored order and with Int16, Int32, Single and Byte widths matching the stored ones.
 * The structs only hold values, except emfPlusObject. It keeps an EMF+ object's raw bytes in
 * ObjectData and builds pen, brush, font and string-format views from fixed offsets each time a
 * property is read. Those reads go through BitConverterWithLimitCheck and DataFrom, so a short
 * ObjectData gives zeros and empty arrays for the parts it lacks.
 */
using System;
using System.Linq;

namespace EmfProcessor
{
    #region GDI objects

    public struct tagPOINTS
    {
        public Int16 X;
        public Int16 Y;
    }

    public struct tagPOINTL
    {
        public Int32 X;
        public Int32 Y;
    }

    public struct emfPOINTF
    {
        public Single X;
        public Single Y;
    }

    public struct tagSIZEL
    {
        public Int32 Width;
        public Int32 Height;
    }

    /// <summary>
    /// Stored as four edges, not as origin and size: a header Frame of 0, 0, 5556, 4233 is listed
    /// as Lft=0, Top=0, Rgt=5556, Btm=4233.
    /// </summary>
    public struct tagRECTL
    {
        public Int32 Left;
        public Int32 Top;
        public Int32 Right;
        public Int32 Bottom;
    }

    public struct emfRECTS
    {
        public Int16 X;
        public Int16 Y;
        public Int16 Width;
        public Int16 Height;
    }

    public struct emfRECTF
    {
        public Single X;
        public Single Y;
        public Single Width;
        public Single Height;
    }

    /// <summary>
    /// Affine matrix in stored order: the four factors, then the translation, so a point maps to x'
    /// = x*M11 + y*M21 + Dx and y' = x*M12 + y*M22 + Dy.
    /// </summary>
    public struct tagXFORM
    {
        public Single M11;
        public Single M12;
        public Single M21;
        public Single M22;
        public Single Dx;
        public Single Dy;
    }

    /// <summary>
    /// Bytes in stored order Red, Green, Blue, Reserved: bytes 11 22 33 00 are listed as
    /// #[00]112233, with the reserved byte in brackets first.
    /// </summary>
    public struct tagCOLOR
    {
        public Byte Red;
        public Byte Green;
        public Byte Blue;
        public Byte Reserved;
    }

    public struct tagLOGPALENTRY
    {
        public Byte Red;
        public Byte Green;
        public Byte Blue;
        public Byte Reserved;
    }

    public struct tagLOGBRUSH
    {
        public UInt32 Style;
        public tagCOLOR ColorRef;
        public UInt32 Hatch;
    }

    public struct tagLOGPENEX
    {
        public UInt32 Style;
        public UInt32 Width;
        public UInt32 BrushStyle;
        public tagCOLOR ColorRef;
        public UInt32 Hatch;
        public UInt32 StyleEntriesN;
    }

    /// <summary>
    /// The fixed part is five Int32 and eight bytes, 28 bytes in all, and the face name follows it;
    /// Facename is an array, so its length comes from whoever fills it, not from the struct.
    /// </summary>
    public struct tagLOGFONT
    {
        public Int32 Height;
        public Int32 Width;
        public Int32 Escapement;
        public Int32 Orientation;
        public Int32 Weight;
        public Byte Italic;
        public Byte Underline;
        public Byte StrikeOut;
        public Byte CharSet;
        public Byte OutPrecision;
        public Byte ClipPrecision;
        public Byte Quality;
        public Byte PitchAndFamily;
        public Char[] Facename;
    }

    public struct tagLOGFONTW
    {
        public tagLOGFONT LogFont;
        public Char[] Fullname;
    }

    #endregion GDI objects

    #region EMF records

    /// <summary>
    /// The header body starts at Bounds; the 8-byte record type and size that come before it are
    /// not part of the struct.
    /// </summary>
    public struct emrEMFHEADER
    {
        public tagRECTL Bounds;
        public tagRECTL Frame;
        public UInt32 Signature;
        public UInt32 Version;
        public UInt32 Bytes;
        public UInt32 Records;
        public UInt16 Handles;
        public UInt16 Reserved;
        public UInt32 DescriptionN;
        public UInt32 DescriptionOff;
        public UInt32 PalEntriesN;
        public tagSIZEL Device;
        public tagSIZEL Millimeters;
        public UInt32 PixelFormatCB;
        public UInt32 PixelFormatOff;
        public UInt32 OpenGL;
        public tagSIZEL Micrometers;

        /// <summary>
        /// Offsets are counted from Bounds. Two 16-byte rectangles come first, then Signature,
        /// Version and Bytes at 32, 36 and 40, so Records is at 44. Handles and Reserved take 4
        /// more bytes, which puts DescriptionN at 52 and DescriptionOff at 56.
        /// </summary>
        public static int Index_Records = 44;
        public static int Index_DescriptionN = 52;
        public static int Index_DescriptionOff = 56;

        /// <summary>
        /// Version splits into its high and low 16 bits: 0x10000 gives Major=1 and Minor=0.
        /// </summary>
        public UInt16 VersionMajor { get { return (UInt16)(Version >> 16); } }
        public UInt16 VersionMinor { get { return (UInt16)(Version & 0xffff); } }
    }

    public struct emrEOF
    {
        public UInt32 PalEntriesN;
        public UInt32 PalEntriesOff;
        public tagLOGPALENTRY[] PaletteBuffer;
        public UInt32 SizeLast;
    }

    public struct emrCREATEBRUSHINDIRECT
    {
        public UInt32 IhBrush;
        public tagLOGBRUSH LogBrush;
    }

    public struct emrEXTCREATEPEN
    {
        public UInt32 IhPen;
        public UInt32 DibHeaderOff;
        public UInt32 DibHeaderSize;
        public UInt32 DibBitsOff;
        public UInt32 DibBitsSize;
        public tagLOGPENEX LogPen;
    }

    public struct emrEXTCREATEFONTINDIRECTW
    {
        public UInt32 IhFont;
        public UInt32 ElwSize;
        public tagLOGFONT LogFontRef;
    }

    public struct emrTEXT
    {
        public tagPOINTL Reference;
        public UInt32 CharsN;
        public UInt32 StringOff;
        public UInt32 Options;
        public tagRECTL ClipBounds;
        public UInt32 DxOff;
        public Char[] UnusedChars;
        public Char[] Chars;
    }

    /// <summary>
    /// Bounds, graphics mode and the two scales come before the text block, so the block starts 28
    /// bytes into the record body.
    /// </summary>
    public struct emrEXTTEXTOUTW
    {
        public tagRECTL Bounds;
        public UInt32 GraphicsMode;
        public Single ExScale;
        public Single EyScale;
        public emrTEXT Text;
    }

    public struct emrPOLYBEZIER16
    {
        public tagRECTL Bounds;
        public UInt32 Count;
        public tagPOINTS[] Points;
    }

    public struct emrPOLYGON16
    {
        public tagRECTL Bounds;
        public UInt32 Count;
        public tagPOINTS[] Points;
    }

    #endregion EMF records

    #region EMF+ records

    /// <summary>
    /// Header fields of an EMF+ Object record plus its raw payload. Each typed property below
    /// rereads ObjectData and builds a new struct on every access, and none of them checks
    /// ObjectType.
    /// </summary>
    public struct emfPlusObject
    {
        public UInt16 Type;
        public UInt16 Flags;
        public bool Continued;
        public Byte ObjectType;
        public Byte ObjectID;
        public UInt32 RecordSize;
        public UInt32 TotalObjectSize;
        public UInt32 DataSize;
        public Byte[] ObjectData;

        /// <summary>
        /// A serialized object starts with its graphics version, whose top 20 bits hold the
        /// signature 0xDBC01. A continued object's later parts start with other bytes, and fewer
        /// than 4 bytes read as 0.
        /// </summary>
        public bool ObjectPreviewIsSerialized { get { return (BitConverterWithLimitCheck.ToUInt32(ObjectData, 0) >> 12) == 0xDBC01; } }

        /// <summary>
        /// Pens and brushes share one shape: the version at 0, the type at 4, and everything from
        /// byte 8 on left as raw bytes.
        /// </summary>
        public emfPlusPenObject Pen { get { return new emfPlusPenObject() { Version = BitConverterWithLimitCheck.ToUInt32(ObjectData, 0), Type = BitConverterWithLimitCheck.ToUInt32(ObjectData, 4), PenAndBrushData = DataFrom(8) }; } }
        public emfPlusBrushObject Brush { get { return new emfPlusBrushObject() { Version = BitConverterWithLimitCheck.ToUInt32(ObjectData, 0), Type = BitConverterWithLimitCheck.ToUInt32(ObjectData, 4), BrushData = DataFrom(8) }; } }

        public emfPlusFontObject Font
        {
            get
            {
                emfPlusFontObject result = new emfPlusFontObject();
                // Bytes 0 to 3 hold the version and bytes 16 to 19 are not read.
                result.EmSize = BitConverterWithLimitCheck.ToSingle(ObjectData, 4);
                result.SizeUnit = BitConverterWithLimitCheck.ToUInt32(ObjectData, 8);
                result.StyleFlags = BitConverterWithLimitCheck.ToInt32(ObjectData, 12);
                // Length counts UTF-16 units from byte 24, capped to the bytes present.
                byte[] name = DataFrom(24);
                // Example: a length of 5 with 12 name bytes present gives min(5, 6) = 5 chars,
                // "Arial". A length larger than the data is cut to the units that exist.
                result.FamilyName = new Char[Math.Min(BitConverterWithLimitCheck.ToUInt32(ObjectData, 20), (uint)name.Length / 2)];
                for (int i = 0; i < result.FamilyName.Length; i++)
                    result.FamilyName[i] = (Char)BitConverterWithLimitCheck.ToUInt16(name, i * 2);
                return result;
            }
        }

        public emfPlusStringFormatObject StringFormat
        {
            get
            {
                emfPlusStringFormatObject result = new emfPlusStringFormatObject();
                // Only these four fields are read; stored values 1 and 2 are listed as Center and
                // Far.
                result.StringAlignment = BitConverterWithLimitCheck.ToUInt32(ObjectData, 12);
                result.LineAlign = BitConverterWithLimitCheck.ToUInt32(ObjectData, 16);
                result.TabStopCount = BitConverterWithLimitCheck.ToInt32(ObjectData, 52);
                result.RangeCount = BitConverterWithLimitCheck.ToInt32(ObjectData, 56);
                return result;
            }
        }

        /// <summary>
        /// Copies the bytes from offset onward; the result is empty when ObjectData is null or no
        /// longer than offset.
        /// </summary>
        private Byte[] DataFrom(int offset) { return ObjectData == null ? new Byte[0] : ObjectData.Skip(offset).ToArray(); }
    }

    public struct emfPlusFontObject
    {
        public Single EmSize;
        public UInt32 SizeUnit;
        public Int32 StyleFlags;
        public Char[] FamilyName;
    }

    public struct emfPlusStringFormatObject
    {
        public UInt32 StringAlignment;
        public UInt32 LineAlign;
        public Int32 TabStopCount;
        public Int32 RangeCount;
    }

    /// <summary>
    /// The common EMF+ header: 16-bit Type and Flags, then RecordSize, which includes these 12
    /// bytes, and DataSize, which does not. For example, 24 data bytes give RecordSize=36.
    /// </summary>
    public struct emfPlusEndOfFile
    {
        public UInt16 Type;
        public UInt16 Flags;
        public UInt32 RecordSize;
        public UInt32 DataSize;
    }

    public struct emfPlusTranslateWorldTransform
    {
        public UInt16 Type;
        public UInt16 Flags;
        public UInt32 RecordSize;
        public UInt32 DataSize;
        public Single Dx;
        public Single Dy;
    }

    public struct emfPlusScaleWorldTransform
    {
        public UInt16 Type;
        public UInt16 Flags;
        public UInt32 RecordSize;
        public UInt32 DataSize;
        public Single Sx;
        public Single Sy;
    }

    public struct emfPlusSetClipRect
    {
        public UInt16 Type;
        public UInt16 Flags;
        public UInt32 RecordSize;
        public UInt32 DataSize;
        public emfRECTF ClipRect;
    }

    #endregion EMF+ records
}
