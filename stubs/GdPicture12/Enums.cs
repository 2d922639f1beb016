// Stand-in for the GdPicture12 imaging SDK, which can't be had here: its enums, licence check
// and file-format detection. Nothing here is handed on to another library; the licence check
// never accepts a key.
using System;
using System.IO;

namespace GdPicture12
{
    public enum GdPictureStatus
    {
        OK = 0,
        GenericError,
        InvalidParameter,
        FileNotFound,
        FileFormatNotSupported,
        UnsupportedEncoding,
        Aborted
    }

    public enum DocumentFormat
    {
        DocumentFormatUnknown = 0,
        DocumentFormatPDF,
        DocumentFormatTIFF,
        DocumentFormatJPEG,
        DocumentFormatPNG,
        DocumentFormatBMP,
        DocumentFormatGIF
    }

    public enum PdfCompression
    {
        PdfImageJpeg,
        PdfImageJpeg2000,
        PdfImageJbig2Generic,
        PdfImageCCITT4
    }

    public enum PdfImageMaskType
    {
        PdfImageMaskNone,
        PdfImageMaskColorKey,
        PdfImageMaskStencil,
        PdfImageMaskSoft
    }

    public enum PdfAdvancedImageCompression
    {
        PdfAdvancedImageCompressionAuto,
        PdfAdvancedImageCompressionSmartFilters,
        PdfAdvancedImageCompressionMixedRaster
    }

    public enum PdfMeasurementUnit
    {
        PdfMeasurementUnitPoint
    }

    public enum PdfOrigin
    {
        PdfOriginLowerLeft
    }

    public enum TextAlignment
    {
        TextAlignmentCenter
    }

    public enum FontStyle
    {
        FontStyleBold
    }

    // The SDK's licence check. The stand-in has no licensing of its own and accepts no key.
    public class LicenseManager
    {
        public bool RegisterKEY(string key)
        {
            return false;
        }
    }

    /// <summary>
    /// Only PDF, TIFF, JPEG, PNG, BMP and GIF are told apart here, by extension or by the first
    /// bytes, and anything else gives DocumentFormatUnknown. The SDK itself recognizes many more
    /// document and image formats.
    /// </summary>
    public static class GdPictureDocumentUtilities
    {
        public static DocumentFormat GetDocumentFormatFromFileName(string path)
        {
            switch ((Path.GetExtension(path) ?? "").ToLowerInvariant())
            {
                case ".pdf": return DocumentFormat.DocumentFormatPDF;
                case ".tif":
                case ".tiff": return DocumentFormat.DocumentFormatTIFF;
                case ".jpg":
                case ".jpeg":
                case ".jpe":
                case ".jfif": return DocumentFormat.DocumentFormatJPEG;
                case ".png": return DocumentFormat.DocumentFormatPNG;
                case ".bmp":
                case ".dib": return DocumentFormat.DocumentFormatBMP;
                case ".gif": return DocumentFormat.DocumentFormatGIF;
                default: return DocumentFormat.DocumentFormatUnknown;
            }
        }

        // Judges by the first bytes of the file; an unreadable file is unknown.
        public static DocumentFormat GetDocumentFormat(string path)
        {
            byte[] b = new byte[8];
            try
            {
                using (FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    fs.Read(b, 0, b.Length);
            }
            catch (Exception)
            {
                return DocumentFormat.DocumentFormatUnknown;
            }
            if (Starts(b, '%', 'P', 'D', 'F'))
                return DocumentFormat.DocumentFormatPDF;
            if (Starts(b, 'I', 'I', 42, 0) || Starts(b, 'M', 'M', 0, 42))
                return DocumentFormat.DocumentFormatTIFF;
            if (Starts(b, 0xFF, 0xD8))
                return DocumentFormat.DocumentFormatJPEG;
            if (Starts(b, 0x89, 'P', 'N', 'G', 13, 10, 26, 10))
                return DocumentFormat.DocumentFormatPNG;
            if (Starts(b, 'B', 'M'))
                return DocumentFormat.DocumentFormatBMP;
            return Starts(b, 'G', 'I', 'F', '8') ? DocumentFormat.DocumentFormatGIF : DocumentFormat.DocumentFormatUnknown;
        }

        private static bool Starts(byte[] data, params int[] signature)
        {
            for (int i = 0; i < signature.Length; i++)
                if (data[i] != signature[i])
                    return false;
            return true;
        }
    }
}
