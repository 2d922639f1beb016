/*
 * Detects a server edition of Windows through a native shell call and chooses how GdPicture
 * compresses images written into a PDF. setupCompressionSchemes takes a loaded image and a target
 * version index. It may stamp a demo watermark, then chooses bitonal and colour codecs by version,
 * then sets either a JPEG quality or a JPEG 2000 ratio from Configuration.ImageQuality through the
 * two lookup methods. The integer values of the enums drive those comparisons and switches.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Windows.Forms;
using GdPicture12;
using System.Management;

namespace pdfReducer
{
    static class OS
    {
        private const int OS_ANYSERVER = 29;
        [DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
        private static extern bool IsOS(int os);
        /// <summary>
        /// Licensing uses this result to choose between the Server and Desktop registry paths.
        /// </summary>
        public static bool IsWindowsServer()
        {
            return IsOS(OS_ANYSERVER);
        }
    }


    static class PdfUtilities
    {
        public enum ImageQuality : int
        {
            ImageQualityLow = 0,
            ImageQualityMedium = 1,
            ImageQualityHigh = 2,
            ImageQualityVeryHigh = 3
        }
        /// <summary>
        /// The values are ordered so that version &gt;= PdfVersion16 covers 1.6 and 1.7;
        /// RetainExisting is 0 and therefore falls to the oldest codec branch.
        /// </summary>
        public enum PdfVersion : int
        {
            PdfVersionRetainExisting = 0,
            PdfVersion12 = 1,
            PdfVersion13 = 2,
            PdfVersion14 = 3,
            PdfVersion15 = 4,
            PdfVersion16 = 5,
            PdfVersion17 = 6
        }

        public const int JPX_MIN_PIX = 4000000; // minimum size for using JPX : 4M of pixels, nearly 2000x2000
        private const int JPX_HD_SCALE_MIN_PIX = 35000000; // minimum size to scale down hd images for better jpx compression

        /// <summary>
        /// Returns true if any filter is an ASCII encoding filter, which enlarges data rather than
        /// compressing it; null means no filters.
        /// </summary>
        public static bool hasNonCompFilter(string[] filters)
        {
            if (filters == null)
                return false;
            foreach (string f in filters)
                if (f == "ASCII85Decode" || f == "ASCIIHexDecode")
                    return true;
            return false;
        }

        public static int getJpegQuality(ImageQuality quality, bool gray)
        {
            switch (quality)
            {
                case ImageQuality.ImageQualityLow:
                    return gray ? 20 : 30; // to trim the colors as much as possible
                case ImageQuality.ImageQualityMedium:
                    return gray ? 50 : 60;
                case ImageQuality.ImageQualityHigh:
                    return gray ? 65 : 75;
                case ImageQuality.ImageQualityVeryHigh:
                    return gray ? 90 : 100; // for color we set 100 to not trim any extra color
            }
            // Reached only for values outside the enum, since every case returns.
            return 72;
        }

        /// <summary>
        /// Above JPX_MIN_PIX, the base ratio is scaled by the square root of pixels over
        /// JPX_HD_SCALE_MIN_PIX and clamped to 1..512; smaller images get fixed ratios. For
        /// example, High on 7000x10000 (70M pixels) gives a gain of about 1.414, and 22 × 1.414 =
        /// 31.1 truncates to 31.
        /// </summary>
        public static int getJpxRatio(ImageQuality quality, int width, int height)
        {
          // The product is computed in int before widening to long, so width times height must fit
          // in an int.
          long numberOfPixel = width * height;
          
          if (numberOfPixel > JPX_MIN_PIX)
          {
            int ratio = 0;
            switch (quality)
            {
              case ImageQuality.ImageQualityLow:
                ratio = 120;
                break;
              case ImageQuality.ImageQualityMedium:
                ratio = 60;
                break;
              case ImageQuality.ImageQualityHigh:
                ratio = 22;
                break;
              case ImageQuality.ImageQualityVeryHigh:
                ratio = 14;
                break;
            }
            float ratioGain;
            if (numberOfPixel > JPX_HD_SCALE_MIN_PIX)
              ratioGain = (float)Math.Sqrt((double)numberOfPixel / JPX_HD_SCALE_MIN_PIX);
          else
            ratioGain = 1;
            return (int)Math.Min(Math.Max(1, ratio * ratioGain),512);
          }
          else
          {
            switch (quality)
            {
              case ImageQuality.ImageQualityLow:
                return 30;
              case ImageQuality.ImageQualityMedium:
                return 20;
              case ImageQuality.ImageQualityHigh:
                return 12;
              case ImageQuality.ImageQualityVeryHigh:
                return 8;
            }
            // A value outside the enum gives 0 here, while the large-image branch clamps the same
            // case to 1.
            return 0;
          }
        }


        public static void setupCompressionSchemes(GdPicturePDF gdpicturePDF, GdPictureImaging gdpictureImaging, int version, int imageID)
        {
            int width = gdpictureImaging.GetWidth(imageID);
            int height = gdpictureImaging.GetHeight(imageID);

            if (Configuration.proEval)
            {
                // The watermark is drawn into the pixels themselves, so the compressed output
                // carries it; images below 24 bits get none.
                if (gdpictureImaging.GetBitDepth(imageID) >= 24) // draw a watermark on color images only
                {
                    // The font size follows the image width in inches: width / dpi × 96 / 50, at
                    // least 1. For example, 2480 px at 300 dpi gives 8.27 × 96 / 50 ≈ 15.9.
                    float fontSize = Math.Max(((width / gdpictureImaging.GetVerticalResolution(imageID)) * 96 / 50), 1);
                    gdpictureImaging.DrawTextBox(imageID, "PDF Reducer Demo", 0, 0, width, height, fontSize, TextAlignment.TextAlignmentCenter, FontStyle.FontStyleBold, System.Drawing.Color.Red, "Arial", false, true);
                }
            }

            PdfCompression bitonal, color;
            // Bitonal images use JBIG2 from version 1.5 up and CCITT G4 below that. Colour uses
            // JPEG 2000 only for 1.6 and above, with the option enabled and more than JPX_MIN_PIX
            // pixels.
            if (version >= (int)PdfVersion.PdfVersion16)
            {
                bitonal = PdfCompression.PdfImageJbig2Generic;
                if (Configuration.enableJPEG2000 && width * height > JPX_MIN_PIX)
                  color = PdfCompression.PdfImageJpeg2000;
                else
                  color = PdfCompression.PdfImageJpeg;
            }
            else if (version == (int)PdfVersion.PdfVersion15)
            {
                bitonal = PdfCompression.PdfImageJbig2Generic;
                color = PdfCompression.PdfImageJpeg;

            }
            else
            {
                bitonal = PdfCompression.PdfImageCCITT4;
                color = PdfCompression.PdfImageJpeg;
            }

            gdpicturePDF.SetCompressionForBitonalImage(bitonal);
            gdpicturePDF.SetCompressionForColorImage(color);
            // Only one quality setting applies per call: the JPEG 2000 ratio, or the JPEG quality,
            // which is lower for 256-level gray palettes.
            if (color == PdfCompression.PdfImageJpeg2000)
            {
              int ratio = getJpxRatio(Configuration.ImageQuality, width, height);
              gdpicturePDF.SetJpeg2000Quality(ratio);
            }
            else
              gdpicturePDF.SetJpegQuality(getJpegQuality(Configuration.ImageQuality, gdpictureImaging.HasGrayPalette256(imageID)));
        }
    }
}
