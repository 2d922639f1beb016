// Stand-in for the GdPicture12 imaging SDK, which can't be had here: the table of image
// handles shared by every GdPictureImaging and GdPicturePDF, pixel conversions and encoders,
// handed on to System.Drawing (libgdiplus under Mono) and System.IO.Compression.
// It writes other things than the real SDK: no served package encodes JBIG2, CCITT G4 or
// JPEG 2000, so bitonal images become Flate 1-bit DeviceGray and JPEG 2000 becomes JPEG; and
// libgdiplus writes 3-component JPEG even from an 8bpp gray bitmap, so gray-palette images
// become Flate 8-bit DeviceGray instead of 1-component JPEG.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Runtime.InteropServices;

namespace GdPicture12
{
    internal sealed class ImageEntry
    {
        public MemoryStream Data;   // the bytes that Source (or Current) is read from
        public Image Source;        // a file's (multi-frame) image, else null
        public Bitmap Current;      // the frame being worked on

        public void SetCurrent(Bitmap bmp)
        {
            if (Current != null && Current != bmp)
                Current.Dispose();
            Current = bmp;
        }

        public void Dispose()
        {
            SetCurrent(null);
            if (Source != null)
                Source.Dispose();
            if (Data != null)
                Data.Dispose();
        }
    }

    internal struct EncodedImage
    {
        public byte[] Data;
        public string Filter, ColorSpace;
        public int Bpc, Width, Height;
    }

    internal static class ImageStore
    {
        private static readonly Dictionary<int, ImageEntry> _table = new Dictionary<int, ImageEntry>();
        private static int _lastId;

        public static int Add(ImageEntry entry)
        {
            lock (_table)
            {
                do
                    _lastId = _lastId == int.MaxValue ? 1 : _lastId + 1;
                while (_table.ContainsKey(_lastId));
                _table[_lastId] = entry;
                return _lastId;
            }
        }

        public static ImageEntry Get(int id)
        {
            ImageEntry e;
            lock (_table)
                return _table.TryGetValue(id, out e) ? e : null;
        }

        public static bool Release(int id)
        {
            ImageEntry e;
            lock (_table)
                if (!_table.TryGetValue(id, out e) || !_table.Remove(id))
                    return false;
            e.Dispose();
            return true;
        }

        public static int[] ReadArgb(Bitmap bmp, Rectangle r, int[] into)
        {
            int[] px = into != null && into.Length >= r.Width * r.Height ? into : new int[r.Width * r.Height];
            BitmapData bd = bmp.LockBits(r, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            for (int y = 0; y < r.Height; y++)
                Marshal.Copy(bd.Scan0 + y * bd.Stride, px, y * r.Width, r.Width);
            bmp.UnlockBits(bd);
            return px;
        }

        // Copies packed rows (rowBytes each) into or out of a bitmap, in its own pixel format.
        public static void Rows(Bitmap bmp, byte[] data, int rowBytes, bool write)
        {
            BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), write ? ImageLockMode.WriteOnly : ImageLockMode.ReadOnly, bmp.PixelFormat);
            for (int y = 0; y < bmp.Height; y++)
                if (write)
                    Marshal.Copy(data, y * rowBytes, bd.Scan0 + y * bd.Stride, rowBytes);
                else
                    Marshal.Copy(bd.Scan0 + y * bd.Stride, data, y * rowBytes, rowBytes);
            bmp.UnlockBits(bd);
        }

        // A new bitmap from packed rows; 8 bpp ones get a 256-level gray palette, 1 bpp ones
        // keep libgdiplus's black, white palette.
        public static Bitmap FromRows(int w, int h, PixelFormat fmt, byte[] data, int rowBytes)
        {
            Bitmap bmp = new Bitmap(w, h, fmt);
            Rows(bmp, data, rowBytes, true);
            if (fmt == PixelFormat.Format8bppIndexed)
            {
                ColorPalette pal = bmp.Palette;
                for (int i = 0; i < 256; i++)
                    pal.Entries[i] = Color.FromArgb(i, i, i);
                bmp.Palette = pal;
            }
            return bmp;
        }

        public static bool IsGray256(Bitmap bmp)
        {
            if (bmp.PixelFormat != PixelFormat.Format8bppIndexed)
                return false;
            Color[] pal = bmp.Palette.Entries;
            for (int i = 0; i < 256; i++)
                if (pal.Length != 256 || pal[i].R != i || pal[i].G != i || pal[i].B != i)
                    return false;
            return true;
        }

        // Luminance of an ARGB pixel laid on white.
        private static int Gray(int argb)
        {
            int a = (argb >> 24) & 255;
            int lum = (((argb >> 16) & 255) * 299 + ((argb >> 8) & 255) * 587 + (argb & 255) * 114) / 1000;
            return (lum * a + 255 * (255 - a)) / 255;
        }

        public static Bitmap ToGray8(Bitmap src)
        {
            int[] px = ReadArgb(src, new Rectangle(0, 0, src.Width, src.Height), null);
            byte[] data = new byte[px.Length];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)Gray(px[i]);
            return KeepDpi(src, FromRows(src.Width, src.Height, PixelFormat.Format8bppIndexed, data, src.Width));
        }

        public static Bitmap ToBitonal(Bitmap src, byte threshold)
        {
            int w = src.Width, rowBytes = (w + 7) / 8;
            int[] px = ReadArgb(src, new Rectangle(0, 0, w, src.Height), null);
            byte[] data = new byte[rowBytes * src.Height];
            for (int i = 0; i < px.Length; i++)
                if (Gray(px[i]) >= threshold)
                    data[i / w * rowBytes + (i % w >> 3)] |= (byte)(0x80 >> (i % w & 7)); // 1 is white
            return KeepDpi(src, FromRows(w, src.Height, PixelFormat.Format1bppIndexed, data, rowBytes));
        }

        // The bitmap drawn into 24bpp RGB, on white where it is transparent.
        public static Bitmap ToRgb24(Bitmap src)
        {
            Bitmap dst = new Bitmap(src.Width, src.Height, PixelFormat.Format24bppRgb);
            using (Graphics g = Graphics.FromImage(dst))
            {
                g.Clear(Color.White);
                g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.NearestNeighbor;
                g.DrawImage(src, new Rectangle(0, 0, src.Width, src.Height), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel);
            }
            return KeepDpi(src, dst);
        }

        // Gives "to" the resolution of "from", if it has one (a new libgdiplus bitmap has 0).
        public static Bitmap KeepDpi(Bitmap from, Bitmap to)
        {
            if (from.HorizontalResolution > 0 && from.VerticalResolution > 0)
                to.SetResolution(from.HorizontalResolution, from.VerticalResolution);
            return to;
        }

        // 1 bpp (or bitonal asked): Flate 1-bit DeviceGray, black written as paintBlack (0,
        // unless a stencil's /Decode makes 1 paint). 256-level gray: Flate 8-bit DeviceGray.
        // Anything else: a baseline JPEG at the quality, DeviceRGB.
        public static EncodedImage Encode(Bitmap bmp, int jpegQuality, bool bitonal, int paintBlack)
        {
            EncodedImage enc = new EncodedImage { Width = bmp.Width, Height = bmp.Height, Filter = "FlateDecode", ColorSpace = "DeviceGray", Bpc = 8 };
            Bitmap work = bitonal && bmp.PixelFormat != PixelFormat.Format1bppIndexed ? ToBitonal(bmp, 128) : bmp;
            try
            {
                if (work.PixelFormat == PixelFormat.Format1bppIndexed)
                {
                    byte[] rows = new byte[(work.Width + 7) / 8 * work.Height];
                    Rows(work, rows, (work.Width + 7) / 8, false);
                    Color[] pal = work.Palette.Entries;
                    bool oneIsBlack = pal.Length > 1 && Gray(pal[1].ToArgb()) < Gray(pal[0].ToArgb());
                    for (int i = 0; oneIsBlack != (paintBlack == 1) && i < rows.Length; i++)
                        rows[i] = (byte)~rows[i];
                    enc.Data = Deflate(rows);
                    enc.Bpc = 1;
                }
                else if (IsGray256(work))
                {
                    enc.Data = new byte[work.Width * work.Height];
                    Rows(work, enc.Data, work.Width, false);
                    enc.Data = Deflate(enc.Data);
                }
                else
                {
                    if (work.PixelFormat != PixelFormat.Format24bppRgb)
                        work = ToRgb24(bmp);
                    using (EncoderParameters ep = new EncoderParameters(1))
                    using (MemoryStream ms = new MemoryStream())
                    {
                        ep.Param[0] = new EncoderParameter(Encoder.Quality, (long)Math.Max(1, Math.Min(100, jpegQuality)));
                        work.Save(ms, Array.Find(ImageCodecInfo.GetImageEncoders(), c => c.MimeType == "image/jpeg"), ep);
                        enc.Data = ms.ToArray();
                    }
                    enc.Filter = "DCTDecode";
                    enc.ColorSpace = "DeviceRGB";
                }
            }
            finally
            {
                if (work != bmp)
                    work.Dispose();
            }
            return enc;
        }

        // A complete zlib stream. PDFsharp's own Flate encoder leaves its streams unterminated
        // (qpdf warns), so System.IO.Compression deflates and the Adler-32 is added here.
        public static byte[] Deflate(byte[] data)
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.WriteByte(0x78);
                ms.WriteByte(0xDA);
                using (DeflateStream z = new DeflateStream(ms, CompressionLevel.Optimal, true))
                    z.Write(data, 0, data.Length);
                uint a = 1, b = 0;
                foreach (byte x in data)
                {
                    a = (a + x) % 65521;
                    b = (b + a) % 65521;
                }
                foreach (int shift in new[] { 24, 16, 8, 0 })
                    ms.WriteByte((byte)(((b << 16) | a) >> shift));
                return ms.ToArray();
            }
        }
    }
}
