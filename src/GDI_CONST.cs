/*
 * Enumerations of GDI and EMF+ codes, so a field read from a record can be cast to the matching
 * enum and printed by name. Zero-valued members such as TA_LEFT, PS_SOLID, BS_SOLID and
 * HS_HORIZONTAL are also what an all-zero field is listed as. A value that no member matches can
 * still be cast but has no name of its own.
 */
using System;

namespace EmfProcessor
{
    /// <summary>
    /// Holds the GDI and EMF+ constants that are named with "using static". The enums below are
    /// namespace level, so the files without that directive name them too. Values follow
    /// wingdi.h, MS-EMF and MS-EMFPLUS.
    /// </summary>
    public static class GDI_CONST
    {
    }

    /// <summary>
    /// A stored 2 is listed as OPAQUE and a 1 as TRANSPARENT.
    /// </summary>
    public enum BackgroundMode : uint
    {
        TRANSPARENT = 0x0001,
        OPAQUE = 0x0002
    }

    public enum PolygonFillMode : uint
    {
        ALTERNATE = 0x0001,
        WINDING = 0x0002
    }

    /// <summary>
    /// These flags overlap. TA_CENTER 0x6 contains the TA_RIGHT bit, TA_BASELINE 0x18 contains the
    /// TA_BOTTOM bit, and TA_LEFT is 0. So a HasFlag test for TA_RIGHT or TA_BOTTOM also passes for
    /// center or baseline values, and one for TA_LEFT always passes. An exact member value such as
    /// 0x18 formats as TA_BASELINE.
    /// </summary>
    [Flags]
    public enum TextAlignment : uint
    {
        TA_LEFT = 0x0000,
        TA_UPDATECP = 0x0001,
        TA_RIGHT = 0x0002,
        TA_CENTER = 0x0006,
        TA_BOTTOM = 0x0008,
        TA_BASELINE = 0x0018,
        TA_RTLREADING = 0x0100
    }

    public enum GraphicsMode : uint
    {
        GM_COMPATIBLE = 0x0001,
        GM_ADVANCED = 0x0002
    }

    /// <summary>
    /// The low nibble, picked out by PS_STYLE_MASK, is a number from 0 to 8, not a set of bits; the
    /// higher members are true flags. For example, 0x10201 is PS_GEOMETRIC plus PS_ENDCAP_FLAT plus
    /// the style number 1, PS_DASH.
    /// </summary>
    [Flags]
    public enum PenStyle : uint
    {
        PS_SOLID = 0x00000000,
        PS_DASH = 0x00000001,
        PS_DOT = 0x00000002,
        PS_DASHDOT = 0x00000003,
        PS_DASHDOTDOT = 0x00000004,
        PS_NULL = 0x00000005,
        PS_INSIDEFRAME = 0x00000006,
        PS_USERSTYLE = 0x00000007,
        PS_ALTERNATE = 0x00000008,
        PS_STYLE_MASK = 0x0000000F,
        PS_ENDCAP_SQUARE = 0x00000100,
        PS_ENDCAP_FLAT = 0x00000200,
        PS_JOIN_BEVEL = 0x00001000,
        PS_JOIN_MITER = 0x00002000,
        PS_GEOMETRIC = 0x00010000
    }

    public enum BrushStyle : uint
    {
        BS_SOLID = 0x0000,
        BS_NULL = 0x0001,
        BS_HATCHED = 0x0002,
        BS_PATTERN = 0x0003,
        BS_INDEXED = 0x0004,
        BS_DIBPATTERN = 0x0005,
        BS_DIBPATTERNPT = 0x0006,
        BS_PATTERN8X8 = 0x0007,
        BS_DIBPATTERN8X8 = 0x0008,
        BS_MONOPATTERN = 0x0009
    }

    public enum HatchStyle : uint
    {
        HS_HORIZONTAL = 0x0000,
        HS_VERTICAL = 0x0001,
        HS_FDIAGONAL = 0x0002,
        HS_BDIAGONAL = 0x0003,
        HS_CROSS = 0x0004,
        HS_DIAGCROSS = 0x0005
    }

    /// <summary>
    /// Handles with the high bit set name stock objects, not created ones: selecting 0x80000004 is
    /// listed as BLACK_BRUSH.
    /// </summary>
    public enum StockObjects : uint
    {
        WHITE_BRUSH = 0x80000000,
        LTGRAY_BRUSH = 0x80000001,
        GRAY_BRUSH = 0x80000002,
        DKGRAY_BRUSH = 0x80000003,
        BLACK_BRUSH = 0x80000004,
        NULL_BRUSH = 0x80000005,
        WHITE_PEN = 0x80000006,
        BLACK_PEN = 0x80000007,
        NULL_PEN = 0x80000008,
        OEM_FIXED_FONT = 0x8000000A,
        ANSI_FIXED_FONT = 0x8000000B,
        ANSI_VAR_FONT = 0x8000000C,
        SYSTEM_FONT = 0x8000000D,
        DEVICE_DEFAULT_FONT = 0x8000000E,
        DEFAULT_PALETTE = 0x8000000F,
        SYSTEM_FIXED_FONT = 0x80000010,
        DEFAULT_GUI_FONT = 0x80000011,
        DC_BRUSH = 0x80000012,
        DC_PEN = 0x80000013
    }

    /// <summary>EMF+ record types.</summary>
    public enum RecordType : ushort
    {
        /// <summary>
        /// ushort because the type is the first 16-bit field of each EMF+ record. The members run
        /// from 0x4001 to 0x403A without gaps, 58 in all.
        /// </summary>
        EmfPlusHeader = 0x4001,
        EmfPlusEndOfFile = 0x4002,
        EmfPlusComment = 0x4003,
        EmfPlusGetDC = 0x4004,
        EmfPlusMultiFormatStart = 0x4005,
        EmfPlusMultiFormatSection = 0x4006,
        EmfPlusMultiFormatEnd = 0x4007,
        EmfPlusObject = 0x4008,
        EmfPlusClear = 0x4009,
        EmfPlusFillRects = 0x400A,
        EmfPlusDrawRects = 0x400B,
        EmfPlusFillPolygon = 0x400C,
        EmfPlusDrawLines = 0x400D,
        EmfPlusFillEllipse = 0x400E,
        EmfPlusDrawEllipse = 0x400F,
        EmfPlusFillPie = 0x4010,
        EmfPlusDrawPie = 0x4011,
        EmfPlusDrawArc = 0x4012,
        EmfPlusFillRegion = 0x4013,
        EmfPlusFillPath = 0x4014,
        EmfPlusDrawPath = 0x4015,
        EmfPlusFillClosedCurve = 0x4016,
        EmfPlusDrawClosedCurve = 0x4017,
        EmfPlusDrawCurve = 0x4018,
        EmfPlusDrawBeziers = 0x4019,
        EmfPlusDrawImage = 0x401A,
        EmfPlusDrawImagePoints = 0x401B,
        EmfPlusDrawString = 0x401C,
        EmfPlusSetRenderingOrigin = 0x401D,
        EmfPlusSetAntiAliasMode = 0x401E,
        EmfPlusSetTextRenderingHint = 0x401F,
        EmfPlusSetTextContrast = 0x4020,
        EmfPlusSetInterpolationMode = 0x4021,
        EmfPlusSetPixelOffsetMode = 0x4022,
        EmfPlusSetCompositingMode = 0x4023,
        EmfPlusSetCompositingQuality = 0x4024,
        EmfPlusSave = 0x4025,
        EmfPlusRestore = 0x4026,
        EmfPlusBeginContainer = 0x4027,
        EmfPlusBeginContainerNoParams = 0x4028,
        EmfPlusEndContainer = 0x4029,
        EmfPlusSetWorldTransform = 0x402A,
        EmfPlusResetWorldTransform = 0x402B,
        EmfPlusMultiplyWorldTransform = 0x402C,
        EmfPlusTranslateWorldTransform = 0x402D,
        EmfPlusScaleWorldTransform = 0x402E,
        EmfPlusRotateWorldTransform = 0x402F,
        EmfPlusSetPageTransform = 0x4030,
        EmfPlusResetClip = 0x4031,
        EmfPlusSetClipRect = 0x4032,
        EmfPlusSetClipPath = 0x4033,
        EmfPlusSetClipRegion = 0x4034,
        EmfPlusOffsetClip = 0x4035,
        EmfPlusDrawDriverString = 0x4036,
        EmfPlusStrokeFillPath = 0x4037,
        EmfPlusSerializableObject = 0x4038,
        EmfPlusSetTSGraphics = 0x4039,
        EmfPlusSetTSClip = 0x403A
    }

    /// <summary>
    /// Byte-sized because the object type sits in bits 8 to 14 of an Object record's Flags: flags
    /// 0x0200 give 2, ObjectTypePen, and 0x0602 give 6, ObjectTypeFont.
    /// </summary>
    public enum EmfPlusObjectType : byte
    {
        ObjectTypeInvalid = 0x00,
        ObjectTypeBrush = 0x01,
        ObjectTypePen = 0x02,
        ObjectTypePath = 0x03,
        ObjectTypeRegion = 0x04,
        ObjectTypeImage = 0x05,
        ObjectTypeFont = 0x06,
        ObjectTypeStringFormat = 0x07,
        ObjectTypeImageAttributes = 0x08,
        ObjectTypeCustomLineCap = 0x09
    }

    /// <summary>
    /// Units as stored in EMF+ pens and fonts: 2 is listed as UnitTypePixel and 3 as UnitTypePoint.
    /// </summary>
    public enum UnitType : uint
    {
        UnitTypeWorld = 0x00,
        UnitTypeDisplay = 0x01,
        UnitTypePixel = 0x02,
        UnitTypePoint = 0x03,
        UnitTypeInch = 0x04,
        UnitTypeDocument = 0x05,
        UnitTypeMillimeter = 0x06
    }

    public enum BrushType : uint
    {
        BrushTypeSolidColor = 0x00,
        BrushTypeHatchFill = 0x01,
        BrushTypeTextureFill = 0x02,
        BrushTypePathGradient = 0x03,
        BrushTypeLinearGradient = 0x04
    }

    /// <summary>
    /// Compared with the low 12 bits of an EMF+ version word, whose top 20 bits are the signature:
    /// 0xDBC01002 gives DBC01 and GraphicsVersion1_1.
    /// </summary>
    public enum GraphicsVersion : uint
    {
        GraphicsVersion1 = 0x0001,
        GraphicsVersion1_1 = 0x0002
    }
}
