/*
 * Stateless helpers used by the licensing and compression code: code-page 1252 encoding and RC4
 * for key checking, the MAC lookup sent for activation, size conversion, file deletion and
 * comparison, plus email and format checks.
 */
using System;
using System.IO;
using System.Net.Mail;
using System.Text.RegularExpressions;
using System.Management;
using System.Text;
using System.Xml.Serialization;
using GdPicture12;

namespace pdfReducer
{
    static class PdfReducerUtils
    {
        public static bool checkEmail(string email)
        {
            // Accepts a local part that starts and ends with a letter or digit, one or more domain
            // labels each ending in a dot, and a final label of 2 to 9 letters. A null argument
            // makes Regex throw.
            return Regex.IsMatch(email, @"^([0-9a-zA-Z]([-\.\w]*[0-9a-zA-Z])*@([0-9a-zA-Z][-\w]*[0-9a-zA-Z]\.)+[a-zA-Z]{2,9})$");
        }

        public static string UrlEncode(string text)
        {
            // EscapeDataString encodes a space as %20, which becomes + as in form encoding, while
            // a literal + stays %2B.
            return Uri.EscapeDataString(text).Replace("%20", "+");
        }

        public static byte[] GetBytes(string data)
        {
            // Characters that code page 1252 can't represent are replaced by the encoder's
            // fallback character instead of throwing.
            return Encoding.GetEncoding(1252).GetBytes(data); // to mimic AscB
        }

        /// <summary>
        /// RC4 key scheduling builds a 256-byte state, and its keystream is then XORed with the
        /// data, so the same call both encrypts and decrypts. An empty key or empty data returns
        /// false with Rc4Data set to null.
        /// </summary>
        public static bool RC4Decrypt(byte[] key, byte[] data, out byte[] Rc4Data)
        {
            int dataLen = data.Length;
            Rc4Data = new byte[dataLen];

            int KeyLen = key.Length;
            if (KeyLen == 0 || dataLen == 0)
            {
                Rc4Data = null;
                return false;
            }
            byte[] b1 = new byte[256];
            byte[] b2 = new byte[256];
            int tmp = 0;
            for (tmp = 0; tmp <= 255; tmp++)
            {
                b1[tmp] = (byte)tmp;
            }
            for (tmp = 0; tmp < 256; tmp++)
            {
                // Repeats the key to fill 256 bytes; for example, a 25-byte key fills positions 25
                // to 49 with its bytes again.
                b2[tmp] = key[tmp % KeyLen];
            }
            int j = 0;
            byte sPass;
            int index = 0;
            for (int i = 0; i < 256; i++)
            {
                index = (index + b1[i] + b2[i]) % 256;
                sPass = b1[i];
                b1[i] = b1[index];
                b1[index] = sPass;
            }
            j = 0; index = 0; tmp = 0;
            // Each data byte advances the keystream one step, so the output always has the same
            // length as the input.
            for (int iArraySwap = 0; iArraySwap < dataLen; iArraySwap++)
            {
                j = (j + 1) % 256;
                index = (index + b1[j]) % 256;
                sPass = b1[j];
                b1[j] = b1[index];
                b1[index] = sPass;
                Rc4Data[iArraySwap] = (byte)(b1[(b1[j] + b1[index]) % 256] ^ data[iArraySwap]);
            }
            return true;
        }

        /// <summary>
        /// Divides by powers of 1024 according to the unit code. Only MB is rounded to two places,
        /// so 1572864 bytes gives 1.5, and an unknown or null code returns the input unchanged.
        /// </summary>
        public static double ConvertSize(double bytes, string type)
        {
            double result = 0.0;

            try
            {
                switch (type)
                {
                    case "BY":
                        result = bytes;
                        break;
                    case "KB":
                        result = bytes / 1024;
                        break;
                    case "MB":
                        result = Math.Round(bytes / CalculateSquare(1024), 2);
                        break;
                    case "GB":
                        result = bytes / CalculateCube(1024);
                        break;
                    default:
                        result = bytes;
                        break;
                }

                return result;
            }
            catch (System.Exception oEx)
            {
                Console.WriteLine(oEx.Message);
                return 0;
            }
        }

        public static double CalculateSquare(int number)
        {
            return Math.Pow(number, 2);
        }

        public static double CalculateCube(int number)
        {
            return Math.Pow(number, 3);
        }

        /// <summary>
        /// Scans every adapter configuration and keeps the address with the most characters left
        /// after removing "00" pairs, with ties going to the later adapter. Returns an empty string
        /// when WMI fails or no adapter reports an address.
        /// </summary>
        public static string GetMacAddress()
        {
            // Bug fix, in case macAddress field is NULL or empty find its counter part
            string macAddress = "";
            try
            {
                using (ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration"))
                {
                    foreach (ManagementObject mo in mc.GetInstances())
                    {
                        if (mo["MacAddress"] != null)
                        {
                            // Colons are stripped and letters upper-cased, so "00:1a:2b" becomes
                            // "001A2B".
                            string newMac = mo["MacAddress"].ToString().Trim().ToUpper().Replace(":", "");

                            if (String.IsNullOrEmpty(macAddress))
                                macAddress = newMac;
                            else if (macAddress.Replace("00", "").Length <= newMac.Replace("00", "").Length)
                                macAddress = newMac;
                            mo.Dispose();
                        }
                    }
                }
            }
            catch
            {
            }

            return macAddress;
        }


        /// <summary>
        /// The read-only flag is cleared first because FileInfo.Delete refuses read-only files.
        /// </summary>
        public static void deleteFileEx(String path)
        {
            FileInfo file = new FileInfo(path);
            if (file.IsReadOnly)
                file.IsReadOnly = false; // remove read only flag
            file.Delete();
        }

        /// <summary>
        /// Full paths are compared after upper-casing, so relative and absolute forms of the same
        /// file match. It throws only when neither path exists, so a single missing file still gets
        /// compared.
        /// </summary>
        public static bool samePath(String path1, String path2)
        {
            FileInfo file1 = new FileInfo(path1);
            FileInfo file2 = new FileInfo(path2);
            if (!file1.Exists && !file2.Exists)
                throw new FileNotFoundException();

            return file1.FullName.ToUpper() == file2.FullName.ToUpper();
        }

        public static bool isOneOf(DocumentFormat[] data, DocumentFormat candidate)
        {
            foreach (var df in data)
                if (df == candidate)
                    return true;

            return false;
        }
    }
}
