/*
 * Reads an EMF file record by record, logs each record's decoded fields, writes a rewritten copy
 * beside the original, then shows the log and draws the copy. The open handler reads each 8-byte
 * header and body and hands them to ParseMetaCB. It then writes the original header, followed by
 * whatever body ParseMetaCB returns, to the copy. The only change ParseMetaCB makes to a body is
 * forcing the alpha byte of an inline EMF+ DrawString colour to 255. ParseMetaCB keeps per-file
 * state in _curMetadata: GDI handles from create records, read by select and delete records, and
 * EMF+ object IDs from object records, read by DrawString. Both metafiles are loaded only after
 * the copy's streams close, and are disposed before the next open and when the form closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace EmfProcessor
{
	public partial class Form1 : Form
	{
		/// <summary>
		/// Loaded from the opened file and used only to report resolution and sizes at the top of
		/// the log; it stays open until the next open or until the form closes.
		/// </summary>
		Metafile _curMetafile = null;
		/// <summary>
		/// Loaded from the rewritten copy; this is the metafile PictureBox1_Paint draws, so the
		/// picture shows the edits made while copying, such as opaque DrawString colours.
		/// </summary>
		Metafile _imgMetafile = null;
		/// <summary>
		/// Per-file decoding state, replaced on each open. NativeHandles maps GDI handle indexes
		/// from create records to a summary/detail text pair. CommentHandles maps EMF+ object IDs
		/// to a summary. Frame and Bounds come from the header record.
		/// </summary>
		MetaData _curMetadata = null;
		/// <summary>
		/// Zero-based record indexes, counting the header record as 0, that the copy loop skips
		/// entirely: such records are neither parsed, logged nor written. Index 0 has no effect,
		/// because the header record is read before the loop and never checked.
		/// </summary>
		List<int> _recordsToSuppress = new List<int>();

		/// <summary>
		/// Every EMF record starts with a 4-byte type and a 4-byte size, and the size counts these
		/// 8 bytes, so a record of size 20 carries a 12-byte body. Offsets stored inside records
		/// are measured from the record start, which is why several branches subtract this constant
		/// to index the body array.
		/// </summary>
		private const int RECORD_HEADER_BYTES = 8;

		public Form1()
		{
			InitializeComponent();

			// Releases both metafiles when the window closes, since they are plain fields that the
			// designer's Dispose does not reach.
			this.FormClosing += new FormClosingEventHandler(Form1_FormClosing);

			// Until a file has been opened, _imgMetafile is null and the handler draws nothing.
			this.pictureBox1.Paint += new PaintEventHandler(PictureBox1_Paint);
		}

		/// <summary>
		/// The fields are cleared after disposing, so a Paint that arrives while the window closes
		/// skips drawing instead of using a disposed image.
		/// </summary>
		private void Form1_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (_curMetafile != null) { _curMetafile.Dispose(); _curMetafile = null; }
			if (_imgMetafile != null) { _imgMetafile.Dispose(); _imgMetafile = null; }
		}

		/// <summary>
		/// Picks a file and streams it record by record into a copy while building the log. It then
		/// loads both files as metafiles, puts the original's properties in front of the log and
		/// repaints. Everything runs on the UI thread, so the window does not respond until the
		/// whole file has been processed.
		/// </summary>
		private void openToolStripMenuItem_Click(object sender, EventArgs e)
		{
			var openFileDialog = new OpenFileDialog();
			// Applied only when the user types a file name without an extension.
			openFileDialog.DefaultExt = "emf";

			openFileDialog.InitialDirectory = @"C:\Temp\EMF";

			// On Cancel nothing changes: the previous metafiles, log and picture stay as they
			// were.
			if (openFileDialog.ShowDialog() == DialogResult.OK)
			{
				// The old metafiles are released before the new file is read and before the copy
				// path is rewritten with FileMode.Create. This also leaves the fields null rather
				// than pointing at disposed objects if reading fails.
				if (_curMetafile != null) { _curMetafile.Dispose(); _curMetafile = null; }
				if (_imgMetafile != null) { _imgMetafile.Dispose(); _imgMetafile = null; }

				// A fresh MetaData per file, so handles and EMF+ object IDs from a previously
				// opened file never resolve in this file's SelectObject, DeleteObject or
				// DrawString lines.
				_curMetadata = new MetaData();

				// Filled by ParseMetaCB for every record and shown only after the whole file has
				// been read.
				var metaFileLog = new StringBuilder();

				// The copy's name inserts an underscore before every dot in the file name, so
				// C:\Temp\a.emf becomes C:\Temp\a_.emf; the folder is kept as it is.
				string copyFileName = Path.Combine(Path.GetDirectoryName(openFileDialog.FileName), Path.GetFileName(openFileDialog.FileName).Replace(".", "_."));

					// The source is only read, so it may be read-only or open in another program.
					using (FileStream src = File.Open(openFileDialog.FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
					{
						// FileMode.Create truncates an existing copy.
						using (FileStream dst = File.Open(copyFileName, FileMode.Create))
						{
							// Nested usings close the reader and writer innermost-first, so the
							// copy is flushed and closed before the Metafile constructor below
							// opens it.
							using (var srcReader = new BinaryReader(src))
							{
								using (var dstWriter = new BinaryWriter(dst))
								{
									// Zero-based index of the record in the source file. It is
									// printed with three digits in the log and matched against
									// _recordsToSuppress.
									int recordCount = 0;

									// Byte offset of the record start, logged as At=. It is taken
									// before the header is read, so it points at the type field.
									long filePos = src.Position;

									// The first record is handled before the loop, with flags 1,
									// and is never checked against _recordsToSuppress. It
									// therefore reaches the copy whenever ParseMetaCB returns a
									// body for it.
									byte[] recordHeader = srcReader.ReadBytes(RECORD_HEADER_BYTES);
									// The type and size fields sit at header offsets 0 and 4. The
									// type is cast to the System.Drawing.Imaging enum whose Emf*
									// members ParseMetaCB compares against.
									EmfPlusRecordType recordType = (EmfPlusRecordType)BitConverterWithLimitCheck.ToInt32(recordHeader, 0);
									int recordLength = BitConverterWithLimitCheck.ToInt32(recordHeader, 4);
								// The body is recordLength minus 8 bytes, cut short at the end of
								// the stream by ReadRecordData.
								byte[] recordData = ReadRecordData(srcReader, recordLength);

								// ParseMetaCB appends this record's lines to metaFileLog and
								// returns the body to write, possibly edited in place.
								byte[] newRecordData = ParseMetaCB(recordCount, recordType, filePos, recordLength, 1, recordData, metaFileLog);

								// A record is written only when ParseMetaCB returns a body. An
								// empty returned body is accepted only when the source body was
								// also empty, so a record such as SaveDC, which has no body, is
								// still copied as its 8-byte header. The header is rebuilt from
								// the original type and size fields.
								if ((newRecordData != null) && ((recordData.Length == 0) || (newRecordData.Length > 0)))
								{
									// BitConverter.GetBytes yields 4 bytes for each int, so these
									// two writes rebuild the same 8-byte header that was read.
									dstWriter.Write(BitConverter.GetBytes((int)recordType));
									dstWriter.Write(BitConverter.GetBytes(recordLength));
									dstWriter.Write(newRecordData);
								}

								// Records read inside the loop are therefore numbered from 1,
								// after the header record's 0.
								recordCount++;

									// Each pass consumes at least part of a header, so the loop
									// ends even when a size field is 0 or negative and no body
									// bytes are read.
									while (src.Position < src.Length)
									{
										filePos = src.Position;

										recordHeader = srcReader.ReadBytes(RECORD_HEADER_BYTES);
										recordType = (EmfPlusRecordType)BitConverterWithLimitCheck.ToInt32(recordHeader, 0);
										recordLength = BitConverterWithLimitCheck.ToInt32(recordHeader, 4);
										recordData = ReadRecordData(srcReader, recordLength);

										// A suppressed index skips parsing, logging and writing,
										// but recordCount still increases. Later indexes therefore
										// keep matching their positions in the source file.
										if (!_recordsToSuppress.Contains(recordCount))
										{
											newRecordData = ParseMetaCB(recordCount, recordType, filePos, recordLength, 0, recordData, metaFileLog);

											if ((newRecordData != null) && ((recordData.Length == 0) || (newRecordData.Length > 0)))
											{
												dstWriter.Write(BitConverter.GetBytes((int)recordType));
												dstWriter.Write(BitConverter.GetBytes(recordLength));
												dstWriter.Write(newRecordData);
											}
										}

										recordCount++;
									}

									src.Position = 0;
								}
						}
					}
				}

				// At this point the text holds the record log alone; the metafile properties are
				// placed in front of it further down.
				this.textBoxEmfDetals1.Text = metaFileLog.ToString();

				// Clears any selection and puts the caret at the start of the text.
				this.textBoxEmfDetals1.Select(0, 0);

				// Opened only after the usings above have closed the copy, so GDI+ reads the
				// complete rewritten file. The original is loaded as well because its properties
				// are reported below.
				_curMetafile = new Metafile(openFileDialog.FileName);
				_imgMetafile = new Metafile(copyFileName);

				// Properties come from the original, not from the copy: resolution,
				// PhysicalDimension and Size as GDI+ reports them, with Size labelled in pixels.
				string propText = "";
				propText += "Horizontal-Resolution = " + _curMetafile.HorizontalResolution + "\r\n";
				propText += "Vertical-Resolution   = " + _curMetafile.VerticalResolution   + "\r\n\r\n";
				propText += "Frame-Width  = " + _curMetafile.PhysicalDimension.Width        + "\r\n";
				propText += "Frame-Height = " + _curMetafile.PhysicalDimension.Height       + "\r\n\r\n";
				propText += "Bounds-Width  = " + _curMetafile.Size.Width       + "pix\r\n";
				propText += "Bounds-Height = " + _curMetafile.Size.Height      + "pix\r\n\r\n";

				this.textBoxEmfDetals1.Text = propText + this.textBoxEmfDetals1.Text;
				this.textBoxEmfDetals1.Select(0, 0);

				// Forces a repaint, so PictureBox1_Paint draws the newly loaded copy.
				if (pictureBox1 != null)
					pictureBox1.Invalidate();
			}
		}

		private void closeToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.Close();
		}

		/// <summary>
		/// Draws the copy at the control's top-left corner. DrawImage with only a point uses the
		/// image's own size, so a large metafile is cut off at the control edges and a small one
		/// leaves empty space.
		/// </summary>
		private void PictureBox1_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (_imgMetafile != null)
			{
				e.Graphics.DrawImage(_imgMetafile, 0, 0);
			}
		}

		/// <summary>
		/// Logs one record and returns the body for the copy. recordType selects a branch, and each
		/// branch appends a line "■ NNN-Name: At=…, TotalLength=…, DataLength=…", where NNN is
		/// recordCount padded to three digits (7 gives 007). The branch then decodes fields at
		/// fixed body offsets, body offset 0 being record offset 8. Create records fill
		/// NativeHandles, which later SelectObject and DeleteObject records read, so records must
		/// be passed in file order.
		/// </summary>
		private byte[] ParseMetaCB(int recordCount, EmfPlusRecordType recordType, long filePos, int length, int flags, byte[] data, StringBuilder log)
		{
			if (recordType == EmfPlusRecordType.EmfHeader)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfHeader: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var recordObj = new emrEMFHEADER();

				// Fixed header body: Bounds and Frame as 16-byte RECTLs at 0 and 16, then 32-bit
				// signature, version and byte total at 32, 36 and 40. Next come the record total,
				// 16-bit handle count and reserved fields at 48 and 50, the description fields,
				// the palette count at 60, and two 8-byte SIZELs at 64 and 72. The record total
				// and description fields are located through emrEMFHEADER's index constants.
				recordObj.Bounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0);
				recordObj.Frame = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 16);
				recordObj.Signature = BitConverterWithLimitCheck.ToUInt32(data, 32);
				recordObj.Version = BitConverterWithLimitCheck.ToUInt32(data, 36);
				recordObj.Bytes = BitConverterWithLimitCheck.ToUInt32(data, 40);
				recordObj.Records = BitConverterWithLimitCheck.ToUInt32(data, emrEMFHEADER.Index_Records);
				recordObj.Handles = BitConverterWithLimitCheck.ToUInt16(data, 48);
				recordObj.Reserved = BitConverterWithLimitCheck.ToUInt16(data, 50);
				recordObj.DescriptionN = BitConverterWithLimitCheck.ToUInt32(data, emrEMFHEADER.Index_DescriptionN);
				recordObj.DescriptionOff = BitConverterWithLimitCheck.ToUInt32(data, emrEMFHEADER.Index_DescriptionOff);
				recordObj.PalEntriesN = BitConverterWithLimitCheck.ToUInt32(data, 60);
				recordObj.Device = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 64);
				recordObj.Millimeters = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 72);

				log.Append("  Bounds: " + RectLtoString(recordObj.Bounds) + "\r\n");
				log.Append("  Frame:  " + RectLtoString(recordObj.Frame) + "\r\n");
				log.Append("  Device:      " + SizeLtoString(recordObj.Device) + "\r\n");
				log.Append("  Millimeters: " + SizeLtoString(recordObj.Millimeters) + "\r\n");
				log.Append("  Version: Major=" + recordObj.VersionMajor.ToString() + ", Minor=" + recordObj.VersionMinor.ToString() + "\r\n");

				// Compares the full record size, header included. A size of 0x64 (100) gives a
				// 92-byte body, which is enough for the three fields at 80, 84 and 88. A record of
				// 88 bytes, whose body is 80 bytes, skips both optional blocks.
				if (length >= 0x64)
				{
					recordObj.PixelFormatCB = BitConverterWithLimitCheck.ToUInt32(data, 80);
					recordObj.PixelFormatOff = BitConverterWithLimitCheck.ToUInt32(data, 84);
					recordObj.OpenGL = BitConverterWithLimitCheck.ToUInt32(data, 88);
				}
				// A size of 0x6C (108) gives a 100-byte body, which covers the 8-byte SIZEL at 92.
				if (length >= 0x6C)
				{
					recordObj.Micrometers = BitConverterWithLimitCheck.MsbByteArrayToSIZEL(data, 92);
				}

				// A RECTL holds edges, while Rectangle holds an origin and a size. Left 10 and
				// Right 110 give X 10 and Width 100; Top 20 and Bottom 70 give Y 20 and Height 50.
				_curMetadata.Frame = new Rectangle(recordObj.Frame.Left, recordObj.Frame.Top, recordObj.Frame.Right - recordObj.Frame.Left, recordObj.Frame.Bottom - recordObj.Frame.Top);
				_curMetadata.Bounds = new Rectangle(recordObj.Bounds.Left, recordObj.Bounds.Top, recordObj.Bounds.Right - recordObj.Bounds.Left, recordObj.Bounds.Bottom - recordObj.Bounds.Top);
				_curMetadata.Resolution = new PointF(1.0f, 1.0f);
			}
			else if (recordType == EmfPlusRecordType.EmfEof)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfEof: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var recordObj = new emrEOF();

				// EOF body: the palette entry count at 0, the palette offset at 4, 4-byte entries
				// from 8, then a trailing 32-bit size. The stored offset is measured from the
				// record start, so subtracting 8 turns it into a body offset: 16 becomes 8.
				recordObj.PalEntriesN = BitConverterWithLimitCheck.ToUInt32(data, 0);
				recordObj.PalEntriesOff = BitConverterWithLimitCheck.ToUInt32(data, 4) - RECORD_HEADER_BYTES;

				// The count from the file is capped to the entries that fit. For example, 10
				// requested entries with a 20-byte body leave (20 − 8) / 4 = 3 entries to decode
				// and log.
				uint palCount = AvailableUnits(data, 8, 4, recordObj.PalEntriesN);
				recordObj.PaletteBuffer = new tagLOGPALENTRY[palCount];
				for (int ii = 0; ii < palCount; ii++) recordObj.PaletteBuffer[ii] = BitConverterWithLimitCheck.MsbByteArrayToLOGPALENTRY(data, 8 + ii * 4);

				// Located with the count read from the file, directly after that many palette
				// entries.
				recordObj.SizeLast = BitConverterWithLimitCheck.ToUInt32(data, 8 + (int)recordObj.PalEntriesN * 4);

				// The count line shows the file's value, while the entry lines stop at the capped
				// palCount.
				log.Append("  PalEntries: " + recordObj.PalEntriesN + "\r\n");
				for (int ii = 0; ii < palCount; ii++) log.Append("  LogColor" + ii + ": " + LogPalEntryItoString(recordObj.PaletteBuffer[ii]) + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfSetBkMode)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfSetBkMode: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var BkModeObj = BitConverterWithLimitCheck.ToUInt32(data, 0);
				// Casting to the enum prints its member name, or the bare number when the value
				// has no member.
				log.Append("  BkMode: " + ((BackgroundMode)BkModeObj).ToString() + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfSetPolyFillMode)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfSetPolyFillMode: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var FillModeObj = BitConverterWithLimitCheck.ToUInt32(data, 0);
				log.Append("  FillMode:  " + ((PolygonFillMode)FillModeObj).ToString() + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfSetTextAlign)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfSetTextAlign: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var TextAlignObj = BitConverterWithLimitCheck.ToUInt32(data, 0);
				log.Append("  TextAlign:  " + ((TextAlignment)TextAlignObj).ToString() + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfSetTextColor)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfSetTextColor: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var colorObj = BitConverterWithLimitCheck.MsbByteArrayToCOLOR(data, 0);
				log.Append("  Color: " + ColorItoString(colorObj) + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfSaveDC)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfSaveDC: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfRestoreDC)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfRestoreDC: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var dc = BitConverterWithLimitCheck.ToUInt32(data, 0);
				// 0xFFFFFFFF is −1 read as unsigned. It is the only value given a name here; any
				// other value is logged as its number.
				log.Append("  DC: " + ((dc == 0xFFFFFFFF) ? "most recently saved" : dc.ToString()) + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfModifyWorldTransform)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfModifyWorldTransform: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var transform = BitConverterWithLimitCheck.MsbByteArrayToXFORM(data, 0);
				log.Append("  Matrix: " + XForMtoString(transform) + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfSelectObject)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfSelectObject: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				// Lookup order is 0 first, then the file's own handle table, then the stock-object
				// range. A created object whose index falls in that range is therefore reported as
				// the created object. Anything else, such as a handle already removed by
				// DeleteObject, is logged as UNDEFINED.
				var handle = BitConverterWithLimitCheck.ToUInt32(data, 0);
				if (handle == 0)
					log.Append("  " + handle.ToString() + " - THIS EMF FILE\r\n");
				else if (_curMetadata.NativeHandles.ContainsKey(handle))
					log.Append("  Handle: " + handle.ToString() + " " + _curMetadata.NativeHandles[handle].Item1 + "\r\n");
				else if (handle >= (uint)StockObjects.WHITE_BRUSH && handle <= (uint)StockObjects.DC_PEN)
					log.Append("  Stock object: " + ((StockObjects)handle).ToString() + "\r\n");
				else
					log.Append("  Handle: " + handle.ToString() + " UNDEFINED\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfCreateBrushIndirect)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfCreateBrushIndirect: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var recordObj = new emrCREATEBRUSHINDIRECT();

				// Body: the brush handle index at 0, then a LOGBRUSH at 4.
				recordObj.IhBrush = BitConverterWithLimitCheck.ToUInt32(data, 0);
				recordObj.LogBrush = BitConverterWithLimitCheck.MsbByteArrayToLOGBRUSH(data, 4);
				log.Append("  IhBrush:  " + recordObj.IhBrush.ToString() + "\r\n");
				log.Append("  LogBrush: " + LogBrushItoString(recordObj.LogBrush) + "\r\n");

				var brushStyle = (BrushStyle)recordObj.LogBrush.Style;
				var hatchStyle = (HatchStyle)recordObj.LogBrush.Hatch;
				// Item1 is the short text that SelectObject and DeleteObject print, and Item2
				// holds the full LogBrushItoString text. Reusing a live handle index logs a
				// warning and replaces the entry instead of letting Add throw.
				if (!_curMetadata.NativeHandles.ContainsKey(recordObj.IhBrush)) _curMetadata.NativeHandles.Add(recordObj.IhBrush, new Tuple<string, string>("LogBrush: Style=" + brushStyle.ToString() + ", Hatch=" + hatchStyle.ToString() + ", Color=" + ColorItoString(recordObj.LogBrush.ColorRef), LogBrushItoString(recordObj.LogBrush)));
				else
				{
					log.Append("  WARNING: Handle already used/overridden!\r\n");
					_curMetadata.NativeHandles[recordObj.IhBrush] = new Tuple<string, string>("LogBrush: Style=" + brushStyle.ToString() + ", Hatch=" + hatchStyle.ToString() + ", Color=" + ColorItoString(recordObj.LogBrush.ColorRef), LogBrushItoString(recordObj.LogBrush));
				}
			}
			else if (recordType == EmfPlusRecordType.EmfDeleteObject)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfDeleteObject: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				// Same lookup order as SelectObject. Only a table hit removes anything, so
				// deleting a stock object or an unknown handle leaves the table unchanged.
				var handle = BitConverterWithLimitCheck.ToUInt32(data, 0);
				if (handle == 0)
					log.Append("  " + handle.ToString() + " - THIS EMF FILE\r\n");
				else if (_curMetadata.NativeHandles.ContainsKey(handle))
				{
					log.Append("  Object: Handle=" + handle.ToString() + ", Type=" + _curMetadata.NativeHandles[handle].Item1 + "\r\n");
					_curMetadata.NativeHandles.Remove(handle);
				}
				else if (handle >= (uint)StockObjects.WHITE_BRUSH && handle <= (uint)StockObjects.DC_PEN)
					log.Append("  Stock object: " + ((StockObjects)handle).ToString() + "\r\n");
				else
					log.Append("  Handle: " + handle.ToString() + " UNDEFINED\r\n");

				// After the deletion, lists every handle still in the table. This gives a running
				// view of the objects the file has created and not yet deleted.
				for (int ii = 0; ii < _curMetadata.NativeHandles.Count; ii++)
				{
					uint handleKey = _curMetadata.NativeHandles.Keys.ToArray()[ii];
					log.Append("  Remaining object: Handle=" + handleKey.ToString() + ", Type=" + _curMetadata.NativeHandles[handleKey].Item1 + "\r\n");
				}
			}
			else if (recordType == EmfPlusRecordType.EmfSetMiterLimit)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfSetMiterLimit: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				// Logged as the raw 32-bit field, read as an unsigned integer.
				var miterLimit = BitConverterWithLimitCheck.ToUInt32(data, 0);
				log.Append("  MiterLimit=" + miterLimit.ToString() + "\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfGdiComment)
			{
				log.Append("◙ " + recordCount.ToString("D3") + "-EmfGdiComment: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				// Body: the 32-bit comment data size at 0, then the comment bytes from 4.
				var recordObj = new emrCOMMENT();

				// The declared size is capped to the bytes after the size field. A declared 100
				// with a 60-byte body gives 56, so the copy loop below and every later position
				// stay inside the array.
				recordObj.DataSize = AvailableUnits(data, 4, 1, BitConverterWithLimitCheck.ToUInt32(data, 0));

				recordObj.CommentData = new byte[recordObj.DataSize];
				for (int ii = 0; ii < recordObj.DataSize; ii++) { recordObj.CommentData[ii] = data[4 + ii]; }

				bool suppress = false;

				// Only EMF+ comments are walked record by record; spool and public comments log
				// just their identifier name.
				if (recordObj.CommentIdentifierIsEmfPlus)
				{
					log.Append("► EmfPlusCommentIdentifier: " + recordObj.CommentTypeName + "\r\n");

					int emfPlusIdx = 0;
					int emfPlusRecordCount = 0;
					// emfPlusIdx is a position in CommentData. A pass needs more than four bytes
					// left: with DataSize 16, position 12 ends the walk. Every branch either moves
					// past the current record by its RecordSize or jumps to DataSize, which stops
					// the walk.
					while (emfPlusIdx + 4 < recordObj.DataSize)
					{
						int emfPlusStartIdx = emfPlusIdx;
						uint emfPlusCommentType = recordObj.EmfPlusPreviewType(emfPlusIdx);
						// Only types in the RecordType range from EmfPlusHeader to
						// EmfPlusSetTSClip are named. Anything outside that range is logged as raw
						// hex with its sizes, and the rest of the comment is skipped.
						if (emfPlusCommentType >= (uint)RecordType.EmfPlusHeader && emfPlusCommentType <= (uint)RecordType.EmfPlusSetTSClip)
						{
							var emfPlusCommentTypeName = (RecordType)recordObj.EmfPlusPreviewType(emfPlusIdx);
							log.Append("● " + emfPlusRecordCount.ToString("D2") + " EmfPlusCommentType: " + emfPlusCommentTypeName.ToString() + "\r\n");

							if (emfPlusCommentTypeName == RecordType.EmfPlusHeader)
							{
								var emfPlus_Header = recordObj.EmfPlusHeader(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_Header.RecordSize.ToString() + ", DataSize=" + emfPlus_Header.DataSize.ToString() + "\r\n");

								log.Append("  Resolution: DpiX=" + emfPlus_Header.LogicalDpiX.ToString() + ", DpiY=" + emfPlus_Header.LogicalDpiY.ToString() + "\r\n");

								var emfPlus_Version = emfPlus_Header.GraphicsVersion;
								log.Append("  Meta-data: Signature=" + emfPlus_Header.MetafileSignature.ToString("X") + ", GraphicsVersion=" + emfPlus_Version.ToString() + "\r\n");

								// Assigned rather than added. This equals the next record's
								// position when the header is the first record in the comment
								// data, at position 0.
								emfPlusIdx = (int)emfPlus_Header.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusObject)
							{
								// Only the view matching ObjectType is read: pen, brush, font or
								// string format. Any other type logs UNKNOWN and is skipped by its
								// RecordSize.
								var emfPlus_Object = recordObj.EmfPlusObject(emfPlusIdx);
								log.Append("  Size: RecordSize=" + emfPlus_Object.RecordSize.ToString() + ", DataSize=" + emfPlus_Object.DataSize.ToString() + "\r\n");
								log.Append("  Identity: Continued=" + emfPlus_Object.Continued.ToString() + ", ObjectID=" + emfPlus_Object.ObjectID.ToString() + "\r\n");

								var emfPlus_ObjectType = (EmfPlusObjectType)emfPlus_Object.ObjectType;
								if (emfPlus_Object.ObjectPreviewIsSerialized == false)
									log.Append("- PlusObjectType: " + emfPlus_ObjectType.ToString() + "/not serialized\r\n");
								else
									log.Append("- PlusObjectType: " + emfPlus_ObjectType.ToString() + "/serialized\r\n");

								if (emfPlus_ObjectType == EmfPlusObjectType.ObjectTypePen)
								{
									var emfPlus_Pen = emfPlus_Object.Pen;

									// The unit is cast to the GDI+ UnitType enum for the log,
									// while the table entry below keeps the raw number.
									UnitType emfPlus_Unit = (UnitType)emfPlus_Pen.PenUnit;
									log.Append("  PenWidth: " + emfPlus_Pen.PenWidth.ToString() + "\r\n");
									log.Append("  UnitType: " + emfPlus_Unit.ToString() + "\r\n");

									// CommentHandles gathers EMF+ objects across all comment
									// records of the file, keyed by ObjectID. The old entry is
									// fetched first only to report whether the ID is new or
									// reused; the indexer then adds or replaces, so reuse never
									// throws.
									var emfPlus_CommentHandle_OldValue = _curMetadata.CommentHandles.ContainsKey(emfPlus_Object.ObjectID) ? _curMetadata.CommentHandles[emfPlus_Object.ObjectID] : null;
									_curMetadata.CommentHandles[emfPlus_Object.ObjectID] = new Tuple<string, string>("Pen:" +
										" PenUnit=" + emfPlus_Pen.PenUnit.ToString() + "," +
										" PenWidth=" + emfPlus_Pen.PenWidth.ToString(), "");
									if (emfPlus_CommentHandle_OldValue == null) log.Append("  New CommentHandle: " + emfPlus_Object.ObjectID.ToString() + "\r\n");
									else log.Append("  Reused CommentHandle: " + emfPlus_Object.ObjectID.ToString() + " previously '" + emfPlus_CommentHandle_OldValue.Item1 + "'\r\n");
								}
								else if (emfPlus_ObjectType == EmfPlusObjectType.ObjectTypeBrush)
								{
									var emfPlus_Brush = emfPlus_Object.Brush;

									BrushType emfPlus_BrushType = (BrushType)emfPlus_Brush.Type;
									log.Append("  BrushType: " + emfPlus_BrushType.ToString() + "\r\n");

									// Only solid brushes log a colour; other brush types log just
									// their type.
									if (emfPlus_BrushType == BrushType.BrushTypeSolidColor)
										log.Append("  Color: " + ColorItoString(emfPlus_Brush.SolidBrushColor) + "\r\n");

									var emfPlus_CommentHandle_OldValue = _curMetadata.CommentHandles.ContainsKey(emfPlus_Object.ObjectID) ? _curMetadata.CommentHandles[emfPlus_Object.ObjectID] : null;
									_curMetadata.CommentHandles[emfPlus_Object.ObjectID] = new Tuple<string, string>("Brush:" +
										" Type=" + emfPlus_Brush.Type.ToString(), "");
									if (emfPlus_CommentHandle_OldValue == null) log.Append("  New CommentHandle: " + emfPlus_Object.ObjectID.ToString() + "\r\n");
									else log.Append("  Reused CommentHandle: " + emfPlus_Object.ObjectID.ToString() + " previously '" + emfPlus_CommentHandle_OldValue.Item1 + "'\r\n");
								}
								else if (emfPlus_ObjectType == EmfPlusObjectType.ObjectTypeFont)
								{
									var emfPlus_Font = emfPlus_Object.Font;
									UnitType emfPlus_Unit = (UnitType)emfPlus_Font.SizeUnit;
									FontStyle emfPlus_Style = (FontStyle)emfPlus_Font.StyleFlags;
									// The family name is turned into a string as stored, without
									// trimming.
									log.Append("  FamilyName: " + new string(emfPlus_Font.FamilyName) + "\r\n");
									log.Append("  EmSize: " + emfPlus_Font.EmSize.ToString() + "\r\n");
									log.Append("  UnitType: " + emfPlus_Unit.ToString() + "\r\n");
									log.Append("  FontStyle: " + FontStyleItoString(emfPlus_Style) + "\r\n");

									var emfPlus_CommentHandle_OldValue = _curMetadata.CommentHandles.ContainsKey(emfPlus_Object.ObjectID) ? _curMetadata.CommentHandles[emfPlus_Object.ObjectID] : null;
									_curMetadata.CommentHandles[emfPlus_Object.ObjectID] = new Tuple<string, string>("Font:" +
										" FamilyName=" + new string(emfPlus_Font.FamilyName) + "," +
										" EmSize=" + emfPlus_Font.EmSize.ToString(), "");
									if (emfPlus_CommentHandle_OldValue == null) log.Append("  New CommentHandle: " + emfPlus_Object.ObjectID.ToString() + "\r\n");
									else log.Append("  Reused CommentHandle: " + emfPlus_Object.ObjectID.ToString() + " previously '" + emfPlus_CommentHandle_OldValue.Item1 + "'\r\n");
								}
								else if (emfPlus_ObjectType == EmfPlusObjectType.ObjectTypeStringFormat)
								{
									var emfPlus_SFormat = emfPlus_Object.StringFormat;
									// Both alignment fields are cast to
									// System.Drawing.StringAlignment. The resulting text is what a
									// DrawString line shows when its FormatID resolves to this
									// object.
									StringAlignment emfPlus_Align = (StringAlignment)emfPlus_SFormat.StringAlignment;
									StringAlignment emfPlus_LineAlign = (StringAlignment)emfPlus_SFormat.LineAlign;
									log.Append("  TabStopCount: " + emfPlus_SFormat.TabStopCount.ToString() + "\r\n");
									log.Append("  RangeCount: " + emfPlus_SFormat.RangeCount.ToString() + "\r\n");
									log.Append("  StringAlignment: " + emfPlus_Align.ToString() + "\r\n");
									log.Append("  LineAlign: " + emfPlus_LineAlign.ToString() + "\r\n");

									var emfPlus_CommentHandle_OldValue = _curMetadata.CommentHandles.ContainsKey(emfPlus_Object.ObjectID) ? _curMetadata.CommentHandles[emfPlus_Object.ObjectID] : null;
									_curMetadata.CommentHandles[emfPlus_Object.ObjectID] = new Tuple<string, string>("StringFormat:" +
										" StringAlignment=" + emfPlus_Align.ToString() + "," +
										" LineAlign=" + emfPlus_LineAlign.ToString(), "");
									if (emfPlus_CommentHandle_OldValue == null) log.Append("  New CommentHandle: " + emfPlus_Object.ObjectID.ToString() + "\r\n");
									else log.Append("  Reused CommentHandle: " + emfPlus_Object.ObjectID.ToString() + " previously '" + emfPlus_CommentHandle_OldValue.Item1 + "'\r\n");
								}
								else
								{
									log.Append("  UNKNOWN EmfPlusObjectType\r\n");
								}

								// Moves past this object record; the same advance by RecordSize
								// closes every drawing branch below.
								emfPlusIdx += (int)emfPlus_Object.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusDrawRects)
							{
								var emfPlus_DrawRects = recordObj.EmfPlusDrawRects(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_DrawRects.RecordSize.ToString() + ", DataSize=" + emfPlus_DrawRects.DataSize.ToString() + "\r\n");
								log.Append("  Count: " + emfPlus_DrawRects.Count.ToString() + "\r\n");
								// Each rectangle is read in the form selected by the record's
								// compressed flag: 16-bit emfRECTS or float emfRECTF.
								for (int rr = 0; rr < emfPlus_DrawRects.Count; rr++)
								{
									if (emfPlus_DrawRects.ObjectIsCompressed)
									{
										emfRECTS emfPlus_Rect = emfPlus_DrawRects.GetRectS(rr);
										log.Append("  Rectangle: " + RectStoString(emfPlus_Rect) + "\r\n");
									}
									else
									{
										emfRECTF emfPlus_Rect = emfPlus_DrawRects.GetRectF(rr);
										log.Append("  Rectangle: " + RectFtoString(emfPlus_Rect) + "\r\n");
									}
								}

								emfPlusIdx += (int)emfPlus_DrawRects.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusFillRects)
							{
								var emfPlus_FillRects = recordObj.EmfPlusFillRects(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_FillRects.RecordSize.ToString() + ", DataSize=" + emfPlus_FillRects.DataSize.ToString() + "\r\n");

								// With the RGB flag set, BrushIDOrColor is printed as a packed
								// colour; otherwise the field is not logged.
								if (emfPlus_FillRects.ObjectIsRgb) log.Append("  Color: " + RgbValItoString(emfPlus_FillRects.BrushIDOrColor) + "\r\n");

								log.Append("  Count: " + emfPlus_FillRects.Count.ToString() + "\r\n");
								for (int rr = 0; rr < emfPlus_FillRects.Count; rr++)
								{
									if (emfPlus_FillRects.ObjectIsCompressed)
									{
										emfRECTS emfPlus_Rect = emfPlus_FillRects.GetRectS(rr);
										log.Append("  Rectangle: " + RectStoString(emfPlus_Rect) + "\r\n");
									}
									else
									{
										emfRECTF emfPlus_Rect = emfPlus_FillRects.GetRectF(rr);
										log.Append("  Rectangle: " + RectFtoString(emfPlus_Rect) + "\r\n");
									}
								}

								emfPlusIdx += (int)emfPlus_FillRects.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusDrawLines)
							{
								var emfPlus_DrawLines = recordObj.EmfPlusDrawLines(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_DrawLines.RecordSize.ToString() + ", DataSize=" + emfPlus_DrawLines.DataSize.ToString() + "\r\n");
								log.Append("  IsClosed: " + emfPlus_DrawLines.ObjectIsClosed.ToString() + "\r\n");

								log.Append("  Count:    " + emfPlus_DrawLines.Count.ToString() + "\r\n");
								for (int rr = 0; rr < emfPlus_DrawLines.Count; rr++)
								{
									// The relative flag is tested first, so a record with both
									// flags set reads its points through GetPointR. Both 16-bit
									// forms print through PointStoString, and only the
									// uncompressed form is read as floats.
									if (emfPlus_DrawLines.ObjectIsRelative)
									{
										tagPOINTS emfPlus_Point = emfPlus_DrawLines.GetPointR(rr);
										log.Append("  Point" + rr.ToString() + ": " + PointStoString(emfPlus_Point) + "\r\n");
									}
									else if (emfPlus_DrawLines.ObjectIsCompressed)
									{
										tagPOINTS emfPlus_Point = emfPlus_DrawLines.GetPointS(rr);
										log.Append("  Point" + rr.ToString() + ": " + PointStoString(emfPlus_Point) + "\r\n");
									}
									else
									{
										emfPOINTF emfPlus_PointF = emfPlus_DrawLines.GetPointF(rr);
										log.Append("  Point" + rr.ToString() + ": " + PointFtoString(emfPlus_PointF) + "\r\n");
									}
								}

								emfPlusIdx += (int)emfPlus_DrawLines.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusFillPolygon)
							{
								var emfPlus_FillPolygon = recordObj.EmfPlusFillPolygon(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_FillPolygon.RecordSize.ToString() + ", DataSize=" + emfPlus_FillPolygon.DataSize.ToString() + "\r\n");

								if (emfPlus_FillPolygon.ObjectIsRgb) log.Append("  Color: " + RgbValItoString(emfPlus_FillPolygon.BrushIDOrColor) + "\r\n");

								log.Append("  Count: " + emfPlus_FillPolygon.Count.ToString() + "\r\n");
								for (int rr = 0; rr < emfPlus_FillPolygon.Count; rr++)
								{
									if (emfPlus_FillPolygon.ObjectIsRelative)
									{
										tagPOINTS emfPlus_Point = emfPlus_FillPolygon.GetPointR(rr);
										log.Append("  Point" + rr.ToString() + ": " + PointStoString(emfPlus_Point) + "\r\n");
									}
									else if (emfPlus_FillPolygon.ObjectIsCompressed)
									{
										tagPOINTS emfPlus_Point = emfPlus_FillPolygon.GetPointS(rr);
										log.Append("  Point" + rr.ToString() + ": " + PointStoString(emfPlus_Point) + "\r\n");
									}
									else
									{
										emfPOINTF emfPlus_PointF = emfPlus_FillPolygon.GetPointF(rr);
										log.Append("  Point" + rr.ToString() + ": " + PointFtoString(emfPlus_PointF) + "\r\n");
									}
								}

								emfPlusIdx += (int)emfPlus_FillPolygon.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusDrawEllipse)
							{
								// Ellipse records hold a single bounding rectangle, read in the
								// form the compressed flag selects.
								var emfPlus_DrawEllipse = recordObj.EmfPlusDrawEllipse(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_DrawEllipse.RecordSize.ToString() + ", DataSize=" + emfPlus_DrawEllipse.DataSize.ToString() + "\r\n");
								if (emfPlus_DrawEllipse.ObjectIsCompressed)
								{
									emfRECTS emfPlus_Rect = emfPlus_DrawEllipse.GetRectS();
									log.Append("  Rectangle: " + RectStoString(emfPlus_Rect) + "\r\n");
								}
								else
								{
									emfRECTF emfPlus_Rect = emfPlus_DrawEllipse.GetRectF();
									log.Append("  Rectangle: " + RectFtoString(emfPlus_Rect) + "\r\n");
								}

								emfPlusIdx += (int)emfPlus_DrawEllipse.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusFillEllipse)
							{
								var emfPlus_FillEllipse = recordObj.EmfPlusFillEllipse(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_FillEllipse.RecordSize.ToString() + ", DataSize=" + emfPlus_FillEllipse.DataSize.ToString() + "\r\n");
								if (emfPlus_FillEllipse.ObjectIsCompressed)
								{
									emfRECTS emfPlus_Rect = emfPlus_FillEllipse.GetRectS();
									log.Append("  Rectangle: " + RectStoString(emfPlus_Rect) + "\r\n");
								}
								else
								{
									emfRECTF emfPlus_Rect = emfPlus_FillEllipse.GetRectF();
									log.Append("  Rectangle: " + RectFtoString(emfPlus_Rect) + "\r\n");
								}

								emfPlusIdx += (int)emfPlus_FillEllipse.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusDrawString)
							{
								var emfPlus_DrawString = recordObj.EmfPlusDrawString(emfPlusIdx);

								log.Append("  Size: RecordSize=" + emfPlus_DrawString.RecordSize.ToString() + ", DataSize=" + emfPlus_DrawString.DataSize.ToString() + "\r\n");

								log.Append("  Format: ");
								if (emfPlus_DrawString.ObjectIsRgb) log.Append(" Color=" + RgbValItoString(emfPlus_DrawString.BrushIDOrColor) + ", ");
								log.Append("FormatID='" + emfPlus_DrawString.FormatID.ToString() + "'");
								// FormatID is looked up among the EMF+ objects recorded so far. It
								// resolves only when the matching object record came earlier in
								// the file; otherwise NOT RESOLVABLE is logged.
								if (_curMetadata.CommentHandles.ContainsKey(emfPlus_DrawString.FormatID)) log.Append(" (" + _curMetadata.CommentHandles[emfPlus_DrawString.FormatID].Item1 + ")");
								else log.Append(" (NOT RESOLVABLE)");
								log.Append("\r\n");

								log.Append("  String: CharsN=" + emfPlus_DrawString.Length.ToString() + ", ");
								// Line breaks become ¶ so the text stays on a single log line.
								log.Append("Text='" + new string(emfPlus_DrawString.StringData).Replace("\r\n", "¶") + "'\r\n");

								log.Append("  Rectangle: " + RectFtoString(emfPlus_DrawString.LayoutRect) + "'\r\n");

								// Writes into data, the array that is returned and copied, setting
								// the inline colour's alpha byte to 255. For example, 0x00FF0000
								// becomes 0xFFFF0000, so a fully transparent red draws opaque in
								// the copy. The +0x04 turns a comment-data position into a body
								// position, because comment bytes start after the 4-byte size
								// field. CommentData is a separate array, so the values parsed
								// above are unaffected.
								if (emfPlus_DrawString.ObjectIsRgb) BitConverterWithLimitCheck.SetBytesFromUInt32(data, emfPlusIdx + 0x04 + emfPlusDrawString.Index_BrushIDOrColor, (uint)Color.FromArgb(255, Color.FromArgb((int)emfPlus_DrawString.BrushIDOrColor)).ToArgb());

								emfPlusIdx += (int)emfPlus_DrawString.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusEndOfFile)
							{
								// Only sizes are logged; the walk still steps past it by
								// RecordSize, so any bytes after it are read as further records.
								var emfPlus_EndOfFile = recordObj.EmfPlusEndOfFile(emfPlusIdx);
								log.Append("  Size: RecordSize=" + emfPlus_EndOfFile.RecordSize.ToString() + ", DataSize=" + emfPlus_EndOfFile.DataSize.ToString() + "\r\n");

								emfPlusIdx += (int)emfPlus_EndOfFile.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusTranslateWorldTransform)
							{
								// Translation offsets and scale factors are logged as read, with
								// no matrix built.
								var emfPlus_Transform = recordObj.EmfPlusTranslateWorldTransform(emfPlusIdx);
								log.Append("  Size: RecordSize=" + emfPlus_Transform.RecordSize.ToString() + ", DataSize=" + emfPlus_Transform.DataSize.ToString() + "\r\n");
								log.Append("  Transform: Dx=" + emfPlus_Transform.Dx.ToString() + ", Dy=" + emfPlus_Transform.Dy.ToString() + "\r\n");

								emfPlusIdx += (int)emfPlus_Transform.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusScaleWorldTransform)
							{
								var emfPlus_Transform = recordObj.EmfPlusScaleWorldTransform(emfPlusIdx);
								log.Append("  Size: RecordSize=" + emfPlus_Transform.RecordSize.ToString() + ", DataSize=" + emfPlus_Transform.DataSize.ToString() + "\r\n");
								log.Append("  Transform: Sx=" + emfPlus_Transform.Sx.ToString() + ", Sy=" + emfPlus_Transform.Sy.ToString() + "\r\n");

								emfPlusIdx += (int)emfPlus_Transform.RecordSize;
							}
							else if (emfPlusCommentTypeName == RecordType.EmfPlusSetClipRect)
							{
								var emfPlus_ClipRect = recordObj.EmfPlusSetClipRect(emfPlusIdx);
								log.Append("  Size: RecordSize=" + emfPlus_ClipRect.RecordSize.ToString() + ", DataSize=" + emfPlus_ClipRect.DataSize.ToString() + "\r\n");
								log.Append("  Clip: " + RectFtoString(emfPlus_ClipRect.ClipRect) + "\r\n");

								emfPlusIdx += (int)emfPlus_ClipRect.RecordSize;
							}
							else
							{
								// The type is in the recognised range but has no branch, so the
								// remaining comment bytes are skipped.
								emfPlusIdx = (int)recordObj.DataSize;
							}
						}
						else
						{
							// Shows the raw type in hex and the sizes from the preview accessors;
							// the walk then stops, because the record's layout is unknown.
							log.Append("● " + emfPlusRecordCount.ToString("D2") + " EmfPlusCommentType: " + recordObj.EmfPlusPreviewType(emfPlusIdx).ToString("X") + "\r\n");
							log.Append("  Size: RecordSize=" + recordObj.EmfPlusPreviewRecordSize(emfPlusIdx)
									+ ", DataSize=" + recordObj.EmfPlusPreviewDataSize(emfPlusIdx) + "\r\n");
							emfPlusIdx = (int)recordObj.DataSize;
						}
						// Catches a RecordSize of 0, or one so large that its int cast is
						// negative: if the position did not move forward, the walk ends instead of
						// looping forever. For example, RecordSize 0 at position 12 leaves 12,
						// which is then set to DataSize.
						if (emfPlusIdx <= emfPlusStartIdx) emfPlusIdx = (int)recordObj.DataSize;
						// Numbers the EMF+ records within this comment for the log only, printed
						// with two digits.
						emfPlusRecordCount++;
					}
				}
				else if (recordObj.CommentIdentifierIsEmfSpool)
					log.Append("► SpoolCommentIdentifier=" + recordObj.CommentTypeName + "\r\n");
				else if (recordObj.CommentIdentifierIsEmfPublic)
					log.Append("► PublicCommentIdentifier=" + recordObj.CommentTypeName + "\r\n");

				if (suppress)
				{
					data = null;
					log.Append("~~~ SUPPRESSED ~~~\r\n");
				}
			}
			else if (recordType == EmfPlusRecordType.EmfBitBlt)
			{
				// Bracketed names mark types that are logged by their header line only, without
				// decoding the body.
				log.Append("■ " + recordCount.ToString("D3") + "-[EmfBitBlt]: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfExtCreateFontIndirect)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfExtCreateFontIndirect: At=" + filePos.ToString() + "/TotalLength=" + length.ToString() + "Bytes/DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var recordObj = new emrEXTCREATEFONTINDIRECTW();
				recordObj.IhFont = BitConverterWithLimitCheck.ToUInt32(data, 0);
				// The body after the 4-byte handle index is the font structure, and its length
				// decides which layout is read.
				recordObj.ElwSize = (uint)(data.Length - 4);

				// Up to 320 bytes is read as a plain LOGFONT at body offset 4. Anything longer is
				// read as the wider form, adding a 64-byte UTF-16 full name at 0x60 (4 + 92, right
				// after the 92-byte LOGFONT), which decodes to 32 characters.
				if (recordObj.ElwSize <= 320)
				{
					var recordObj_logFont = BitConverterWithLimitCheck.MsbByteArrayToLogFont(data, 4);
					recordObj.LogFontRef = recordObj_logFont;
					log.Append("  Log font: " + LogFontItoString(recordObj_logFont, true) + "'\r\n");
				}
				else
				{
					var recordObj_logFontW = new tagLOGFONTW();
					recordObj_logFontW.LogFont = BitConverterWithLimitCheck.MsbByteArrayToLogFont(data, 4);
					recordObj_logFontW.Fullname = System.Text.Encoding.Unicode.GetString(data, 0x60, 64).ToCharArray();
					recordObj.LogFontRef = recordObj_logFontW.LogFont;
					log.Append("  Log font: " + LogFontItoString(recordObj_logFontW.LogFont, true) + "\r\n");
				}

				// Spaces and NUL padding are trimmed, so the table text ends at the face name.
				var fontName = (new string(recordObj.LogFontRef.Facename)).Trim(new char[] { ' ', '\0' });
				// Same add-or-replace rule as for brushes. Item2 uses the single-line
				// LogFontItoString form.
				if (!_curMetadata.NativeHandles.ContainsKey(recordObj.IhFont)) _curMetadata.NativeHandles.Add(recordObj.IhFont, new Tuple<string, string>("LogFont: Name=" + fontName + "/Height=" + recordObj.LogFontRef.Height.ToString(), LogFontItoString(recordObj.LogFontRef, false)));
				else
				{
					log.Append("  WARNING: Handle already used/overridden!\r\n");
					_curMetadata.NativeHandles[recordObj.IhFont] = new Tuple<string, string>("LogFont: Name=" + fontName + "/Height=" + recordObj.LogFontRef.Height.ToString(), LogFontItoString(recordObj.LogFontRef, false));
				}
			}
			else if (recordType == EmfPlusRecordType.EmfExtTextOutW)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfExtTextOutW: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var recordObj = new emrEXTTEXTOUTW();
				// Body layout: Bounds at 0, graphics mode at 0x10, and two float scales at 0x14
				// and 0x18. An EMRTEXT follows from 0x1C: reference point, character count at
				// 0x24, string offset at 0x28, options at 0x2C, clip rectangle at 0x30 and spacing
				// offset at 0x40. The fixed part ends at body offset 0x44.
				recordObj.Bounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0);
				recordObj.GraphicsMode = BitConverterWithLimitCheck.ToUInt32(data, 0x10);
				recordObj.ExScale = BitConverterWithLimitCheck.ToSingle(data, 0x14);
				recordObj.EyScale = BitConverterWithLimitCheck.ToSingle(data, 0x18);
				recordObj.Text.Reference = BitConverterWithLimitCheck.MsbByteArrayToPOINTL(data, 0x1C);
				recordObj.Text.CharsN = BitConverterWithLimitCheck.ToUInt32(data, 0x24);
				recordObj.Text.StringOff = BitConverterWithLimitCheck.ToUInt32(data, 0x28);
				recordObj.Text.Options = BitConverterWithLimitCheck.ToUInt32(data, 0x2C);
				recordObj.Text.ClipBounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0x30);
				recordObj.Text.DxOff = BitConverterWithLimitCheck.ToUInt32(data, 0x40);

				// Bytes between the end of the fixed part and the string are kept as UnusedChars.
				// StringOff is record-relative, so the gap is StringOff − 0x44 − 8: StringOff 0x54
				// gives (0x54 − 0x44 − 8) / 2 = 4 chars. Any StringOff below 0x4C gives 0, which
				// also keeps the unsigned subtraction from wrapping.
				uint unusedN = (recordObj.Text.StringOff >= (0x40 + 4) + RECORD_HEADER_BYTES) ? AvailableUnits(data, 0x40 + 4, 2, (recordObj.Text.StringOff - (0x40 + 4) - RECORD_HEADER_BYTES) / 2) : 0;
				recordObj.Text.UnusedChars = new char[unusedN];
				for (int ii = 0; ii < unusedN; ii++) { recordObj.Text.UnusedChars[ii] = BitConverter.ToChar(data, (0x40 + 4) + (ii * 2)); }

				// The string starts at StringOff − 8 in the body, computed as long so it can go
				// negative without wrapping. CharsN is capped to the UTF-16 units that fit, and an
				// offset below 8 or past the end gives 0 chars. For example, StringOff 0x4C with
				// CharsN 5 reads body bytes 0x44 to 0x4D.
				uint charsN = AvailableUnits(data, (long)recordObj.Text.StringOff - RECORD_HEADER_BYTES, 2, recordObj.Text.CharsN);
				recordObj.Text.Chars = new char[charsN];
				for (int ii = 0; ii < charsN; ii++) { recordObj.Text.Chars[ii] = BitConverter.ToChar(data, (int)recordObj.Text.StringOff - RECORD_HEADER_BYTES + (ii * 2)); }
				
				GraphicsMode mObj = (GraphicsMode)recordObj.GraphicsMode;
				
				log.Append("  Bounds: " + RectLtoString(recordObj.Bounds) + "\r\n");
				log.Append("  GraphicsMode: " + mObj.ToString() + "\r\n");
				log.Append("  Scale: Ex=" + recordObj.ExScale + ", Ey=" + recordObj.EyScale + "\r\n");
				log.Append("  Reference: " + PointLtoString(recordObj.Text.Reference) + "\r\n");
				log.Append("  ClipBounds: " + RectLtoString(recordObj.Text.ClipBounds) + "\r\n");
				log.Append("  Text: '" + new string(recordObj.Text.Chars) + "'\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfPolyBezier16)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfPolyBezier16: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var recordObj = new emrPOLYBEZIER16();
				recordObj.Bounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0);
				// Points start at 0x14, each as two 16-bit coordinates, so point i sits at 0x14 +
				// 4i: point 2 is at 0x1C.
				recordObj.Count = BitConverterWithLimitCheck.ToUInt16(data, 0x10);

				recordObj.Points = new tagPOINTS[recordObj.Count];
				for (int ii = 0; ii < recordObj.Count; ii++)
				{
					recordObj.Points[ii] = BitConverterWithLimitCheck.MsbByteArrayToPOINTS(data, 0x14 + (ii * 4));
				}

				log.Append("  Bounds: " + RectLtoString(recordObj.Bounds) + "\r\n");
				log.Append("  Count:  " + recordObj.Count + "\r\n");
				for (int ii = 0; ii < recordObj.Count; ii++)
				{
					log.Append("  Point" + ii + ": " + PointStoString(recordObj.Points[ii]) + "\r\n");
				}
			}
			else if (recordType == EmfPlusRecordType.EmfPolygon16)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfPolygon16: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				// Same layout as EmfPolyBezier16: count at 0x10, 4-byte points from 0x14.
				var recordObj = new emrPOLYGON16();
				recordObj.Bounds = BitConverterWithLimitCheck.MsbByteArrayToRECTL(data, 0);
				recordObj.Count = BitConverterWithLimitCheck.ToUInt16(data, 0x10);

				recordObj.Points = new tagPOINTS[recordObj.Count];
				for (int ii = 0; ii < recordObj.Count; ii++)
				{
					recordObj.Points[ii] = BitConverterWithLimitCheck.MsbByteArrayToPOINTS(data, 0x14 + (ii * 4));
				}

				log.Append("  Bounds: " + RectLtoString(recordObj.Bounds) + "\r\n");
				log.Append("  Count:  " + recordObj.Count + "\r\n");
				for (int ii = 0; ii < recordObj.Count; ii++)
				{
					log.Append("  Point" + ii + ": " + PointStoString(recordObj.Points[ii]) + "\r\n");
				}
			}
			else if (recordType == EmfPlusRecordType.EmfExtCreatePen)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-EmfExtCreatePen: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");

				var recordObj = new emrEXTCREATEPEN();
				// Body: the pen handle index at 0, DIB offsets and sizes at 0x04 to 0x10, then a
				// LOGPENEX from 0x14 with style, width, brush style, colour, hatch, and the style
				// entry count at 0x28. The style entries and DIB data are not read.
				recordObj.IhPen = BitConverterWithLimitCheck.ToUInt32(data, 0);
				recordObj.DibHeaderOff = BitConverterWithLimitCheck.ToUInt32(data, 0x04);
				recordObj.DibHeaderSize = BitConverterWithLimitCheck.ToUInt32(data, 0x08);
				recordObj.DibBitsOff = BitConverterWithLimitCheck.ToUInt32(data, 0x0C);
				recordObj.DibBitsSize = BitConverterWithLimitCheck.ToUInt32(data, 0x10);
				recordObj.LogPen = new tagLOGPENEX();
				recordObj.LogPen.Style = BitConverterWithLimitCheck.ToUInt32(data, 0x14);
				recordObj.LogPen.Width = BitConverterWithLimitCheck.ToUInt32(data, 0x18);
				recordObj.LogPen.BrushStyle = BitConverterWithLimitCheck.ToUInt32(data, 0x1C);
				recordObj.LogPen.ColorRef = BitConverterWithLimitCheck.MsbByteArrayToCOLOR(data, 0x20);
				recordObj.LogPen.Hatch = BitConverterWithLimitCheck.ToUInt32(data, 0x24);
				recordObj.LogPen.StyleEntriesN = BitConverterWithLimitCheck.ToUInt32(data, 0x28);

				var penStyle = (PenStyle)recordObj.LogPen.Style;
				// The summary prints the style as a raw enum name, while the detail text decodes
				// it through PenStyleItoString.
				if (!_curMetadata.NativeHandles.ContainsKey(recordObj.IhPen)) _curMetadata.NativeHandles.Add(recordObj.IhPen, new Tuple<string, string>("LogPen: Style=" + penStyle.ToString() + ", Color=" + ColorItoString(recordObj.LogPen.ColorRef), LogPenItoString(recordObj.LogPen)));
				else
				{
					log.Append("  WARNING: Handle already used/overridden!\r\n");
					_curMetadata.NativeHandles[recordObj.IhPen] = new Tuple<string, string>("LogPen: Style=" + penStyle.ToString() + ", Color=" + ColorItoString(recordObj.LogPen.ColorRef), LogPenItoString(recordObj.LogPen));
				}
			}
			else if (recordType == EmfPlusRecordType.EmfSetIcmMode)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-[EmfSetIcmMode]: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");
			}
			else if (recordType == EmfPlusRecordType.EmfCreateColorSpaceW)
			{
				log.Append("■ " + recordCount.ToString("D3") + "-[EmfMax]: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");
			}
			else
			{
				// Fallback for types without a branch. The "X" format prints the enum's value in
				// hex padded to its underlying int width, followed by the unpadded unsigned hex,
				// so 0x46 gives 00000046/46.
				log.Append("■ " + recordCount.ToString("D3") + "-[" + recordType.ToString("X") + "/" + ((uint)recordType).ToString("X") + "]: At=" + filePos.ToString() + ", TotalLength=" + length.ToString() + "Bytes, DataLength=" + data.Length.ToString() + "Bytes\r\n");
			}

			// Returns the body array it received, including any in-place edits; the caller writes
			// it after the original header.
			return data;
		}

		/// <summary>
		/// Reads the record body, capped at the bytes left in the stream, so a truncated last
		/// record yields a short array instead of reading past the end. Length 40 with 20 bytes
		/// left gives 20; a length below the 8-byte header gives an empty array.
		/// </summary>
		private static byte[] ReadRecordData(BinaryReader reader, int recordLength)
		{
			long remaining = reader.BaseStream.Length - reader.BaseStream.Position;
			// The subtraction is done in long, so a size near int.MinValue cannot wrap. The result
			// fits in an int because it is at most recordLength − 8.
			return reader.ReadBytes((int)Math.Max(0, Math.Min((long)recordLength - RECORD_HEADER_BYTES, remaining)));
		}

		/// <summary>
		/// Returns how many whole units of unitSize fit between offset and the end of data, capped
		/// at requested; offsets outside data give 0. With 30 bytes, offset 8 and unit 4, 22 / 4 =
		/// 5 fit, so requesting 10 yields 5 and requesting 3 yields 3. Callers use it to bound
		/// loops that index data directly.
		/// </summary>
		private static uint AvailableUnits(byte[] data, long offset, int unitSize, uint requested)
		{
			long available = (offset >= 0 && offset < data.Length) ? (data.Length - offset) / unitSize : 0;
			return (uint)Math.Min((long)requested, available);
		}

		/// <summary>
		/// Each point helper prints X and Y the same way, whatever the coordinate type.
		/// </summary>
		private static string PointStoString(tagPOINTS p) { return "X=" + p.X.ToString() + ", Y=" + p.Y.ToString(); }
		private static string PointLtoString(tagPOINTL p) { return "X=" + p.X.ToString() + ", Y=" + p.Y.ToString(); }
		private static string PointFtoString(emfPOINTF p) { return "X=" + p.X.ToString() + ", Y=" + p.Y.ToString(); }
		private static string SizeLtoString(tagSIZEL s) { return "Wdt=" + s.Width.ToString() + ", Hgh=" + s.Height.ToString(); }
		/// <summary>
		/// RectS and RectF print origin and size, while RectL prints the four edges, matching how
		/// each structure stores its values.
		/// </summary>
		private static string RectStoString(emfRECTS r) { return "X=" + r.X.ToString() + ", Y=" + r.Y.ToString() + ", Wdt=" + r.Width.ToString() + ", Hgt=" + r.Height.ToString(); }
		private static string RectLtoString(tagRECTL r) { return "Lft=" + r.Left.ToString() + ", Top=" + r.Top.ToString() + ", Rgt=" + r.Right.ToString() + ", Btm=" + r.Bottom.ToString(); }
		private static string RectFtoString(emfRECTF r) { return "X=" + r.X.ToString() + ", Y=" + r.Y.ToString() + ", Wdt=" + r.Width.ToString() + ", Hgt=" + r.Height.ToString(); }
		private static string ScaledRectLtoString(tagRECTL r, PointF resolution) { return "Lft=" + (r.Left / 96).ToString() + ", Top=" + (r.Top / 96).ToString() + ", Rgt=" + (r.Right / 96).ToString() + ", Btm=" + (r.Bottom / 96).ToString(); }
		private static string XForMtoString(tagXFORM m) { return "M11=" + m.M11.ToString() + ", M12=" + m.M12.ToString() + ", M21=" + m.M21.ToString() + ", M22=" + m.M22.ToString() + ", Dx=" + m.Dx.ToString() + ", Dy=" + m.Dy.ToString(); }
		/// <summary>
		/// The reserved byte is shown in brackets, then red, green and blue as two hex digits each:
		/// Reserved 0, Red 255, Green 128 and Blue 0 give #[00]FF8000.
		/// </summary>
		private static string ColorItoString(tagCOLOR c) { return String.Format("#[{0:X2}]{1:X2}{2:X2}{3:X2}", c.Reserved, c.Red, c.Green, c.Blue); }
		private static string LogPalEntryItoString(tagLOGPALENTRY c) { return String.Format("#[{0:X2}]{1:X2}{2:X2}{3:X2}", c.Reserved, c.Red, c.Green, c.Blue); }
		/// <summary>
		/// Splits a packed value into bytes, with the top byte in brackets followed by the next
		/// three; dividing the masked values shifts them down. 0xFF102030 gives #[FF]102030.
		/// </summary>
		private static string RgbValItoString(uint rgb) { return String.Format("#[{0:X2}]{1:X2}{2:X2}{3:X2}", (rgb & 0xFF000000) / 0x1000000, (rgb & 0xFF0000) / 0x10000, (rgb & 0xFF00) / 0x100, (rgb & 0xFF)); }
		/// <summary>
		/// Single-line detail text for the handle table. Style is decoded through
		/// PenStyleItoString, and the other fields print as raw numbers.
		/// </summary>
		private static string LogPenItoString(tagLOGPENEX lp)
		{
			var penStyle = (PenStyle)lp.Style;
			return
				"Style=" + PenStyleItoString(penStyle) +
				", Width=" + lp.Width.ToString() +
				", BrushStyle=" + lp.BrushStyle.ToString() +
				", Color=" + ColorItoString(lp.ColorRef) +
				", Hatch=" + lp.Hatch.ToString() +
				", StyleEntriesN=" + lp.StyleEntriesN.ToString();
		}
		/// <summary>
		/// Style and hatch are printed as enum names and the colour through ColorItoString.
		/// </summary>
		private static string LogBrushItoString(tagLOGBRUSH lb)
		{
			var brushStyle = (BrushStyle)lb.Style;
			var hatchStyle = (HatchStyle)lb.Hatch;
			return
				"Style=" + brushStyle.ToString() +
				", Color=" + ColorItoString(lb.ColorRef) +
				", Hatch=" + hatchStyle.ToString();
		}
		/// <summary>
		/// With withLinebreaks true, a new line indented by two spaces starts after every second or
		/// third field, matching the record log. With false, everything stays on one line for the
		/// handle table. The face name is trimmed of spaces and NULs.
		/// </summary>
		private static string LogFontItoString(tagLOGFONT lf, bool withLinebreaks)
		{
			var fontName = (new string(lf.Facename)).Trim(new char[] { ' ', '\0' });
			return "Height=" + lf.Height.ToString() +
				", Width=" + lf.Width.ToString() +
				", Escapement=" + lf.Escapement.ToString() + "," +
					(withLinebreaks ? "\r\n  " : " ") +
				"Orientation=" + lf.Orientation.ToString() +
				", Weight=" + lf.Weight.ToString() +
				", Italic=" + lf.Italic.ToString() + "," +
					(withLinebreaks ? "\r\n  " : " ") +
				"Underline=" + lf.Underline.ToString() +
				", StrikeOut=" + lf.StrikeOut.ToString() + "," +
					(withLinebreaks ? "\r\n  " : " ") +
				"CharSet=" + lf.CharSet.ToString() +
				", OutPrecision=" + lf.OutPrecision.ToString() + "," +
					(withLinebreaks ? "\r\n  " : " ") +
				"ClipPrecision=" + lf.ClipPrecision.ToString() +
				", Quality=" + lf.Quality.ToString() + "," +
					(withLinebreaks ? "\r\n  " : " ") +
				"PitchAndFamily=" + lf.PitchAndFamily.ToString() +
				", Face-Name=" + fontName;
		}
		/// <summary>
		/// Joins the set styles with underscores in the fixed order Bold, Italic, Strikeout,
		/// Underline. Bold with Underline gives Bold_Underline, and no bits give Regular.
		/// </summary>
		private static string FontStyleItoString(FontStyle fs)
		{
			string s = "";
			if ((fs & FontStyle.Bold) != 0) s = "Bold";
			if ((fs & FontStyle.Italic) != 0) s = s + ((String.IsNullOrWhiteSpace(s) ? "" : "_") + "Italic");
			if ((fs & FontStyle.Strikeout) != 0) s = s + ((String.IsNullOrWhiteSpace(s) ? "" : "_") + "Strikeout");
			if ((fs & FontStyle.Underline) != 0) s = s + ((String.IsNullOrWhiteSpace(s) ? "" : "_") + "Underline");
			s += String.IsNullOrWhiteSpace(s) ? "Regular" : "";
			return s;
		}
		/// <summary>
		/// Builds four parts joined by double underscores: pen type, end cap, join and line style.
		/// Because s always holds GEOMETRIC or COSMETIC first, every later part gets the separator.
		/// </summary>
		private static string PenStyleItoString(PenStyle ps)
		{
			string s = "";

			if ((ps & PenStyle.PS_GEOMETRIC) != 0) s = "GEOMETRIC"; else s = "COSMETIC";

			// Square is tested before flat, and round is the fallback when neither bit is set.
			if ((ps & PenStyle.PS_ENDCAP_SQUARE) != 0) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "ENDCAP_SQUARE";
			else if ((ps & PenStyle.PS_ENDCAP_FLAT) != 0) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "ENDCAP_FLAT";
			else s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "ENDCAP_ROUND";

			// Bevel is tested before miter, and round is the fallback when neither bit is set.
			if ((ps & PenStyle.PS_JOIN_BEVEL) != 0) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "JOIN_BEVEL";
			else if ((ps & PenStyle.PS_JOIN_MITER) != 0) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "JOIN_MITER";
			else s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "JOIN_ROUND";

			// The line style is compared after masking with PS_STYLE_MASK, so type, cap and join
			// bits do not interfere, and a style with no match prints SOLID. A geometric pen with
			// flat caps, a miter join and a dash style prints
			// GEOMETRIC__ENDCAP_FLAT__JOIN_MITER__DASH.
			if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_DASH) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "DASH";
			else if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_DOT) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "DOT";
			else if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_DASHDOT) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "DASHDOT";
			else if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_DASHDOTDOT) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "DASHDOTDOT";
			else if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_NULL) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "NULL";
			else if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_INSIDEFRAME) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "INSIDEFRAME";
			else if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_USERSTYLE) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "USERSTYLE";
			else if ((ps & PenStyle.PS_STYLE_MASK) == PenStyle.PS_ALTERNATE) s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "ALTERNATE";
			else s = s + (String.IsNullOrWhiteSpace(s) ? "" : "__") + "SOLID";

			return s;
		}
	}
}
