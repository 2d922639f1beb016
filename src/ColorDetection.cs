using System;
using GdPicture12;

namespace pdfReducer
{
    static class ColorDetection
    {
        // How far a scanned pixel may stray from gray, or from pure black or white, and still count as such
        // (scanner noise). Images that are not scans must be exact.
        private const int SCAN_TOLERANCE = 24;

        // Looks at every pixel: an image that holds only gray becomes 8-bit gray, one that holds only black and
        // white becomes 1-bit. recompressed tells whether the image was changed.
        public static GdPictureStatus ColorReduction(int image, out bool recompressed, string fileName, string imageName, bool isScan)
        {
            recompressed = false;
            using (GdPictureImaging gdp = new GdPictureImaging())
            {
                if (gdp.GetBitDepth(image) == 1)
                    return GdPictureStatus.OK; // already bitonal

                int[] pixels = null;
                GdPictureStatus status = gdp.GetPixelArrayARGB(image, ref pixels, 0, 0, gdp.GetWidth(image), gdp.GetHeight(image));
                if (status != GdPictureStatus.OK)
                    return status;

                int tolerance = isScan ? SCAN_TOLERANCE : 0;
                bool bitonal = true;
                foreach (int argb in pixels)
                {
                    int r = (argb >> 16) & 0xFF, g = (argb >> 8) & 0xFF, b = argb & 0xFF;
                    if (Math.Max(r, Math.Max(g, b)) - Math.Min(r, Math.Min(g, b)) > tolerance)
                        return GdPictureStatus.OK; // colour: kept as it is

                    if (bitonal)
                    {
                        int luminance = (r + g + b) / 3;
                        bitonal = luminance <= tolerance || luminance >= 255 - tolerance;
                    }
                }

                if (bitonal)
                    status = gdp.ConvertTo1Bpp(image, 128);
                else if (!gdp.HasGrayPalette256(image))
                    status = gdp.ConvertTo8BppGrayScale(image);
                else
                    return GdPictureStatus.OK; // already 8-bit gray

                recompressed = status == GdPictureStatus.OK;
                return status;
            }
        }
    }
}
