/*
 * Provides helpers for type lookup, per-data-source password storage, EC name encoding and a
 * date-based license key. Passwords are AES-encrypted with Globals.PwdSeed and stored under a
 * current-user registry key. The license value "KeepAlways" is kept in one of two places: a
 * local-machine registry key, or a file in the user preference directory when the current-user key
 * cannot be written. SetValue and GetLicValue both pick the store through UseRegistry, so they
 * always agree on it. IsLicensed reads the value, writes a 31-day trial key on first use, and
 * otherwise passes it to Validate. CheckBeforeStart turns the resulting code into a start
 * decision.
 */
using System;
using System.IO;
using System.Reflection;
using System.Globalization;
using Microsoft.Win32;

using FDOAddIn.MS32;

namespace FDOAddIn.Common
{
    public static class Helper
    {
        private const string RegistryPwdPrefix = @"HKEY_CURRENT_USER\SOFTWARE\";
        private const string RegistryLicPrefix = @"HKEY_LOCAL_MACHINE\SOFTWARE\";
        private const string RegistryPwdPath = @"Welrelix Consulting\FDO\Data Sources";
        private const string RegistryLicPath = @"Welrelix Consulting\FDO\Basic";
        private static string fileLicName = "ecnecilodf.dat";
        private static string myFormat = "ffffMM78yyffddmm";

        /// <summary>
        /// Compares simple type names without namespaces across every type in this assembly. If
        /// GetTypes fails, the error is shown and false is returned.
        /// </summary>
        public static bool DoesClassExist(string className)
        {
            bool doesExist = false;
            try
            {
                Assembly asm = typeof(Helper).Assembly;
                if (className == null)
                    className = "NonExistingClass";
                foreach (Type t in asm.GetTypes())
                {
                    if (t.Name.Equals(className))
                        doesExist = true;
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "DoesClassExist: " + e.Message);
            }
            return doesExist;
        }

        public static void SavePassword(string dataSource, string password)
        {
            try
            {
                // Null or empty arguments only produce a debug message. The registry value name is
                // the data source name itself.
                if (dataSource != null && password != null && dataSource.Length > 0 && password.Length > 0)
                {
                    string encryptedPassword = Crypto.EncryptStringAES(password, Globals.PwdSeed);
                    Registry.SetValue(RegistryPwdPrefix + RegistryPwdPath, dataSource, encryptedPassword);
                }
                else
                {
                    DgnHelper.ShowMessage(MessagePriority.Debug, "SavePassword: Illegal parameters");
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "SavePassword: " + e.Message);
            }
        }

        /// <summary>
        /// Returns an empty string when nothing is stored, when the arguments are empty, or when
        /// decryption fails.
        /// </summary>
        public static string GetPassword(string dataSource)
        {
            string password = String.Empty;
            object obj = null;
            try
            {
                if (dataSource != null && dataSource.Length > 0)
                {
                    string encrypted = String.Empty;
                    obj = Registry.GetValue(RegistryPwdPrefix + RegistryPwdPath, dataSource, String.Empty);
                    // Registry.GetValue returns null when the key itself is absent, so only then
                    // is the Wow6432Node path tried. A key that exists but lacks the value yields
                    // the empty default instead.
                    if (obj == null)
                        encrypted = (string)Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Wow6432Node\" + RegistryPwdPath, dataSource, String.Empty);
                    else
                        encrypted = (string)obj;
                    if (encrypted != null && encrypted.Length > 0)
                        password = Crypto.DecryptStringAES(encrypted, Globals.PwdSeed);
                }
                else
                    DgnHelper.ShowMessage(MessagePriority.Debug, "GetPassword: Illegal parameters");
            }
            catch (Exception ex)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetPassword: " + ex.Message);
            }
            return password;
        }

        /// <summary>
        /// GetLicValue catches its own errors and can return null, which is passed through
        /// unchanged. The fallback text only appears when an exception escapes.
        /// </summary>
        public static string GetCurrentLicense()
        {
            string currentLic = "NO LICENSE";
            try
            {
                currentLic = GetLicValue("KeepAlways");
            }
            catch
            {
                currentLic = "NO LICENSE";
            }
            return currentLic;
        }

        /// <summary>
        /// Without encodeForEC the input is returned unchanged. With it, the name is EC-encoded and
        /// the four characters after each "__x" are upper-cased. For example, "a__x00e9__b" becomes
        /// "a__x00E9__b". Fewer than four characters after a marker makes Substring throw.
        /// </summary>
        public static string MakeStringAlphaNumericOnly(string str, bool encodeForEC = false)
        {
            string output = str;
            if (encodeForEC)
            {
                Bentley.ECObjects.Schema.ECNameValidation.EncodeToValidName(ref output);

                // correct uppercase encodings
                int pos = output.IndexOf("__x");
                while(pos != -1) 
                {
                  string uppercaseEncoding = output.Substring(pos + 3, 4);
                  output = output.Substring(0, pos + 3) + uppercaseEncoding.ToUpper() + output.Substring(pos + 7);
                  // Searching resumes past the current marker so the same occurrence is not
                  // matched again.
                  pos = output.IndexOf("__x", pos + 3);
                }
            }
            return output;
        }

        /// <summary>
        /// Passing true lets the very first run create a trial key. Codes 0 and 1 allow start; 2
        /// and -1 show the dialog.
        /// </summary>
        public static bool CheckBeforeStart()
        {
            bool doStart = false;
            bool isWriter = false;
            int ret = IsLicensed(true, out isWriter);
            if (ret == 0 || ret == 1)
                doStart = true;
            else
            {
                DgnHelper.ShowMessage(MessagePriority.Information, "Cannot validate license key.\nPlease visit http://www.welrelix.se to purchase a licens.", String.Empty, MessageAlert.Dialog);
            }
            Globals.UseWriter = isWriter;
            return doStart;
        }

        public static int IsLicensed(bool initiate, out bool isWriter)
        {
            string licKey = "KeepAlways";
            isWriter = false;
            string lic;
            int retVal = -1;

            try
            {
                lic = GetLicValue(licKey);
            }
            catch (Exception)
            {
                lic = null;
            }

            try
            {
                // The trial key is written only when nothing is stored and initiate is set. If the
                // write fails, the method returns -1.
                if (String.IsNullOrEmpty(lic) && initiate)
                { // first time use
                    DateTime expiryDate = DateTime.Today;
                    expiryDate = expiryDate.AddDays(31.0);
                    // The expiry date is today plus 31 days, rendered with myFormat so that
                    // Validate can later extract it.
                    if (SetValue(licKey, expiryDate.ToString(myFormat)))
                        retVal = 1;
                }
                else if (lic != null)
                {
                    retVal = Validate(lic, out isWriter);
                }
            }
            catch
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "CheckBeforeStart: Cannot validate license key.");
            }
            return retVal;
        }

        /// <summary>
        /// Probes write access by writing the "Writable" value under the current-user password key,
        /// which creates that key as a side effect. A true result selects the registry as the
        /// license store.
        /// </summary>
        private static bool UseRegistry()
        {
            try
            {
                Registry.SetValue(RegistryPwdPrefix + RegistryPwdPath, "Writable", 1);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns false when the chosen store cannot be written. The file branch overwrites the
        /// whole file with a single key=value line.
        /// </summary>
        private static bool SetValue(string key, string value)
        {
            bool doSet = false;
            if (UseRegistry())
            {
                string path = null;
                try
                {
                    path = RegistryLicPrefix + RegistryLicPath;
                    Registry.SetValue(path, key, value);
                    doSet = true;
                }
                catch
                {
                    DgnHelper.ShowMessage(MessagePriority.Error, "SetLicValue: Cannot write to " + path);
                }
            }
            else
            {
                try
                {
                    string path = DgnHelper.GetCfgVariable("$(_USTN_HOMEPREFS)") + fileLicName;
                    StreamWriter file = new StreamWriter(path);
                    file.WriteLine(key + "=" + value);
                    file.Close();
                    doSet = true;
                }
                catch
                {
                    DgnHelper.ShowMessage(MessagePriority.Error, "SetLicValue: Cannot write to file");
                }
            }
            return doSet;
        }

        /// <summary>
        /// The new value must match myFormat's length. Its date is read from the same character
        /// positions Validate uses, and only a date after today is stored. Parse errors are caught
        /// and reported as an illegal license.
        /// </summary>
        public static bool UpdateLicValue(string newValue)
        {
            bool success = false;
            try
            {
                if (newValue == null || newValue.Length == 0)
                {
                    DgnHelper.ShowMessage(MessagePriority.Error, "Missing parameter");
                    return success;
                }
                if (newValue.Length != myFormat.Length)
                {
                    DgnHelper.ShowMessage(MessagePriority.Error, "Illegal parameter");
                    return success;
                }
                else
                {
                    // The empty culture name gives the invariant culture. A TwoDigitYearMax of
                    // 2099 maps every two-digit year into 2000–2099, so "43" parses as 2043.
                    CultureInfo provider = new CultureInfo(String.Empty);
                    provider.Calendar.TwoDigitYearMax = 2099;
                    DateTime validDate = DateTime.ParseExact(newValue.Substring(8, 2) + "-" + newValue.Substring(4, 2) + "-" + newValue.Substring(12, 2), "yy-MM-dd", provider);
                    if (DateTime.Today.CompareTo(validDate) < 0)
                    {
                        if (SetValue("KeepAlways", newValue))
                        {
                            DgnHelper.ShowMessage(MessagePriority.Information, "License information updated");
                            success = true;
                        }
                    }
                    else
                    {
                        DgnHelper.ShowMessage(MessagePriority.Error, "Illegal license");
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "UpdateValue: Illegal license " + e.Message);
            }
            return success;
        }

        /// <summary>
        /// Returns null when the value is missing or the store cannot be read.
        /// </summary>
        private static string GetLicValue(string key)
        {
            string theVal = null;
            object obj = null;
            try
            {
                if (UseRegistry())
                {
                    obj = Registry.GetValue(RegistryLicPrefix + RegistryLicPath, key, String.Empty);
                    if (obj == null)
                        theVal = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\" + RegistryLicPath, key, String.Empty).ToString();
                    else
                        theVal = obj.ToString();
                }
                else
                {
                    string path = DgnHelper.GetCfgVariable("$(_USTN_HOMEPREFS)") + fileLicName;
                    string content = File.ReadAllText(path);
                    // Lines are split only on '\n', and keys are compared case-insensitively. A
                    // line with more than one '=' splits into more than two parts and is skipped.
                    string[] lines = content.Split(new char[] { '\n' });
                    foreach (string line in lines)
                    {
                        string[] parts = line.Split(new char[] { '=' });
                        if (parts.Length == 2 && parts[0].Equals(key, StringComparison.CurrentCultureIgnoreCase))
                        {
                            theVal = parts[1];
                            break;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "GetValue: " + e.Message);
            }
            return theVal;
        }

        /// <summary>
        /// Returns 0 when more than 31 days remain, 1 for 0 to 31 days, and 2 once the date has
        /// passed. For example, 40 days left gives 0, 10 gives 1, and yesterday gives 2. Any parse
        /// failure, including too short a string, leaves -1.
        /// </summary>
        private static int Validate(string theValue, out bool isWriter)
        {
            int retVal = -1;
            isWriter = false;
            try
            {
                if (theValue != null)
                {
                    CultureInfo provider = new CultureInfo(String.Empty);
                    provider.Calendar.TwoDigitYearMax = 2099;
                    string ww = theValue.Substring(6, 2);
                    // The date is parsed before the length check, so a malformed value throws here
                    // and ends with -1.
                    DateTime theDate = DateTime.ParseExact(theValue.Substring(8, 2) + "-" + theValue.Substring(4, 2) + "-" + theValue.Substring(12, 2), "yy-MM-dd", provider);
                    if (theValue.Length == myFormat.Length)
                    {
                        // ts.Days counts whole days from today until the expiry date, and is
                        // negative once that date is past.
                        TimeSpan ts = theDate - DateTime.Today;
                        if (ts.Days > 31)
                            retVal = 0;
                        else if (ts.Days < 0)
                            retVal = 2;
                        else
                        {
                            if (ts.Days < 32)
                                retVal = 1;
                            else
                                retVal = 0;
                        }
                    }
                }
                else
                    retVal = -1;
            }
            catch
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "Validate: Cannot validate license key.");
            }
            return retVal;
        }

        /// <summary>
        /// Shows 50 random dates as information messages. Output always uses myFormat, whatever
        /// format is passed in.
        /// </summary>
        public static void Generate(string format)
        {
            format = myFormat;
            try
            {
                CultureInfo provider = new CultureInfo(String.Empty);
                provider.Calendar.TwoDigitYearMax = 2099;

                Random random = new Random();
                for (int i = 0; i < 50; i++)
                {
                    // Random.Next excludes its upper bound, so years run 43–98, which this
                    // calendar maps to 2043–2098.
                    int year = random.Next(43, 99);
                    int month = random.Next(1, 12);
                    int day = random.Next(1, 28);
                    DateTime d4 = DateTime.ParseExact(year + "-" + month + "-" + day, "yy-M-d", provider);
                    // Adds between 1 and about 1000 seconds, so the time-of-day parts of the
                    // formatted value are not all zero.
                    int milliseconds = random.Next(1000, 1000000);
                    d4 = d4.AddMilliseconds(milliseconds);
                    string value = d4.ToString(format);
                    DgnHelper.ShowMessage(MessagePriority.Information, value);
                }
            }
            catch (Exception e)
            {
                DgnHelper.ShowMessage(MessagePriority.Error, "Generate: " + e.Message);
            }
        }
    }
}
