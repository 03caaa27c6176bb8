/*
 * End-to-end tests that build small EMF files with EmfBytes, save each one in a new temp folder
 * and drive Form1 through FormRunner as a user would. They then check the Data tab's listing, the
 * written copy, the drawn image and whether the files are released. Record types and fields are
 * given as raw numbers in layout order, so each test's bytes match its asserted lines field by
 * field.
 */
using System;
using System.Drawing;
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
        public void StartShowsMainWindowWithFileMenuAndTabs()
        {
            string title = null, menu = null, tabs = null;
            FormRunner.OnStaThread(() =>
            {
                EventHandler idle = null;
                // Idle fires again and again; the handler waits until Main's form exists, then
                // unsubscribes so that it reads and closes the form only once.
                idle = delegate
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault();
                    if (form == null)
                        return;
                    Application.Idle -= idle;
                    title = form.Text;
                    var file = (ToolStripMenuItem)form.MainMenuStrip.Items[0];
                    menu = file.Text + ":" + string.Join(",", file.DropDownItems.OfType<ToolStripMenuItem>().Select(i => i.Text));
                    tabs = string.Join(",", form.Controls.OfType<TabControl>().Single().TabPages.Cast<TabPage>().Select(p => p.Text));
                    // Closing the form ends Application.Run, so Main and the thread return before
                    // OnStaThread's timeout.
                    form.Close();
                };
                Application.Idle += idle;
                typeof(Form1).Assembly.EntryPoint.Invoke(null, null);
            });

            Assert.Equal("Form1", title);
            Assert.Equal("File:Open,Close", menu);
            Assert.Equal("Data,Image", tabs);
        }

        /// <summary>
        /// The listing numbers entries from 000 for the header, so these twelve records become 001
        /// to 012 and the EOF becomes 013. Record(33) is the fifth record and shows as 005, and the
        /// unnamed type 0x73 shows as 012.
        /// </summary>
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
            string text;
            // Another program holding the source open for reading does not stop it loading.
            using (System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                text = FormRunner.OpenAndRead(path);

            Assert.Contains("Horizontal-Resolution = ", text);
            Assert.Contains("Bounds-Width  = ", text);
            // 88 is the whole header record; 80 is its data after the 8-byte type and size.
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
            // The string offset 0x4C = 76 counts from the record start. It covers 8 bytes of type
            // and size, 16 of bounds, 12 of mode and scales, 8 of reference, 12 of count, offset
            // and options, a 16-byte rectangle and 4 for DxOff, which brings it to where "Hi"
            // begins.
            Assert.Contains("  Reference: X=5, Y=6", text);
            Assert.Contains("  Text: 'Hi'", text);
            Assert.Contains("012-[00000073/73]", text);
            Assert.Contains("013-EmfEof", text);
        }
        /// <summary>
        /// Brush 1, pen 2 and font 3 are created and selected. Handle 9 is selected without being
        /// created. Brush 1 is then created again in black and finally deleted, so at the end only
        /// the pen and the font remain.
        /// </summary>
        [Fact]
        public void HandlesAreRegisteredNamedWarnedAndDeleted()
        {
            // Five ints for height, width, escapement, orientation and weight, two zero ints for
            // the eight byte fields, then "Arial" padded with 54 zero bytes to a 64-byte, 32-unit
            // face name.
            byte[] logFont = Bytes(-12, 0, 0, 0, 400, 0, 0, "Arial", new byte[54]);
            string path = Save(File(
                Record(39, 1, 0, (byte)0x11, (byte)0x22, (byte)0x33, (byte)0, 0),
                Record(95, 2, 0, 0, 0, 0, 0x10201, 3, 0, 0, 0, 0),
                Record(82, 3, logFont),
                Record(37, 1),
                Record(37, 2),
                Record(37, 3),
                Record(37, unchecked((int)0x80000004)),
                Record(37, 9),
                Record(39, 1, 0, 0, 0),
                Record(40, 1)));
            string text = FormRunner.OpenAndRead(path);

            Assert.Contains("  Handle: 1 LogBrush: Style=BS_SOLID, Hatch=HS_HORIZONTAL, Color=#[00]112233", text);
            Assert.Contains("  Handle: 2 LogPen: Style=", text);
            Assert.Contains("  Handle: 3 LogFont: Name=Arial/Height=-12", text);
            Assert.Contains("  Stock object: BLACK_BRUSH", text);
            Assert.Contains("  Handle: 9 UNDEFINED", text);
            Assert.Contains("  WARNING: Handle already used/overridden!", text);
            Assert.Contains("  Object: Handle=1, Type=LogBrush: Style=BS_SOLID, Hatch=HS_HORIZONTAL, Color=#[00]000000", text);
            Assert.Contains("  Remaining object: Handle=2, Type=LogPen", text);
            Assert.Contains("  Remaining object: Handle=3, Type=LogFont", text);
            Assert.DoesNotContain("Remaining object: Handle=1", text);
        }

        /// <summary>
        /// Object IDs come from the low byte of each Object record's flags and types from bits 8 to
        /// 14. The second comment carries a continued object part, flagged by 0x8000.
        /// </summary>
        [Fact]
        public void EmfPlusRecordsInCommentsAreListed()
        {
            // After the version and type 0 come pen flags 0, unit 2 and width 3, then a solid
            // brush with colour -1. The pen is defined twice at ID 0, so the second definition is
            // reported as a reuse that names the first.
            byte[] pen = Plus(0x4008, 0x0200, EmfPlusVersion, 0, 0, 2, 3f, EmfPlusVersion, 0, -1);
            string path = Save(File(Comment(
                Plus(0x4001, 1, EmfPlusVersion, 1, 96, 96),
                pen,
                Plus(0x4008, 0x0101, EmfPlusVersion, 0, (byte)0x11, (byte)0x22, (byte)0x33, (byte)0xFF),
                Plus(0x4008, 0x0602, EmfPlusVersion, 12f, 3, 1, 0, 5, "Arial", (short)0),
                Plus(0x4008, 0x0703, EmfPlusVersion, 0, 0, 1, 2, 0, 0, 0f, 0, 0f, 0f, 0f, 0, 4, 1),
                pen,
                Plus(0x400A, 0x8000, unchecked((int)0x80112233), 1, 1f, 2f, 3f, 4f),
                Plus(0x400B, 0x4000, 1, (short)5, (short)6, (short)7, (short)8),
                Plus(0x400D, 0, 2, 1f, 2f, 3f, 4f),
                Plus(0x400C, 0x8000, -1, 1, 7f, 8f),
                Plus(0x400F, 0, 10f, 20f, 30f, 40f),
                Plus(0x400E, 0xC000, -1, (short)11, (short)12, (short)13, (short)14),
                Plus(0x401C, 0x8002, unchecked((int)0x40FF0000), 3, 2, 0f, 0f, 100f, 20f, "Hi"),
                Plus(0x401C, 0x0002, 1, 9, 2, 0f, 0f, 100f, 20f, "Yo"),
                Plus(0x402D, 0, 3f, 4f),
                Plus(0x402E, 0, 2f, 5f),
                Plus(0x4032, 0, 1f, 1f, 50f, 60f),
                Plus(0x4002, 0),
                Plus(0x5000, 0, 0),
                Plus(0x4002, 0)),
                Comment(Plus(0x4008, 0x8205, 48, EmfPlusVersion, 0, 0, 2, 3f))));
            string text = FormRunner.OpenAndRead(path);

            Assert.Contains("  Meta-data: Signature=DBC01, GraphicsVersion=GraphicsVersion1_1", text);
            Assert.Contains("- PlusObjectType: ObjectTypePen/serialized", text);
            Assert.Contains("  PenWidth: 3", text);
            Assert.Contains("  UnitType: UnitTypePixel", text);
            Assert.Contains("  Color: #[FF]112233", text);
            // A name length of 5 with 12 name bytes present gives five chars, and style flag 1 is
            // listed as Bold.
            Assert.Contains("  FamilyName: Arial\r\n  EmSize: 12\r\n  UnitType: UnitTypePoint\r\n  FontStyle: Bold", text);
            Assert.Contains("  TabStopCount: 4\r\n  RangeCount: 1\r\n  StringAlignment: Center\r\n  LineAlign: Far", text);
            Assert.Contains("  Reused CommentHandle: 0 previously 'Pen: PenUnit=2, PenWidth=3'", text);
            // Flag 0x8000 puts the colour inline, 0x80112233 with alpha 80 first. The data is 4
            // bytes of colour, 4 of count and 16 of floats, 24 in all, plus the 12-byte header.
            Assert.Contains("EmfPlusFillRects\r\n  Size: RecordSize=36, DataSize=24\r\n  Color: #[80]112233\r\n  Count: 1\r\n  Rectangle: X=1, Y=2, Wdt=3, Hgt=4", text);
            // Flag 0x4000 stores coordinates as shorts, so one rectangle takes only the count plus
            // four shorts, 12 bytes.
            Assert.Contains("EmfPlusDrawRects\r\n  Size: RecordSize=24, DataSize=12\r\n  Count: 1\r\n  Rectangle: X=5, Y=6, Wdt=7, Hgt=8", text);
            Assert.Contains("  Point1: X=3, Y=4", text);
            Assert.Contains("  Point0: X=7, Y=8", text);
            Assert.Contains("  Rectangle: X=10, Y=20, Wdt=30, Hgt=40", text);
            Assert.Contains("  Rectangle: X=11, Y=12, Wdt=13, Hgt=14", text);
            // Flags 0x8002 make the first field an inline colour and 2 the font ID. Format ID 3
            // matches the string format defined with ID 3, while the second string's format ID 9
            // was never defined.
            Assert.Contains("  Format:  Color=#[40]FF0000, FormatID='3' (StringFormat: StringAlignment=Center, LineAlign=Far)", text);
            Assert.Contains("  String: CharsN=2, Text='Hi'", text);
            Assert.Contains("  Format: FormatID='9' (NOT RESOLVABLE)", text);
            Assert.Contains("  Transform: Dx=3, Dy=4", text);
            Assert.Contains("  Transform: Sx=2, Sy=5", text);
            Assert.Contains("  Clip: X=1, Y=1, Wdt=50, Hgt=60", text);
            // Counting from 0 at the EMF+ header, the first EndOfFile is entry 17 and the unknown
            // type 0x5000 is entry 18.
            Assert.Contains("● 17 EmfPlusCommentType: EmfPlusEndOfFile", text);
            Assert.Contains("● 18 EmfPlusCommentType: 5000", text);
            Assert.DoesNotContain("● 19", text);
            // The continued part's first data field, 48, is the whole object's size; its 24 data
            // bytes include that field.
            Assert.Contains("  Size: RecordSize=36, DataSize=24\r\n  Identity: Continued=True, ObjectID=5\r\n- PlusObjectType: ObjectTypePen/serialized", text);
        }

        /// <summary>
        /// Opening writes a_.emf beside the source. Only the first DrawString, whose flag 0x8000
        /// marks an inline colour, gets alpha FF; the second keeps its brush ID 0x40 unchanged.
        /// </summary>
        [Fact]
        public void CopyMakesDrawStringColourOpaqueAndKeepsTheRest()
        {
            byte[] source = File(Comment(
                Plus(0x4001, 1, EmfPlusVersion, 1, 96, 96),
                Plus(0x401C, 0x8000, unchecked((int)0x40112233), 0, 1, 0f, 0f, 100f, 20f, "A", (short)0),
                Plus(0x401C, 0x0000, 0x40, 0, 1, 0f, 0f, 100f, 20f, "B", (short)0)));
            string path = Save(source);
            FormRunner.Run(form => FormRunner.Open(form, path));

            // The expected copy differs only in four bytes at 88 + 8 + 4 + 4 + 28 + 12 = 144. The
            // 28 is the EMF+ header record's 12 header bytes plus its 16 data bytes.
            byte[] expected = (byte[])source.Clone();
            // The first DrawString's colour field: header, comment header and size, "EMF+",
            // the EMF+ header record, then the DrawString's own 12-byte header.
            Buffer.BlockCopy(BitConverter.GetBytes(0xFF112233), 0, expected, 88 + 8 + 4 + 4 + 28 + 12, 4);
            Assert.Equal(expected, System.IO.File.ReadAllBytes(Path.Combine(Path.GetDirectoryName(path), "a_.emf")));
        }

        /// <summary>
        /// A green brush is created and selected, and a 16-bit polygon is filled with it. The
        /// picture box is drawn to a bitmap, and every second pixel of a 220 by 170 area, 9350
        /// samples, is checked for exact Lime.
        /// </summary>
        [Fact]
        public void ImageTabDrawsTheCopy()
        {
            string path = Save(File(
                Record(39, 1, 0, (byte)0, (byte)0xFF, (byte)0, (byte)0, 0),
                Record(37, 1),
                Record(86, 10, 10, 200, 150, 3, (short)10, (short)10, (short)200, (short)20, (short)100, (short)150)));
            int painted = 0;
            FormRunner.Run(form =>
            {
                FormRunner.Open(form, path);
                var box = FormRunner.Field<PictureBox>(form, "pictureBox1");
                using (var bitmap = new Bitmap(box.Width, box.Height))
                {
                    box.DrawToBitmap(bitmap, new Rectangle(0, 0, box.Width, box.Height));
                    for (int x = 0; x < 220; x += 2)
                        for (int y = 0; y < 170; y += 2)
                            if (bitmap.GetPixel(x, y).ToArgb() == Color.Lime.ToArgb()) painted++;
                }
            });
            Assert.True(painted > 100, painted + " green pixels");
        }

        /// <summary>
        /// At the end, opening the source with FileShare.None succeeds only if no handle on it is
        /// still open.
        /// </summary>
        [Fact]
        public void CloseClosesTheWindowAndReleasesBothMetafiles()
        {
            string path = Save(File());
            bool closed = false;
            FormRunner.Run(form =>
            {
                FormRunner.Open(form, path);
                FormRunner.Field<ToolStripMenuItem>(form, "closeToolStripMenuItem").PerformClick();
                closed = form.IsDisposed || !form.Visible;
                Assert.Null(FormRunner.Field<Metafile>(form, "_curMetafile"));
                Assert.Null(FormRunner.Field<Metafile>(form, "_imgMetafile"));
            });
            Assert.True(closed);
            using (System.IO.File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
        }

        /// <summary>
        /// Cancel must leave both the listing and the very same Metafile instance in place.
        /// </summary>
        [Fact]
        public void CancelChangesNothingAndCutLastRecordIsStillListed()
        {
            string path = Save(File(Record(18, 1)));
            FormRunner.Run(form =>
            {
                FormRunner.Open(form, path);
                var data = FormRunner.Field<TextBox>(form, "textBoxEmfDetals1");
                string listed = data.Text;
                var copy = FormRunner.Field<Metafile>(form, "_imgMetafile");
                FormRunner.Open(form, null);
                Assert.Equal(listed, data.Text);
                Assert.Same(copy, FormRunner.Field<Metafile>(form, "_imgMetafile"));
            });

            // The EOF record starts at 100, after the 88-byte header and the 12-byte record before
            // it. Dropping its last 4 bytes leaves its size field at 20 while only 16 bytes
            // remain, yet it is still listed.
            byte[] whole = File(Record(18, 1));
            string cut = Save(whole.Take(whole.Length - 4).ToArray());
            string text = FormRunner.OpenAndRead(cut);
            Assert.Contains("  BkMode: TRANSPARENT", text);
            Assert.Contains("002-EmfEof: At=100, TotalLength=20Bytes, DataLength=8Bytes", text);
        }
    }
}
