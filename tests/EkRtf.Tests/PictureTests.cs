/*
 * Checks that FIMG writes a picture from a byte-array field and from a file-path variable as a
 * metafile group: EMF by default, or WMF with eoGraphicsWmfCompatible. It also checks that an
 * OnImageFormat handler can change the goal size. Run writes the same small PNG to a temp file and
 * into a one-row table, then executes a one-paragraph template. Pictures pulls each \pict group's
 * type, sizes and hex data out of the output. CheckEmf or CheckWmf then walks the metafile
 * records, and Pixel reads colours back from the embedded bitmap.
 */
using System;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace EkRtf.Tests
{
	// FIMG: pictures go through gdi32/gdiplus metafile calls, on Mono stubs/gdi/ekgdi.c
	public class PictureTests : IDisposable
	{
		/// <summary>
		/// W and H size the PNG and are also what the bounds, DIB and goal checks expect.
		/// </summary>
		const int W = 6, H = 4;
		static readonly Color Back = Color.FromArgb(0, 128, 0), Dot = Color.FromArgb(200, 10, 30);
		/// <summary>
		/// xUnit creates a new instance for each test, so each test gets its own directory, which
		/// Dispose deletes.
		/// </summary>
		readonly string dir = Path.Combine(Path.GetTempPath(), "ekpic" + Guid.NewGuid().ToString("N"));

		public PictureTests() { Directory.CreateDirectory(dir); }
		public void Dispose() { Directory.Delete(dir, true); }

		// a 6x4 PNG at 96 dpi, green with one red pixel at (3,1)
		static byte[] Png()
		{
			using (Bitmap b = new Bitmap(W, H, PixelFormat.Format32bppArgb))
			using (MemoryStream m = new MemoryStream())
			{
				// A fixed 96 dpi makes the goal predictable: 6 pixels is 6*1440/96 = 90 twips.
				b.SetResolution(96, 96);
				for (int y = 0; y < H; y++)
					for (int x = 0; x < W; x++)
						b.SetPixel(x, y, x == 3 && y == 1 ? Dot : Back);
				b.Save(m, ImageFormat.Png);
				return m.ToArray();
			}
		}

		string Run(string body, bool wmf, EkRtfReport.EkOnImageFormat handler = null)
		{
			// The file is rewritten on every run, and the fname variable points FIMG at it.
			string png = Path.Combine(dir, "pic.png");
			File.WriteAllBytes(png, Png());
			DataTable t = new DataTable();
			t.Columns.Add("Pic", typeof(byte[]));
			t.Rows.Add(new object[] { Png() });
			using (EkRtfReport.EkRtf r = new EkRtfReport.EkRtf(new System.ComponentModel.Container()))
			{
				r.InFile = Path.Combine(dir, "in.rtf");
				r.OutFile = Path.Combine(dir, "out.rtf");
				// The body sits inside one paragraph of a complete RTF document with a font and a
				// colour table.
				File.WriteAllText(r.InFile, @"{\rtf1\ansi{\fonttbl{\f0 Arial;}}{\colortbl;\red0\green0\blue0;}\pard " + body + @"\par}");
				r.ReportData.Add(t, "T");
				r.CreateVar("fname", png);
				r.eoGraphicsWmfCompatible = wmf;
				if (handler != null)
					r.OnImageFormat += handler;
				r.Execute();
				// LastErrMsg is the assert message, so a failed execute shows the report's own
				// error.
				Assert.True(r.ExecuteSuccessful, r.LastErrMsg);
				return File.ReadAllText(r.OutFile);
			}
		}

		static MatchCollection Pictures(string rtf)
		{
			// Only matches this exact control-word order followed by uppercase hex. Groups 1 to 6
			// are the type, picw, pich, picwgoal, pichgoal and the data.
			return Regex.Matches(rtf, @"\{\\pict\\(emfblip|wmetafile8)\\picw(\d+)\\pich(\d+)\\picwgoal(\d+)\\pichgoal(\d+) ([0-9A-F]*)\}");
		}

		static byte[] Hex(string s)
		{
			// Two hex digits per byte.
			return Enumerable.Range(0, s.Length / 2).Select(i => Convert.ToByte(s.Substring(i * 2, 2), 16)).ToArray();
		}

		// colour of pixel (x,y) of a 24-bit bottom-up DIB starting at d (BITMAPINFOHEADER)
		static Color Pixel(byte[] b, int d, int x, int y)
		{
			// Any layout other than a 40-byte header, the expected width and height, and 24 bits
			// per pixel fails before pixels are read.
			Assert.Equal(40, BitConverter.ToInt32(b, d));
			Assert.Equal(W, BitConverter.ToInt32(b, d + 4));
			Assert.Equal(H, BitConverter.ToInt32(b, d + 8));
			Assert.Equal(24, BitConverter.ToInt16(b, d + 14));
			// Rows are padded to 4 bytes, so for W = 6 a row is 18 bytes rounded up to 20. Pixel
			// (3,1) of 4 rows is at d + 40 + (4-1-1)*20 + 3*3 = d + 89, stored blue, green, red.
			int p = d + 40 + (H - 1 - y) * ((W * 3 + 3) & ~3) + x * 3;
			return Color.FromArgb(b[p + 2], b[p + 1], b[p]);
		}

		static void CheckEmf(Match m)
		{
			Assert.Equal("emfblip", m.Groups[1].Value);
			byte[] b = Hex(m.Groups[6].Value);
			Assert.Equal(1, BitConverter.ToInt32(b, 0));                       // EMR_HEADER
			Assert.Equal(0x464D4520, BitConverter.ToInt32(b, 40));             // " EMF"
			// The metafile size field must equal all the data, so the hex holds exactly one
			// complete metafile.
			Assert.Equal(b.Length, BitConverter.ToInt32(b, 48));
			Assert.Equal(W - 1, BitConverter.ToInt32(b, 16));                  // rclBounds, pixels
			Assert.Equal(H - 1, BitConverter.ToInt32(b, 20));
			// The frame's right edge is inclusive, so adding one gives \picw.
			Assert.Equal(m.Groups[2].Value, (BitConverter.ToInt32(b, 32) + 1).ToString()); // rclFrame = \picw (.01 mm)
			Assert.Equal(m.Groups[3].Value, (BitConverter.ToInt32(b, 36) + 1).ToString());
			// The header record's size is where the next record starts.
			int r = BitConverter.ToInt32(b, 4);
			Assert.Equal(81, BitConverter.ToInt32(b, r));                      // EMR_STRETCHDIBITS
			Assert.Equal(W, BitConverter.ToInt32(b, r + 72));                  // cxDest, cyDest
			Assert.Equal(H, BitConverter.ToInt32(b, r + 76));
			// The bitmap info offset counts from the start of the record.
			Assert.Equal(Dot, Pixel(b, r + BitConverter.ToInt32(b, r + 48), 3, 1)); // offBmiSrc
			Assert.Equal(Back, Pixel(b, r + BitConverter.ToInt32(b, r + 48), 0, 0));
			// Steps past the single drawing record to the end record, whose 20 bytes must close
			// the data exactly.
			r += BitConverter.ToInt32(b, r + 4);
			Assert.Equal(14, BitConverter.ToInt32(b, r));                      // EMR_EOF
			Assert.Equal(b.Length, r + 20);
		}

		static void CheckWmf(Match m)
		{
			Assert.Equal("wmetafile8", m.Groups[1].Value);
			byte[] b = Hex(m.Groups[6].Value);
			// The size at offset 6 counts 16-bit words, hence the doubling.
			Assert.Equal(1, BitConverter.ToInt16(b, 0));                       // memory metafile, no placeable header
			Assert.Equal(9, BitConverter.ToInt16(b, 2));
			Assert.Equal(b.Length, BitConverter.ToInt32(b, 6) * 2);
			// Records begin after the 18-byte header, each with a 4-byte size in words and then a
			// 2-byte function; the loop stops at function 0.
			int r = 18, dib = -1;
			while (BitConverter.ToInt16(b, r + 4) != 0)                          // up to META_EOF
			{
				int f = BitConverter.ToUInt16(b, r + 4);
				if (f == 0x020C)                                                  // META_SETWINDOWEXT y, x
					Assert.Equal(new[] { H, W }, new int[] { BitConverter.ToInt16(b, r + 6), BitConverter.ToInt16(b, r + 8) });
				if (f == 0x0F43)                                                  // META_STRETCHDIB
				{
					// The destination width and height sit at 22 and 20 in the stretch record, and
					// its bitmap info starts at 28.
					Assert.Equal(W, BitConverter.ToInt16(b, r + 22));
					Assert.Equal(H, BitConverter.ToInt16(b, r + 20));
					dib = r + 28;
				}
				r += BitConverter.ToInt32(b, r) * 2;
			}
			// The 6-byte end record left after the loop must close the data.
			Assert.Equal(b.Length, r + 6);
			// If no stretch record was found, dib stays -1 and the read fails.
			Assert.Equal(Dot, Pixel(b, dib, 3, 1));
			Assert.Equal(Back, Pixel(b, dib, 0, 0));
		}

		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void BlobAndFileWriteMetafilesOfThePicture(bool wmf)
		{
			// One picture comes from the table blob and one from the file variable; the text
			// between them is not checked.
			MatchCollection p = Pictures(Run(@"A \\FIMG(T:Pic)\\ B \\FIMG(fname)\\ C", wmf));
			Assert.Equal(2, p.Count);
			foreach (Match m in p)
			{
				// 90 twips from the PNG's 96 dpi, for both sources.
				Assert.Equal((W * 1440 / 96).ToString(), m.Groups[4].Value);
				if (wmf) CheckWmf(m); else CheckEmf(m);
			}
		}

		[Fact]
		public void OnImageFormatScalesTheGoal()
		{
			int index = -1;
			// A run without a handler gives the unscaled reference values.
			Match plain = Pictures(Run(@"\\FIMG(T:Pic, 3)\\", false))[0];
			Match m = Pictures(Run(@"\\FIMG(T:Pic, 3)\\", false, e => { index = e.FormatIndex; e.ImageFormat.ScaleX = 50; }))[0];
			Assert.Equal(3, index);
			// ScaleX alone halves both goals, so the proportion is kept: 90 becomes 45 and 60
			// becomes 30.
			Assert.Equal(int.Parse(plain.Groups[4].Value) / 2, int.Parse(m.Groups[4].Value));
			Assert.Equal(int.Parse(plain.Groups[5].Value) / 2, int.Parse(m.Groups[5].Value));
			Assert.Equal(plain.Groups[2].Value, m.Groups[2].Value);                 // the picture itself is unchanged
			CheckEmf(m);
			m = Pictures(Run(@"\\FIMG(T:Pic, 2)\\", true, e => e.ImageFormat.SizeXmm = 10))[0];
			// 10 mm is about 567 twips (10/25.4*1440), and the height in proportion is 567*4/6 =
			// 378.
			Assert.Equal("567", m.Groups[4].Value);                                // 10 mm wide, in proportion
			Assert.Equal("378", m.Groups[5].Value);
			// FitScaleToX / FitScaleToY after a scale change give the size asked for
			m = Pictures(Run(@"\\FIMG(T:Pic)\\", false, e => { e.ImageFormat.ScaleX = 50; e.ImageFormat.FitScaleToX(W); }))[0];
			// Fitting to W pixels after the scale change brings back the plain goal width.
			Assert.Equal(plain.Groups[4].Value, m.Groups[4].Value);
			m = Pictures(Run(@"\\FIMG(T:Pic)\\", false, e => { e.ImageFormat.ScaleY = 50; e.ImageFormat.FitScaleToY(H); }))[0];
			Assert.Equal(plain.Groups[5].Value, m.Groups[5].Value);
		}

		[Fact]
		public void FileThatIsNoPictureIsReported()
		{
			// The file does not exist. The report still succeeds, writing the error text into the
			// document and no picture.
			string rtf = Run(@"\\FIMG('" + dir + @"/none.png')\\", false);
			Assert.Contains("load file " + dir + "/none.png", rtf);
			Assert.Empty(Pictures(rtf));
		}
	}
}
