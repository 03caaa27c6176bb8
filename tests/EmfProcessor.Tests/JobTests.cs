using System;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using static EmfProcessor.Tests.EmfBytes;

namespace EmfProcessor.Tests
{
    public class JobTests
    {
        [Fact]
        public void OpenListsPropertiesAndEachRecordKind()
        {
            string path = Save(File(
                Record(18, 2),
                Record(19, 2),
                Record(22, 0x18),
                Record(24, (byte)0x11, (byte)0x22, (byte)0x33, (byte)0),
                Record(33),
                Record(34, -1),
                Record(36, 1f, 0f, 0f, 2f, 5f, 6f, 1),
                Record(58, 10),
                Record(85, 1, 2, 30, 40, 3, (short)1, (short)2, (short)3, (short)4, (short)5, (short)6),
                Record(86, 1, 2, 30, 40, 3, (short)7, (short)8, (short)9, (short)10, (short)11, (short)12),
                Record(84, 0, 0, 100, 20, 1, 1f, 1f, 5, 6, 2, 0x4C, 0, 0, 0, 100, 20, 0, "Hi"),
                Record(0x73)));
            string text = null;
            FormRunner.Run(form => { FormRunner.Open(form, path); text = FormRunner.DataText(form); });

            Assert.Contains("Horizontal-Resolution = ", text);
            Assert.Contains("Bounds-Width  = ", text);
            Assert.Contains("000-EmfHeader: At=0, TotalLength=88Bytes, DataLength=80Bytes", text);
            Assert.Contains("  Frame:  Lft=0, Top=0, Rgt=5556, Btm=4233", text);
            Assert.Contains("  Version: Major=1, Minor=0", text);
            Assert.Contains("  BkMode: OPAQUE", text);
            Assert.Contains("  FillMode:  WINDING", text);
            Assert.Contains("  TextAlign:  TA_BASELINE", text);
            Assert.Contains("  Color: #[00]112233", text);
            Assert.Contains("005-EmfSaveDC", text);
            Assert.Contains("  DC: most recently saved", text);
            Assert.Contains("  Matrix: M11=1, M12=0, M21=0, M22=2, Dx=5, Dy=6", text);
            Assert.Contains("  MiterLimit=10", text);
            Assert.Contains("009-EmfPolyBezier16", text);
            Assert.Contains("  Point2: X=5, Y=6", text);
            Assert.Contains("010-EmfPolygon16", text);
            Assert.Contains("  Point0: X=7, Y=8", text);
            Assert.Contains("  Reference: X=5, Y=6", text);
            Assert.Contains("  Text: 'Hi'", text);
            Assert.Contains("012-[00000073/73]", text);
            Assert.Contains("013-EmfEof", text);
        }
    }
}
