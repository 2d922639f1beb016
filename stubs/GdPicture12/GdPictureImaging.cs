// Stand-in for the GdPicture12 imaging SDK, which can't be had here: image files, frames,
// scaling, cropping, text and colour conversions on the shared image handles, handed on to
// System.Drawing (libgdiplus under Mono). TIFF and GIF frames are always all selectable.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace GdPicture12
{
    public class GdPictureImaging : IDisposable
    {
        private GdPictureStatus _stat = GdPictureStatus.OK;

        public GdPictureStatus GetStat()
        {
            return _stat;
        }

        // A property of the handle's current bitmap, or the default with InvalidParameter.
        private T Read<T>(int imageID, Func<Bitmap, T> read)
        {
            ImageEntry e = ImageStore.Get(imageID);
            _stat = e == null ? GdPictureStatus.InvalidParameter : GdPictureStatus.OK;
            return e == null ? default(T) : read(e.Current);
        }

        // Replaces the handle's current bitmap by what "make" builds from the entry.
        private GdPictureStatus Change(int imageID, Func<ImageEntry, Bitmap> make)
        {
            ImageEntry e = ImageStore.Get(imageID);
            if (e == null)
                return _stat = GdPictureStatus.InvalidParameter;
            try
            {
                e.SetCurrent(make(e));
                return _stat = GdPictureStatus.OK;
            }
            catch (ArgumentException)
            {
                return _stat = GdPictureStatus.InvalidParameter;
            }
            catch (Exception)
            {
                return _stat = GdPictureStatus.GenericError;
            }
        }

        // Files are read whole into memory with every frame selectable: nothing to open for writing.
        public void TiffOpenMultiPageForWrite(bool openForWrite)
        {
            _stat = GdPictureStatus.OK;
        }

        public void GifOpenMultiFrameForWrite(bool openForWrite)
        {
            _stat = GdPictureStatus.OK;
        }

        // The handle keeps the file's bytes in a MemoryStream, so the file isn't locked.
        public int CreateGdPictureImageFromFile(string filePath)
        {
            ImageEntry e = new ImageEntry();
            try
            {
                e.Data = new MemoryStream(File.ReadAllBytes(filePath));
                e.Source = Image.FromStream(e.Data);
                e.Current = FrameCopy(e.Source);
                _stat = GdPictureStatus.OK;
                return ImageStore.Add(e);
            }
            catch (Exception ex)
            {
                e.Dispose();
                _stat = ex is IOException || ex is UnauthorizedAccessException ? GdPictureStatus.FileNotFound : GdPictureStatus.FileFormatNotSupported;
                return 0;
            }
        }

        // A copy of the source's active frame, in its pixel format and resolution (96 dpi when the
        // file has none). libgdiplus hands TIFF frames over as RGB: a 1-bit or 8-bit gray frame is
        // put back into 1 bpp or 8 bpp gray by its TIFF tags.
        private static Bitmap FrameCopy(Image source)
        {
            Bitmap bmp = ((Bitmap)source).Clone(new Rectangle(0, 0, source.Width, source.Height), source.PixelFormat);
            bmp.SetResolution(source.HorizontalResolution > 0 ? source.HorizontalResolution : 96,
                source.VerticalResolution > 0 ? source.VerticalResolution : 96);
            if (!source.RawFormat.Equals(ImageFormat.Tiff) || TiffTag(source, 0x115) != 1 || TiffTag(source, 0x106) > 1)
                return bmp;
            int bits = TiffTag(source, 0x102);
            Bitmap kept = bits == 1 && bmp.PixelFormat != PixelFormat.Format1bppIndexed ? ImageStore.ToBitonal(bmp, 128)
                : bits == 8 && !ImageStore.IsGray256(bmp) ? ImageStore.ToGray8(bmp) : bmp;
            if (kept != bmp)
                bmp.Dispose();
            return kept;
        }

        // A short TIFF tag of the active frame (SamplesPerPixel, Photometric, BitsPerSample), -1 if absent.
        private static int TiffTag(Image img, int id)
        {
            if (Array.IndexOf(img.PropertyIdList, id) < 0)
                return -1;
            byte[] v = img.GetPropertyItem(id).Value;
            return v.Length >= 2 ? BitConverter.ToUInt16(v, 0) : -1;
        }

        public int GetPageCount(int imageID)
        {
            ImageEntry e = ImageStore.Get(imageID);
            _stat = e == null ? GdPictureStatus.InvalidParameter : GdPictureStatus.OK;
            return e == null ? 0 : e.Source == null ? 1 : e.Source.GetFrameCount(new FrameDimension(e.Source.FrameDimensionsList[0]));
        }

        // Rebuilds the current bitmap from frame "page" (1-based) of the file.
        public GdPictureStatus SelectPage(int imageID, int page)
        {
            if (page < 1 || page > GetPageCount(imageID))
                return _stat = GdPictureStatus.InvalidParameter;
            return Change(imageID, e =>
            {
                if (e.Source == null)
                    return e.Current;
                e.Source.SelectActiveFrame(new FrameDimension(e.Source.FrameDimensionsList[0]), page - 1);
                return FrameCopy(e.Source);
            });
        }

        public int GetWidth(int imageID)
        {
            return Read(imageID, b => b.Width);
        }

        public int GetHeight(int imageID)
        {
            return Read(imageID, b => b.Height);
        }

        public int GetBitDepth(int imageID)
        {
            return Read(imageID, b => Image.GetPixelFormatSize(b.PixelFormat));
        }

        public float GetHorizontalResolution(int imageID)
        {
            return Read(imageID, b => b.HorizontalResolution);
        }

        public float GetVerticalResolution(int imageID)
        {
            return Read(imageID, b => b.VerticalResolution);
        }

        public bool HasGrayPalette256(int imageID)
        {
            return Read(imageID, ImageStore.IsGray256);
        }

        // True when some pixel is not fully opaque.
        public bool HasTransparency(int imageID)
        {
            return Read(imageID, b =>
            {
                if ((b.PixelFormat & PixelFormat.Indexed) != 0 ? !Array.Exists(b.Palette.Entries, c => c.A < 255) : !Image.IsAlphaPixelFormat(b.PixelFormat))
                    return false;
                return Array.Exists(ImageStore.ReadArgb(b, new Rectangle(0, 0, b.Width, b.Height), null), p => (uint)p < 0xFF000000u);
            });
        }

        // Resizes by a percentage; the physical size stays, so the resolution scales too.
        // 1 bpp and gray-palette images keep their kind; others come out as RGB or ARGB.
        public GdPictureStatus Scale(int imageID, float scalePercent, InterpolationMode interpolationMode)
        {
            if (!(scalePercent > 0) || float.IsInfinity(scalePercent))
                return _stat = GdPictureStatus.InvalidParameter;
            return Change(imageID, e =>
            {
                Bitmap src = e.Current;
                float f = scalePercent / 100f;
                int w = Math.Max(1, (int)Math.Round(src.Width * f)), h = Math.Max(1, (int)Math.Round(src.Height * f));
                Bitmap dst = new Bitmap(w, h, Image.IsAlphaPixelFormat(src.PixelFormat) ? PixelFormat.Format32bppArgb : PixelFormat.Format24bppRgb);
                using (Graphics g = Graphics.FromImage(dst))
                using (ImageAttributes ia = new ImageAttributes())
                {
                    g.InterpolationMode = interpolationMode;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                    ia.SetWrapMode(WrapMode.TileFlipXY);
                    g.DrawImage(src, new Rectangle(0, 0, w, h), 0, 0, src.Width, src.Height, GraphicsUnit.Pixel, ia);
                }
                Bitmap result = src.PixelFormat == PixelFormat.Format1bppIndexed ? ImageStore.ToBitonal(dst, 128)
                    : ImageStore.IsGray256(src) ? ImageStore.ToGray8(dst) : dst;
                if (result != dst)
                    dst.Dispose();
                result.SetResolution(src.HorizontalResolution * f, src.VerticalResolution * f);
                return result;
            });
        }

        // Keeps the rectangle, cut to the image, in the same pixel format and resolution.
        public GdPictureStatus Crop(int imageID, int left, int top, int width, int height)
        {
            return Change(imageID, e =>
            {
                Rectangle r = Rectangle.Intersect(new Rectangle(left, top, width, height), new Rectangle(Point.Empty, e.Current.Size));
                if (r.Width <= 0 || r.Height <= 0)
                    throw new ArgumentException("empty crop");
                return ImageStore.KeepDpi(e.Current, e.Current.Clone(r, e.Current.PixelFormat));
            });
        }

        // Draws text in the box; fontSize is in points at the image's resolution. An indexed
        // image becomes 24bpp RGB first, as GDI+ can't draw on one.
        public GdPictureStatus DrawTextBox(int imageID, string text, int left, int top, int width, int height, float fontSize,
            TextAlignment alignment, FontStyle fontStyle, Color textColor, string fontName, bool wordWrap, bool antiAlias)
        {
            return Change(imageID, e =>
            {
                Bitmap bmp = (e.Current.PixelFormat & PixelFormat.Indexed) != 0 ? ImageStore.ToRgb24(e.Current) : e.Current;
                System.Drawing.FontStyle style = fontStyle == FontStyle.FontStyleBold ? System.Drawing.FontStyle.Bold : System.Drawing.FontStyle.Regular;
                using (Graphics g = Graphics.FromImage(bmp))
                using (Font font = new Font(fontName, Math.Max(1f, fontSize * bmp.VerticalResolution / 72f), style, GraphicsUnit.Pixel))
                using (SolidBrush brush = new SolidBrush(textColor))
                using (StringFormat sf = new StringFormat())
                {
                    g.TextRenderingHint = antiAlias ? System.Drawing.Text.TextRenderingHint.AntiAlias : System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;
                    if (alignment == TextAlignment.TextAlignmentCenter)
                        sf.Alignment = sf.LineAlignment = StringAlignment.Center;
                    if (!wordWrap)
                        sf.FormatFlags |= StringFormatFlags.NoWrap;
                    g.DrawString(text, font, brush, new RectangleF(left, top, width, height), sf);
                }
                return bmp;
            });
        }

        // Fills arrayARGB (allocated when null or too small) with the rectangle's pixels, row by row.
        public GdPictureStatus GetPixelArrayARGB(int imageID, ref int[] arrayARGB, int left, int top, int width, int height)
        {
            Rectangle r = new Rectangle(left, top, width, height);
            int[] into = arrayARGB, result = null;
            GdPictureStatus status = Change(imageID, e =>
            {
                if (width <= 0 || height <= 0 || !new Rectangle(Point.Empty, e.Current.Size).Contains(r))
                    throw new ArgumentException("rectangle outside the image");
                result = ImageStore.ReadArgb(e.Current, r, into);
                return e.Current;
            });
            if (result != null)
                arrayARGB = result;
            return status;
        }

        // An 8 bpp bitmap with a 256-level gray palette, same resolution.
        public GdPictureStatus ConvertTo8BppGrayScale(int imageID)
        {
            return Change(imageID, e => ImageStore.ToGray8(e.Current));
        }

        // A 1 bpp black and white bitmap: luminance below the threshold becomes black.
        public GdPictureStatus ConvertTo1Bpp(int imageID, byte threshold)
        {
            return Change(imageID, e => ImageStore.ToBitonal(e.Current, threshold));
        }

        public GdPictureStatus ReleaseGdPictureImage(int imageID)
        {
            return _stat = ImageStore.Release(imageID) ? GdPictureStatus.OK : GdPictureStatus.InvalidParameter;
        }

        // Handles belong to the shared table, not to an instance: they live until released.
        public void Dispose()
        {
        }
    }
}
