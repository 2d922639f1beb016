/*
 * Finds, checks and stores the product's license key. getAppKey looks in four registry locations
 * and then in license.txt beside the executable. The registry path depends on whether Windows is a
 * server edition and on the file's major version. Demo keys are keys that start with "0" and that
 * LicenseManager.RegisterKEY accepts. Registering one sets Configuration.proEval and writes the
 * key to every registry location it can. unlock checks a 33-character key's digit checksums and an
 * RC4-transformed block to choose an edition, while webRegistration asks an online activation
 * server about the key and this machine's MAC address.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Windows.Forms;
using GdPicture12;
using System.Management;

namespace pdfReducer
{
    static class licensing
    {
        private const string LICENSE_KEY_ENTRY = "LicenseKey";

        /// <summary>
        /// Search order is current user, then local machine, each first under Software and then
        /// under Software\Wow6432Node. Errors such as denied access are swallowed so that the next
        /// location is tried, and the first sub-key that opens is the one used.
        /// </summary>
        public static string getAppKey()
        {
            RegistryKey regKey = null;
            try { regKey = Registry.CurrentUser.OpenSubKey(getRegistryKey(false)); } catch { }
            if (regKey == null)
                try { regKey = Registry.CurrentUser.OpenSubKey(getRegistryKey(true)); } catch { };
            if (regKey == null)
                try { regKey = Registry.LocalMachine.OpenSubKey(getRegistryKey(false)); } catch { }
            if (regKey == null)
                try { regKey = Registry.LocalMachine.OpenSubKey(getRegistryKey(true)); } catch { };
            if (regKey != null)
                return regKey.GetValue(LICENSE_KEY_ENTRY).ToString();

            // Reached only when no registry sub-key could be opened; returns an empty string when
            // the file is missing, and its trimmed text otherwise.
            string fileName = AppDomain.CurrentDomain.BaseDirectory + "license.txt";
            if (File.Exists(fileName))
                return File.ReadAllText(fileName).Trim();
            else
                return "";
        }

        public static bool isRegisteredEval()
        {
            return isValidDemokey(getAppKey());
        }
        public static bool isValidDemokey(string key)
        {
            // && short-circuits, so RegisterKEY runs only for non-blank keys whose trimmed text
            // starts with "0"; it receives the untrimmed key.
            return !string.IsNullOrWhiteSpace(key) && key.Trim().StartsWith("0") && new LicenseManager().RegisterKEY(key);
        }
        public static bool registerDemoKey(string key)
        {
            if (isValidDemokey(key))
            {
                // The flag is set before the write, so it stays set even if every registry write
                // fails; setupCompressionSchemes reads it to watermark colour images.
                Configuration.proEval = true;
                return RegisterLic2Registery(key);
            }
            return false;
        }

        /// <summary>
        /// Returns false only when the server replies with a REJECTED message, or when the server
        /// can't be reached in registration mode for a non-server license. Every other reply counts
        /// as success.
        /// </summary>
        public static bool webRegistration(string key, bool registrationMode, bool serverLic)
        {
            // check on webserver activation server
            string mac = PdfReducerUtils.GetMacAddress();

            // Creating the request sends nothing; the call happens at GetResponse inside the try,
            // so network failures end up in the catch below.
            WebRequest req = WebRequest.Create("http://www.ralverio.example/licensing/check_licopdr.php?key=" + key + "&mac=" + mac);

            try
            {
                string response = new StreamReader(req.GetResponse().GetResponseStream()).ReadToEnd().Trim();

                if (response.StartsWith("REJECTED"))
                {
                    // The reply's last character chooses the message. For example, "REJECTED1"
                    // shows the already-registered text, while a bare "REJECTED" ends in "D" and
                    // falls to the default.
                    switch (response.Substring(response.Length - 1))
                    {
                        case "1":
                            MessageBox.Show("This license has already been registered on another machine. Please contact the RALVERIO sales team to reset the activation through http://www.ralverio.example/contact", "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        case "2":
                            MessageBox.Show("This license key is unknown by RALVERIO. To activate it please contact our sales support through http://www.ralverio.example/contact", "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        case "3":
                            MessageBox.Show("This license key is black listed by RALVERIO. To activate it please contact our sales support through http://www.ralverio.example/contact", "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                        default:
                            MessageBox.Show("Can not register this license. Please contact the RALVERIO sales team through http://www.ralverio.example/contact", "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            break;
                    }
                    return false;
                }
            }
            catch
            {
                // Outside registration mode, or for server licenses, an unreachable server is
                // tolerated and the method returns true.
                if (registrationMode && !serverLic)
                {
                    MessageBox.Show("Can't reach the licensing server (error 2). Please try again or contact the RALVERIO sales team through http://www.ralverio.example/contact", "error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }
            return true;
        }

         /// <summary>
         /// Returns Unknown unless the trimmed key has exactly 33 characters, passes every check
         /// and starts with "7" followed by one of the two edition codes. Non-digit characters
         /// where numbers are parsed make Parse throw, and that exception reaches the caller.
         /// </summary>
         public static PdfReducerLicense unlock(string sKey)
        {
            PdfReducerLicense license = PdfReducerLicense.Unknown;
            // Both arrays are used from index 1. d[2..15] hold the single digits at key positions
            // 1 to 14, d[16..20] hold the two-digit groups at positions 15 to 24, and
            // dChecksum[1..4] hold the values d[16..19] must equal.
            double[] d = new double[21];
            int i = 0;
            double[] dChecksum = new double[5];
            bool bSecTest = false;
            byte[] rc4key = new byte[5];

            if (sKey.Trim().Length == 33)
            {
                for (i = 2; i <= 15; i++)
                {
                    d[i] = Double.Parse(sKey.Trim().Substring(i - 1, 1));
                    dChecksum[1] += d[i];
                }

                // Key positions 25 to 32 give four two-digit bytes; a pair above 255 makes
                // byte.Parse throw. The fifth byte stays zero.
                rc4key[0] = byte.Parse(sKey.Trim().Substring(25, 2));
                rc4key[1] = byte.Parse(sKey.Trim().Substring(27, 2));
                rc4key[2] = byte.Parse(sKey.Trim().Substring(29, 2));
                rc4key[3] = byte.Parse(sKey.Trim().Substring(31, 2));

                //decrypt secret zone
                byte[] rc4data;
                // RC4Decrypt takes the key first, so the first 25 characters act as the RC4 key
                // and the five-byte rc4key array is the data that gets transformed. rc4data
                // therefore always has five bytes, of which bytes 0 to 3 are checked below.
                PdfReducerUtils.RC4Decrypt(PdfReducerUtils.GetBytes(sKey.Trim().Substring(0, 25)), rc4key, out rc4data);

                dChecksum[4] = d[9] + (d[15] - d[13]);

                d[19] = Double.Parse(sKey.Trim().Substring(21, 2));
                d[20] = Double.Parse(sKey.Trim().Substring(23, 2));
                d[16] = Double.Parse(sKey.Trim().Substring(15, 2));
                d[18] = Double.Parse(sKey.Trim().Substring(19, 2));
                d[17] = Double.Parse(sKey.Trim().Substring(17, 2));
                dChecksum[2] = d[8] + (d[10] - d[11]);
                // Taking the modulo by d[14] + 1 means a zero digit never divides by zero. For
                // example, d[12]=7, d[14]=3 and d[7]=2 give 7 % 4 + 4 = 7.
                dChecksum[3] = (d[12] % (d[14] + 1) + (d[7] * 2));

                bSecTest = true;

                // Matches d[16] against the sum of the fourteen digits and d[17] to d[19] against
                // the mixed expressions; d[20] is checked separately below.
                for (i = 1; i <= 4; i++)
                {
                    if (d[15 + i] != dChecksum[i])
                        bSecTest = false;
                }

                if (bSecTest)
                {
                    // With a leading 0, d[20] must be 8 or 7 times d[12]. Any other leading digit
                    // needs exactly twice d[12] and a first transformed byte of 12.
                    if (Double.Parse(sKey.Trim().Substring(0, 1)) == 0)
                    {
                        if ((d[20] != d[12] * 8) && (d[20] != d[12] * 7))
                            bSecTest = false;
                    }
                    else
                    {
                        if ((d[20] == d[12] * 2))
                            bSecTest = (rc4data[0] == 12);
                        else
                            bSecTest = false;
                    }

                    // These offsets index the untrimmed key, so they hold only when it has no
                    // leading whitespace. The non-short-circuit & evaluates all three comparisons.
                    if (bSecTest)
                        bSecTest = ((rc4data[1] == byte.Parse(sKey.Substring(8, 2))) & (rc4data[2] == byte.Parse(sKey.Substring(10, 2))) & (rc4data[3] == byte.Parse(sKey.Substring(12, 2))));
                }

                if (bSecTest)
                {
                    string sProductCode = sKey.Trim().Substring(0, 1);
                    // Keys that pass the checks but start with another digit, including the "0"
                    // demo keys, still return Unknown.
                    if (sProductCode == "7")
                    {
                        string sEdition = sKey.Substring(1, 3);
                        if (sEdition == "717")
                            license = PdfReducerLicense.Desktop;
                        else if (sEdition == "617")
                            license = PdfReducerLicense.Server;
                    }
                }
            }
            return license;
        }

        /// <summary>
        /// The edition follows the running OS, not the key. Appending the major version means a new
        /// major version reads and writes a different sub-key.
        /// </summary>
        private static string getRegistryKey(bool Wow6432Node)
        {
            string basePath = Wow6432Node ? "Software\\Wow6432Node" : "Software";
            switch (OS.IsWindowsServer() ? PdfReducerLicense.Server : PdfReducerLicense.Desktop)
            {
                case PdfReducerLicense.Desktop:
                    return basePath + "\\Ralverio\\PDF Reducer Pro Desktop " + AssemblyUtilities.GetMajorVersion();
                case PdfReducerLicense.Server:
                    return basePath + "\\Ralverio\\PDF Reducer Pro Server " + AssemblyUtilities.GetMajorVersion();
                default:
                    throw new Exception("Can't determine edition.");
            }
        }

        /// <summary>
        /// The non-short-circuit | tries all four writes even after one succeeds, and returns true
        /// if any write succeeded.
        /// </summary>
        public static bool RegisterLic2Registery(string licenseKey)
        {
            return RegisterLic2Registery(Microsoft.Win32.Registry.CurrentUser, getRegistryKey(false), licenseKey) |
                RegisterLic2Registery(Microsoft.Win32.Registry.CurrentUser, getRegistryKey(true), licenseKey) |
                RegisterLic2Registery(Microsoft.Win32.Registry.LocalMachine, getRegistryKey(false), licenseKey) |
                RegisterLic2Registery(Microsoft.Win32.Registry.LocalMachine, getRegistryKey(true), licenseKey);
        }

        private static bool RegisterLic2Registery(RegistryKey registry, string subKey, string licenseKey)
        {
            try
            {
                // Deleting first discards any other values left in the sub-key; passing false
                // means a missing sub-key raises no exception.
                registry.DeleteSubKey(subKey, false);
                RegistryKey regKey = registry.CreateSubKey(subKey);
                regKey.SetValue(LICENSE_KEY_ENTRY, licenseKey, RegistryValueKind.String);
                regKey.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
