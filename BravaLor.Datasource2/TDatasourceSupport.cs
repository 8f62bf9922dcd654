using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace BravaLor.Datasource2
{
    public static class TDatasourceSupport
    {
        /// <summary>
        /// True for text without letters that has more than 7 digits making up over half of it, or that
        /// starts with + and has 9 to 15 digits.
        /// </summary>
        public static bool IsPhoneNumber(string aValue)
        {
            if (string.IsNullOrEmpty(aValue) || Regex.IsMatch(aValue, "[a-zA-Z]"))
            {
                return false;
            }
            int lDigits = Regex.Matches(aValue, "[0-9]").Count;
            int lPercentage = (int)Math.Round(100d * lDigits / aValue.Length);
            return (lDigits > 7 && lPercentage > 50) || (aValue.StartsWith("+") && lDigits > 8 && lDigits <= 15);
        }

        /// <summary>
        /// Writes the records as a gzip-compressed UTF-8 JSON array of {RusId, Number, Info} into a new
        /// file in aFolder, the bulk file that the host uploads to the Integration API. Returns the
        /// file's path, or "" when there was nothing to save or the file could not be written.
        /// </summary>
        public static string SaveBulkInsertFile(HashSet<TBulkInsertRecord> aRecords, string aFolder)
        {
            if (aRecords == null || aRecords.Count == 0)
            {
                return "";
            }
            string lFileName = Path.Combine(aFolder, string.Format("bulk-{0}.json.gz", Guid.NewGuid().ToString("N")));
            try
            {
                using (FileStream lFileStream = File.Create(lFileName))
                using (GZipStream lZipStream = new GZipStream(lFileStream, CompressionMode.Compress))
                using (StreamWriter lWriter = new StreamWriter(lZipStream, new UTF8Encoding(false)))
                {
                    JsonSerializer.CreateDefault().Serialize(lWriter, aRecords);
                }
                return lFileName;
            }
            catch
            {
                if (File.Exists(lFileName))
                {
                    File.Delete(lFileName);
                }
                return "";
            }
        }
    }
}
