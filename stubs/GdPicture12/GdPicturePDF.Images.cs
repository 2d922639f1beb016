// Stand-in for the GdPicture12 imaging SDK, which can't be had here: the image XObjects of a
// PDF page: listing, decoding, replacing, and pages made from images. PDF objects, content
// parsing and Flate/LZW decoding are handed on to PDFsharp 6.2.4, pixels and JPEG to
// System.Drawing (libgdiplus). It writes other things than the real SDK (see ImageStore.cs):
// Flate 1-bit DeviceGray for every bitonal scheme, JPEG for JPEG 2000 (its ratio mapped to a
// JPEG quality), Flate 8-bit DeviceGray for gray-palette images; Auto, SmartFilters and
// MixedRaster all use these same encoders. JBIG2, CCITT and JPX images can't be decoded here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Text;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.Filters;

namespace GdPicture12
{
    public partial class GdPicturePDF
    {
        private PdfCompression _colorCompression = PdfCompression.PdfImageJpeg;
        private int _jpegQuality = 75;
        private int _jpeg2000Ratio = 16;

        public void SetCompressionForColorImage(PdfCompression compression)
        {
            _colorCompression = compression;
        }

        // No served package encodes JBIG2 or CCITT G4: every bitonal scheme is Flate 1-bit here.
        public void SetCompressionForBitonalImage(PdfCompression compression)
        {
        }

        public void SetJpegQuality(int quality)
        {
            _jpegQuality = quality;
        }

        public void SetJpeg2000Quality(int ratio)
        {
            _jpeg2000Ratio = ratio;
        }

        // JPEG 2000 is written as JPEG, at quality 100 - 2.5 * ratio (20 to 95).
        private EncodedImage Encode(Bitmap bmp, bool stencil, int paintBlack)
        {
            int quality = _colorCompression != PdfCompression.PdfImageJpeg2000 ? _jpegQuality
                : Math.Max(20, Math.Min(95, (int)(100 - 2.5 * _jpeg2000Ratio)));
            return ImageStore.Encode(bmp, quality, stencil, paintBlack);
        }

        // ---- the image XObjects of the current page -----------------------------------------

        private static PdfDictionary XObjects(PdfPage page)
        {
            PdfDictionary res = page.Elements.GetDictionary("/Resources");
            return res == null ? null : res.Elements.GetDictionary("/XObject");
        }

        private static List<KeyValuePair<string, PdfDictionary>> PageImages(PdfPage page)
        {
            List<KeyValuePair<string, PdfDictionary>> list = new List<KeyValuePair<string, PdfDictionary>>();
            PdfDictionary xobjs = XObjects(page);
            foreach (string key in xobjs == null ? (IEnumerable<string>)new string[0] : xobjs.Elements.Keys)
            {
                PdfDictionary d = Deref(xobjs.Elements[key]) as PdfDictionary;
                if (d != null && d.Elements.GetName("/Subtype") == "/Image")
                    list.Add(new KeyValuePair<string, PdfDictionary>(key, d));
            }
            return list;
        }

        // Image m (0-based) of the current page with its resource name, or null and a failing status.
        private PdfDictionary ImageAt(int m, out string name)
        {
            PdfPage page = Page();
            List<KeyValuePair<string, PdfDictionary>> list = page == null ? null : PageImages(page);
            name = list != null && m >= 0 && m < list.Count ? list[m].Key : null;
            if (list != null && name == null)
                _stat = GdPictureStatus.InvalidParameter;
            return name == null ? null : list[m].Value;
        }

        private PdfDictionary ImageAt(int m)
        {
            string name;
            return ImageAt(m, out name);
        }

        public int GetPageImageCount()
        {
            PdfPage page = Page();
            return page == null ? 0 : PageImages(page).Count;
        }

        // The resource name without its slash, followed by the object number of an indirect image, e.g. "Im0 12":
        // the caller takes the name to be the same for the same image in the whole document, and only then.
        public string GetPageImageResName(int imageIdx)
        {
            string name;
            PdfDictionary d = ImageAt(imageIdx, out name);
            if (d == null)
                return "";
            return d.Reference == null ? name.Substring(1) : name.Substring(1) + " " + d.Reference.ObjectNumber;
        }

        // Bits per component times components (Indexed counts 1); 1 for a stencil mask.
        public int GetPageImageBitDepth(int imageIdx)
        {
            PdfDictionary d = ImageAt(imageIdx);
            if (d == null || d.Elements.GetBoolean("/ImageMask"))
                return d == null ? 0 : 1;
            int comps = Components(d.Elements["/ColorSpace"]);
            return (d.Elements["/BitsPerComponent"] == null ? 8 : d.Elements.GetInteger("/BitsPerComponent")) * (comps > 0 ? comps : 3);
        }

        // The components of a colour space (Indexed and Separation count 1), 0 when unknown.
        private static int Components(PdfItem csItem)
        {
            PdfItem cs = Deref(csItem);
            PdfArray arr = cs as PdfArray;
            switch (arr != null && arr.Elements.Count > 1 ? arr.Elements.GetName(0) : cs is PdfName ? ((PdfName)cs).Value : "")
            {
                case "/DeviceGray": case "/G": case "/CalGray": case "/Indexed": case "/I": case "/Separation":
                    return 1;
                case "/DeviceRGB": case "/RGB": case "/CalRGB": case "/Lab":
                    return 3;
                case "/DeviceCMYK": case "/CMYK":
                    return 4;
                case "/ICCBased":
                    return Deref(arr.Elements[1]) is PdfDictionary ? ((PdfDictionary)Deref(arr.Elements[1])).Elements.GetInteger("/N") : 0;
                case "/DeviceN":
                    return Deref(arr.Elements[1]) is PdfArray ? ((PdfArray)Deref(arr.Elements[1])).Elements.Count : 0;
                default:
                    return 0;
            }
        }

        public PdfImageMaskType GetPageImageMaskMode(int imageIdx)
        {
            PdfDictionary d = ImageAt(imageIdx);
            if (d == null)
                return PdfImageMaskType.PdfImageMaskNone;
            if (d.Elements.GetBoolean("/ImageMask"))
                return PdfImageMaskType.PdfImageMaskStencil;
            if (d.Elements["/SMask"] != null)
                return PdfImageMaskType.PdfImageMaskSoft;
            return Deref(d.Elements["/Mask"]) is PdfArray ? PdfImageMaskType.PdfImageMaskColorKey : PdfImageMaskType.PdfImageMaskNone;
        }

        public string[] GetPageImageFilters(int imageIdx)
        {
            PdfDictionary d = ImageAt(imageIdx);
            return d == null ? null : Filters(d);
        }

        // Filter names without the slash, in order; null when there are none.
        private static string[] Filters(PdfDictionary d)
        {
            PdfItem f = Deref(d.Elements["/Filter"]);
            List<PdfItem> items = new List<PdfItem>(f is PdfArray ? ((PdfArray)f).Elements.Items : new[] { f });
            List<string> names = items.ConvertAll(i => Deref(i) is PdfName ? ((PdfName)Deref(i)).Value.Substring(1) : null);
            names.RemoveAll(n => n == null);
            return names.Count == 0 ? null : names.ToArray();
        }

        public GdPictureStatus GetPageImageSize(int imageIdx, ref int width, ref int height)
        {
            PdfDictionary d = ImageAt(imageIdx);
            if (d != null)
            {
                width = d.Elements.GetInteger("/Width");
                height = d.Elements.GetInteger("/Height");
            }
            return _stat;
        }

        // ---- what the content stream draws --------------------------------------------------

        // Follows q, Q and cm to the size (points) of the unit square of each image name where it
        // is first drawn by Do; counts those draws; notes text, inline images and forms as other.
        private static Dictionary<string, double[]> Scan(PdfPage page, out int draws, out bool other)
        {
            Dictionary<string, double[]> sizes = new Dictionary<string, double[]>();
            PdfDictionary xobjs = XObjects(page);
            Stack<double[]> stack = new Stack<double[]>();
            double[] m = { 1, 0, 0, 1, 0, 0 };
            draws = 0;
            other = false;
            foreach (CObject obj in ContentReader.ReadContent(page))
            {
                COperator op = obj as COperator;
                OpCodeName code = op == null ? OpCodeName.Dictionary : op.OpCode.OpCodeName;
                if (code == OpCodeName.q)
                    stack.Push(m);
                else if (code == OpCodeName.Q && stack.Count > 0)
                    m = stack.Pop();
                else if (code == OpCodeName.cm && op.Operands.Count == 6)
                {
                    double[] c = new double[6];
                    for (int i = 0; i < 6; i++)
                        c[i] = op.Operands[i] is CInteger ? ((CInteger)op.Operands[i]).Value : op.Operands[i] is CReal ? ((CReal)op.Operands[i]).Value : 0;
                    m = new[] { c[0] * m[0] + c[1] * m[2], c[0] * m[1] + c[1] * m[3], c[2] * m[0] + c[3] * m[2],
                        c[2] * m[1] + c[3] * m[3], c[4] * m[0] + c[5] * m[2] + m[4], c[4] * m[1] + c[5] * m[3] + m[5] };
                }
                else if (code == OpCodeName.Tj || code == OpCodeName.TJ || code == OpCodeName.QuoteSingle || code == OpCodeName.QuoteDouble || code == OpCodeName.BI)
                    other = true;
                else if (code == OpCodeName.Do && op.Operands.Count > 0 && op.Operands[0] is CName && xobjs != null)
                {
                    string name = ((CName)op.Operands[0]).Name;
                    PdfDictionary x = Deref(xobjs.Elements[name]) as PdfDictionary;
                    bool image = x != null && x.Elements.GetName("/Subtype") == "/Image";
                    other |= !image;
                    draws += image ? 1 : 0;
                    if (image && !sizes.ContainsKey(name))
                        sizes[name] = new[] { Math.Sqrt(m[0] * m[0] + m[1] * m[1]), Math.Sqrt(m[2] * m[2] + m[3] * m[3]) };
                }
            }
            return sizes;
        }

        // True when the page's content draws one image and nothing else that shows (no text,
        // inline image or form).
        public bool IsPageImage()
        {
            PdfPage page = Page();
            int draws = 0;
            bool other = false;
            try
            {
                if (page != null)
                    Scan(page, out draws, out other);
                return draws == 1 && !other;
            }
            catch (Exception)
            {
                _stat = GdPictureStatus.GenericError;
                return false;
            }
        }

        // Pixels per inch of image m as the page draws it. As WorkerThread expects, the FIRST
        // parameter gets the vertical resolution, the second the horizontal one.
        public GdPictureStatus GetPageImageResolution(int imageIdx, ref float verticalResolution, ref float horizontalResolution)
        {
            SizeF dpi = Resolution(imageIdx);
            if (!dpi.IsEmpty)
            {
                verticalResolution = dpi.Height;
                horizontalResolution = dpi.Width;
            }
            return _stat;
        }

        // Horizontal and vertical dpi; empty, with GenericError, when the page doesn't draw it.
        private SizeF Resolution(int m)
        {
            string name;
            PdfDictionary d = ImageAt(m, out name);
            try
            {
                int draws;
                bool other;
                double[] size;
                if (d != null && Scan(Page(), out draws, out other).TryGetValue(name, out size) && size[0] > 0 && size[1] > 0)
                    return new SizeF((float)(d.Elements.GetInteger("/Width") * 72 / size[0]), (float)(d.Elements.GetInteger("/Height") * 72 / size[1]));
            }
            catch (Exception)
            {
            }
            if (d != null)
                _stat = GdPictureStatus.GenericError;
            return SizeF.Empty;
        }

        // ---- decoding -----------------------------------------------------------------------

        // Decodes image imageNo (1-based) into a new handle, at the resolution the page draws it
        // at (96 dpi when it isn't drawn directly by the page).
        public int ExtractPageImage(int imageNo)
        {
            PdfDictionary d = ImageAt(imageNo - 1);
            ImageEntry e = new ImageEntry();
            try
            {
                _stat = d == null ? _stat : Decode(d, e);
                if (_stat == GdPictureStatus.OK)
                {
                    SizeF dpi = Resolution(imageNo - 1);
                    e.Current.SetResolution(dpi.IsEmpty ? 96 : dpi.Width, dpi.IsEmpty ? 96 : dpi.Height);
                    _stat = GdPictureStatus.OK;
                    return ImageStore.Add(e);
                }
            }
            catch (Exception)
            {
                _stat = GdPictureStatus.GenericError;
            }
            e.Dispose();
            return 0;
        }

        // DCT through System.Drawing; Flate, LZW, ASCII85, ASCIIHex (with /DecodeParms) through
        // PDFsharp, then gray, RGB, CMYK, ICCBased and Indexed samples of 1 to 16 bits. Gray at 1
        // or 8 bits becomes 1 bpp or 8 bpp gray; the rest 24bpp RGB, or 32bpp ARGB where a
        // colour-key /Mask makes pixels transparent.
        private static GdPictureStatus Decode(PdfDictionary d, ImageEntry e)
        {
            byte[] data = d.Stream == null ? new byte[0] : d.Stream.Value;
            string[] filters = Filters(d) ?? new string[0];
            PdfItem parms = Deref(d.Elements["/DecodeParms"]);
            for (int i = 0; i < filters.Length; i++)
            {
                if (filters[i] == "DCTDecode" && i == filters.Length - 1)
                {
                    e.Data = new MemoryStream(data);
                    e.Current = (Bitmap)Image.FromStream(e.Data);
                    return GdPictureStatus.OK;
                }
                if (Array.IndexOf(new[] { "FlateDecode", "LZWDecode", "ASCII85Decode", "ASCIIHexDecode" }, filters[i]) < 0)
                    return GdPictureStatus.UnsupportedEncoding; // JBIG2, CCITT, JPX, RunLength
                PdfItem p = parms is PdfArray ? Deref(((PdfArray)parms).Elements[i]) : parms;
                data = Filtering.Decode(data, new PdfName("/" + filters[i]), p as PdfDictionary);
                if (data == null)
                    return GdPictureStatus.GenericError;
            }
            int w = d.Elements.GetInteger("/Width"), h = d.Elements.GetInteger("/Height");
            bool stencil = d.Elements.GetBoolean("/ImageMask");
            int bpc = stencil ? 1 : d.Elements.GetInteger("/BitsPerComponent");
            byte[][] palette = null;
            int comps = stencil ? 1 : ColorSpace(d.Elements["/ColorSpace"], out palette);
            if (w <= 0 || h <= 0 || comps == 0 || Array.IndexOf(new[] { 1, 2, 4, 8, 16 }, bpc) < 0)
                return GdPictureStatus.UnsupportedEncoding;
            int rowBytes = (w * comps * bpc + 7) / 8;
            Array.Resize(ref data, Math.Max(data.Length, rowBytes * h));
            PdfArray key = Deref(d.Elements["/Mask"]) as PdfArray;
            PdfArray decode = d.Elements.GetArray("/Decode");
            bool inverted = decode != null && decode.Elements.Count >= 2 && decode.Elements.GetReal(0) > decode.Elements.GetReal(1);

            if (key == null && palette == null && comps == 1 && (bpc == 1 || bpc == 8))
            {
                for (int i = 0; inverted && i < data.Length; i++)
                    data[i] = (byte)~data[i];
                e.Current = ImageStore.FromRows(w, h, bpc == 1 ? PixelFormat.Format1bppIndexed : PixelFormat.Format8bppIndexed, data, rowBytes);
                return GdPictureStatus.OK;
            }
            int pixel = key == null ? 3 : 4, stride = (w * pixel + 3) & ~3, max = bpc == 16 ? 65535 : (1 << bpc) - 1;
            int[] keys = new int[2 * comps], s = new int[comps];
            for (int i = 0; i < keys.Length; i++)
                keys[i] = key != null && i < key.Elements.Count ? key.Elements.GetInteger(i) : 1 - i % 2; // missing: no range
            byte[] px = new byte[stride * h], rgb = new byte[3];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    bool transparent = key != null;
                    for (int c = 0; c < comps; c++)
                    {
                        int idx = x * comps + c, off = y * rowBytes;
                        s[c] = bpc == 8 ? data[off + idx] : bpc == 16 ? (data[off + 2 * idx] << 8) | data[off + 2 * idx + 1]
                            : (data[off + ((idx * bpc) >> 3)] >> (8 - bpc - ((idx * bpc) & 7))) & max;
                        transparent &= s[c] >= keys[2 * c] && s[c] <= keys[2 * c + 1];
                    }
                    if (palette != null)
                        rgb = palette[Math.Min(s[0], palette.Length - 1)];
                    else
                        ToRgb(s, comps, max, inverted, rgb);
                    int o = y * stride + x * pixel;
                    px[o] = rgb[2];
                    px[o + 1] = rgb[1];
                    px[o + 2] = rgb[0];
                    if (key != null)
                        px[o + 3] = (byte)(transparent ? 0 : 255);
                }
            e.Current = ImageStore.FromRows(w, h, key == null ? PixelFormat.Format24bppRgb : PixelFormat.Format32bppArgb, px, stride);
            return GdPictureStatus.OK;
        }

        // Gray, RGB or CMYK samples (0 to max) to RGB bytes.
        private static void ToRgb(int[] s, int comps, int max, bool inverted, byte[] rgb)
        {
            for (int c = 0; c < 3; c++)
            {
                int v = (inverted ? max - s[comps == 1 ? 0 : c] : s[comps == 1 ? 0 : c]) * 255 / max;
                int k = comps == 4 ? (inverted ? max - s[3] : s[3]) * 255 / max : -1;
                rgb[c] = (byte)(k < 0 ? v : (255 - v) * (255 - k) / 255);
            }
        }

        // Components of a gray, RGB, CMYK, ICCBased or Indexed colour space, 0 for others; for
        // Indexed, its palette as RGB triples.
        private static int ColorSpace(PdfItem csItem, out byte[][] palette)
        {
            palette = null;
            PdfArray arr = Deref(csItem) as PdfArray;
            string family = arr != null ? arr.Elements.GetName(0) : "";
            int comps = Components(csItem);
            if (family != "/Indexed" && family != "/I")
                return family == "/Separation" || family == "/DeviceN" || family == "/Lab" || comps == 2 || comps > 4 ? 0 : comps;
            byte[][] basePalette;
            int baseComps = arr.Elements.Count == 4 ? ColorSpace(arr.Elements[1], out basePalette) : 0;
            PdfItem lookup = Deref(arr.Elements[arr.Elements.Count - 1]);
            byte[] table = lookup is PdfString ? Encoding.GetEncoding(28591).GetBytes(((PdfString)lookup).Value)
                : lookup is PdfDictionary && ((PdfDictionary)lookup).Stream != null ? ((PdfDictionary)lookup).Stream.UnfilteredValue : null;
            if (baseComps == 0 || table == null)
                return 0;
            palette = new byte[arr.Elements.GetInteger(2) + 1][];
            int[] s = new int[baseComps];
            for (int i = 0; i < palette.Length; i++)
            {
                for (int c = 0; c < baseComps; c++)
                    s[c] = i * baseComps + c < table.Length ? table[i * baseComps + c] : 0;
                ToRgb(s, baseComps, 255, false, palette[i] = new byte[3]);
            }
            return 1;
        }

        // ---- writing images -----------------------------------------------------------------

        private static void Write(PdfDictionary d, EncodedImage enc)
        {
            if (d.Stream == null)
                d.CreateStream(enc.Data);
            else
                d.Stream.Value = enc.Data;
            d.Elements.SetInteger("/Length", enc.Data.Length);
            d.Elements["/Filter"] = new PdfName("/" + enc.Filter);
            d.Elements.SetInteger("/Width", enc.Width);
            d.Elements.SetInteger("/Height", enc.Height);
            d.Elements.SetInteger("/BitsPerComponent", enc.Bpc);
            d.Elements.Remove("/DecodeParms");
            d.Elements.Remove("/SMaskInData");
        }

        // Rewrites the XObject behind the page's resource name in place, so every page sharing it
        // gets the new image; Aborted when the name is no longer there. A stencil stays a stencil.
        // releaseImage: the handle is released afterwards, whatever the outcome.
        public GdPictureStatus ReplaceImage(string imageResName, int imageID, bool stencil, bool releaseImage)
        {
            try
            {
                PdfPage page = Page();
                PdfDictionary xobjs = page == null ? null : XObjects(page);
                PdfDictionary d = xobjs == null ? null : Deref(xobjs.Elements["/" + (imageResName ?? "").TrimStart('/').Split(' ')[0]]) as PdfDictionary;
                ImageEntry e = ImageStore.Get(imageID);
                if (page == null)
                    return _stat;
                if (d == null || d.Elements.GetName("/Subtype") != "/Image" || e == null)
                    return _stat = e != null || d == null ? GdPictureStatus.Aborted : GdPictureStatus.InvalidParameter;
                // A stencil paints where its samples equal the first /Decode value (0 by default).
                PdfArray decode = d.Elements.GetArray("/Decode");
                int paintBlack = stencil && decode != null && decode.Elements.Count == 2 && decode.Elements.GetReal(0) == 1 ? 1 : 0;
                EncodedImage enc = Encode(e.Current, stencil, paintBlack);
                Write(d, enc);
                if (stencil)
                {
                    d.Elements.Remove("/ColorSpace");
                    d.Elements["/ImageMask"] = new PdfBoolean(true);
                    return _stat = GdPictureStatus.OK;
                }
                d.Elements["/ColorSpace"] = new PdfName("/" + enc.ColorSpace);
                d.Elements.Remove("/Decode");
                d.Elements.Remove("/ImageMask");
                if (Deref(d.Elements["/Mask"]) is PdfArray)
                    d.Elements.Remove("/Mask"); // a colour key means nothing for the new samples
                return _stat = GdPictureStatus.OK;
            }
            catch (Exception)
            {
                return _stat = GdPictureStatus.GenericError;
            }
            finally
            {
                if (releaseImage)
                    ImageStore.Release(imageID);
            }
        }

        // Appends a page the image's size at its resolution (points = pixels / dpi * 72), the
        // image drawn over all of it, and makes it the current page.
        public GdPictureStatus AddImageFromGdPictureImage(int imageID, PdfAdvancedImageCompression mode)
        {
            ImageEntry e = ImageStore.Get(imageID);
            if (Doc() == null || e == null)
                return _doc == null ? _stat : _stat = GdPictureStatus.InvalidParameter;
            try
            {
                double w = e.Current.Width * 72.0 / e.Current.HorizontalResolution, h = e.Current.Height * 72.0 / e.Current.VerticalResolution;
                PdfDictionary img = new PdfDictionary(_doc);
                img.Elements["/Type"] = new PdfName("/XObject");
                img.Elements["/Subtype"] = new PdfName("/Image");
                EncodedImage enc = Encode(e.Current, false, 0);
                Write(img, enc);
                img.Elements["/ColorSpace"] = new PdfName("/" + enc.ColorSpace);
                _doc.Internals.AddObject(img);
                PdfDictionary content = new PdfDictionary(_doc);
                content.CreateStream(Encoding.ASCII.GetBytes(string.Format(CultureInfo.InvariantCulture, "q {0:0.####} 0 0 {1:0.####} 0 0 cm /Im0 Do Q", w, h)));
                _doc.Internals.AddObject(content);
                PdfDictionary xobjs = new PdfDictionary(_doc);
                xobjs.Elements["/Im0"] = img.Reference;
                PdfPage page = _doc.AddPage();
                page.Elements["/MediaBox"] = new PdfArray(_doc, new PdfInteger(0), new PdfInteger(0), new PdfReal(w), new PdfReal(h));
                page.Resources.Elements["/XObject"] = xobjs;
                page.Elements["/Contents"] = content.Reference;
                _page = _doc.PageCount;
                return _stat = GdPictureStatus.OK;
            }
            catch (Exception)
            {
                return _stat = GdPictureStatus.GenericError;
            }
        }
    }
}
