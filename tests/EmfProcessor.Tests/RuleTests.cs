/*
 * Unit tests for how the EMF and EMF+ readers handle short, malformed and edge-case input.
 * Bounds-checked conversions must return zero or false, and relative points must decode from one
 * or two bytes. Size mismatches must raise DataMisalignedException, and object data counts as
 * serialized only when it has the right prefix. The file tests build bytes with the EmfBytes
 * helpers, save them, and check the text that FormRunner.OpenAndRead produces.
 */
using System;
using Xunit;
using static EmfProcessor.Tests.EmfBytes;

namespace EmfProcessor.Tests
{
    public class RuleTests
    {
        /// <summary>
        /// Prefixes a fixed 32-bit tag and sets DataSize to the full array length, so the comment's
        /// declared size always matches its data.
        /// </summary>
        static emrCOMMENT CommentOf(byte[] plusRecord)
        {
            byte[] data = Bytes(0x2B464D45, plusRecord);
            return new emrCOMMENT { DataSize = (uint)data.Length, CommentData = data };
        }

        [Fact]
        public void LimitChecksGiveZeroForShortData()
        {
            // Three bytes cannot hold a 2-byte read at index 2 or a 4-byte read at 0, and index -1
            // is out of range, so each call must give zero rather than throw.
            byte[] three = { 1, 2, 3 };
            Assert.Equal(0, BitConverterWithLimitCheck.ToInt16(three, 2));
            Assert.Equal(0, BitConverterWithLimitCheck.ToUInt16(three, -1));
            Assert.Equal(0, BitConverterWithLimitCheck.ToInt32(three, 0));
            Assert.Equal(0u, BitConverterWithLimitCheck.ToUInt32(null, 0));
            Assert.Equal(0f, BitConverterWithLimitCheck.ToSingle(three, 0));
            Assert.False(BitConverterWithLimitCheck.SetBytesFromUInt32(three, 0, 0xFFFFFFFF));
            // A refused write must leave the buffer untouched.
            Assert.Equal(new byte[] { 1, 2, 3 }, three);
            Assert.Equal(0, BitConverterWithLimitCheck.MsbByteArrayToRECTL(new byte[15], 0).Left);
            Assert.Null(BitConverterWithLimitCheck.MsbByteArrayToLogFont(new byte[91], 0).Facename);
        }

        [Fact]
        public void RelativePointsTakeOneOrTwoBytes()
        {
            // 05 and 06 have the high bit clear and decode as 5 and 6. 85 02 becomes 0x0502 = 1282
            // once the flag bit is stripped. 7F and 40 are 7-bit signed, giving -1 and -64. FF FE
            // is 15-bit signed 0x7FFE, giving -2.
            byte[] points = { 0x05, 0x06, 0x85, 0x02, 0x7F, 0xFF, 0xFE, 0x40 };
            var polygon = new emfPlusFillPolygon { Count = 3, PointData = points };
            var lines = new emfPlusDrawLines { Count = 3, PointData = points };
            foreach (Func<int, tagPOINTS> point in new Func<int, tagPOINTS>[] { polygon.GetPointR, lines.GetPointR })
            {
                Assert.Equal(new tagPOINTS { X = 5, Y = 6 }, point(0));
                Assert.Equal(new tagPOINTS { X = 1282, Y = -1 }, point(1));
                Assert.Equal(new tagPOINTS { X = -2, Y = -64 }, point(2));
                // Index 3 lies past the data and yields the default point.
                Assert.Equal(new tagPOINTS(), point(3));
            }
        }

        [Fact]
        public void EmfPlusSizesThatDoNotMatchThrow()
        {
            // Each record's declared sizes disagree with its contents.
            Assert.Throws<DataMisalignedException>(() => CommentOf(Bytes((short)0x400D, (short)0, 40, 20, 2, 1f, 2f, 3f, 4f)).EmfPlusDrawLines(0));
            Assert.Throws<DataMisalignedException>(() => CommentOf(Bytes((short)0x400C, (short)0, 28, 20, -1, 1, 7f, 8f)).EmfPlusFillPolygon(0));
            Assert.Throws<DataMisalignedException>(() => CommentOf(Plus(0x401C, 0x8000, -1, 0, 5, 0f, 0f, 1f, 1f, "Hi")).EmfPlusDrawString(0));
            Assert.Throws<DataMisalignedException>(() => CommentOf(Bytes((short)0x4008, (short)0x0200, 20, 9, EmfPlusVersion, 0)).EmfPlusObject(0));
        }

        [Fact]
        public void ObjectIsSerializedOnlyWhenItStartsWithTheVersionSignature()
        {
            Assert.True(new emfPlusObject { ObjectData = Bytes(EmfPlusVersion, 0) }.ObjectPreviewIsSerialized);
            Assert.False(new emfPlusObject { ObjectData = Bytes(0x12345678, 0) }.ObjectPreviewIsSerialized);
            // Fewer than four bytes cannot carry the signature.
            Assert.False(new emfPlusObject { ObjectData = new byte[] { 0x02, 0x10, 0xC0 } }.ObjectPreviewIsSerialized);
        }

        [Fact]
        public void PaletteAndTextAreCappedToTheBytesPresent()
        {
            // The second record claims three palette entries but carries one color.
            string path = Save(File(
                Record(84, 0, 0, 100, 20, 1, 1f, 1f, 5, 6, 10, 0x4C, 0, 0, 0, 100, 20, 0, "Hi"),
                Record(14, 3, 16, 0x11223344)));
            string text = FormRunner.OpenAndRead(path);

            Assert.Contains("  Text: 'Hi'\r\n", text);
            // Only the one color present is printed before the marker.
            Assert.Contains("  PalEntries: 3\r\n  LogColor0: #[44]112233\r\n■", text);
        }

        [Fact]
        public void ZeroRecordSizeEndsTheEmfPlusWalk()
        {
            // The middle record declares a total size of 0, which stops the walk, so the record
            // after it is never numbered.
            string path = Save(File(Comment(
                Plus(0x4001, 1, EmfPlusVersion, 1, 96, 96),
                Bytes((short)0x402D, (short)0, 0, 8, 3f, 4f),
                Plus(0x4002, 0))));
            string text = FormRunner.OpenAndRead(path);

            Assert.Contains("● 01 EmfPlusCommentType: EmfPlusTranslateWorldTransform", text);
            Assert.DoesNotContain("● 02", text);
        }
    }
}
