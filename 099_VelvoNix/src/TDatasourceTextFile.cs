/*
 * Reads a delimited text file as a datasource, splitting each line into trimmed columns by a field
 * separator, with an optional bracket pair that lets a field contain the separator.
 * InitializeDatasource loads JSON settings. It takes the separator and text delimiter from those
 * settings or detects them by sampling the file, then decides whether the first line is a header.
 * Every later parse depends on these three shared fields. CreateDatasourceFields builds one field
 * per column of the first line and types it by sampling values, while AddDatasourceRows pages
 * through the file by line index. The file is reopened and re-read for each detection, count and
 * page.
 */
using BravaLor.Datasource2;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using static BravaLor.Datasource2.TDatasourceBase;

namespace VelvoNix
{
    /// <summary>
    /// Start and end characters that enclose one field; both can be the same character, as when a
    /// single text delimiter is configured.
    /// </summary>
    public class TBracketPair
    {
        public char StartDelimiter { get; set; }
        public char EndDelimiter { get; set; }
    }



    /// <summary>
    /// Shape of the JSON settings; only the first character of FieldSeparator and TextDelimiter is
    /// used, and an empty or missing one makes initialization detect it from the file instead.
    /// </summary>
    public class TTextFileDatasourceSettings
    {
        public string FileName { get; set; }
        public string FieldSeparator { get; set; }
        public string TextDelimiter { get; set; }
    }




    /// <summary>
    /// Candidate separators tried by detection; each value is cast straight to the char it is
    /// compared with, so the numbers must remain character codes.
    /// </summary>
    public enum TTextFileDatasourceFieldSeparatorEnum
    {
        Comma = 44,
        Semicolon = 59,
        Tab = 9
    }




    public class TDatasourceTextFile : TDatasourceBase
    {
        private TTextFileDatasourceSettings mSettings;
        private char mFieldSeparator;
        /// <summary>
        /// Replaced by the detected pair during initialization, which may be null; a null pair
        /// turns off bracket handling when lines are parsed.
        /// </summary>
        private TBracketPair mTextDelimiters = new TBracketPair();
        /// <summary>
        /// Set last during initialization; it shifts the start index, the total and the field
        /// labels by one header line.
        /// </summary>
        private Boolean mFirstLineContainsHeaders;

        protected override Boolean AddDatasourceRows(ref int aIndex, Int32 aRequestSize, int? aTotal, List<String[]> aList)
        {   // aIndex is [0..].

            try
            {   // Get the next so many unparsed lines.
                // Each page reopens the file and skips from its start, so later pages take longer
                // to reach.
                var linesSubset = File.ReadLines(mSettings.FileName, Encoding.Default).Skip(aIndex).Take(aRequestSize).ToList();
                if (linesSubset.Count() > 0)
                {   // There are lines to process.
                    foreach (var line in linesSubset)
                    {   // Process each line.
                        var columns = this.GetLineColumns(line);
                        if (columns != null)
                        {   // Add non-null lines.
                            aList.Add(columns);
                        }
                    }
                    // Advance the index.
                    aIndex += linesSubset.Count();
                    // Signal any lines were read.
                    return true;
                }
            }
            catch
            {
                Failed = true;
                // No lines were read.
                return false;
            }
            // No lines were read.
            return false;
        }



        /// <summary>
        /// Decides whether a column holds phone numbers, first from keywords in its header when
        /// there is one, otherwise by sampling up to aCheckLinesCount lines and requiring at least
        /// 10% of them to pass IsPhoneNumber. Any exception is logged and treated as not a phone
        /// column.
        /// </summary>
        protected Boolean ColumnContainsPhoneNumbers(int aColumn, int aCheckLinesCount)
        {
            try
            {
                FireLogEvent(TDatasourceLogLevelEnum.Debug,
                    String.Format("Determine if column {0} contains phonenumbers in {1} records.", aColumn, aCheckLinesCount));

                // The query is deferred, so Count, First and the later Skip each re-read the file.
                // Take runs before the empty-line filter, so fewer than aCheckLinesCount lines may
                // remain.
                var linesSubset = File.ReadLines(mSettings.FileName, Encoding.Default).Take(aCheckLinesCount).Where(l => !String.IsNullOrEmpty(l));
                int linesCount = linesSubset.Count();
                int checkColumnStart = 0;
                if (this.mFirstLineContainsHeaders)
                {   // Strip header.
                    checkColumnStart++;
                    // Detect from the headers.
                    var headerLine = linesSubset.First();
                    var headerColumns = this.GetLineColumns(headerLine);
                    // A header row too short for this column falls through to value sampling.
                    if (headerColumns != null && headerColumns.Length > aColumn)
                    {   // Header OK.
                        FireLogEvent(TDatasourceLogLevelEnum.Debug,
                            String.Format("Column {0} {1}", aColumn, headerColumns[aColumn].ToString()));
                        var headerColumnText = headerColumns[aColumn].ToLower();
                        // Exclusion words are tested before phone words, so a header such as
                        // "Phone Code" returns false.
                        if (headerColumnText.Contains("id") ||
                            headerColumnText.Contains("code") ||
                            headerColumnText.Contains("date") ||
                            headerColumnText.Contains("datum"))
                        {   // Cannot be a phone number.
                            FireLogEvent(TDatasourceLogLevelEnum.Debug,
                                String.Format("Column probably contains an id or code."));
                            return false;
                        }
                        // Words with a leading space need a word before them: " number" matches
                        // "account number" but not a header that is just "number".
                        if (headerColumnText.Contains("phone") ||
                            headerColumnText.Contains("fax") ||
                            headerColumnText.Contains("mobile") ||
                            headerColumnText.Contains(" number") ||
                            headerColumnText.Contains("telefoon") ||
                            headerColumnText.Contains(" nummer"))
                        {   // May be a phone number.
                            FireLogEvent(TDatasourceLogLevelEnum.Debug,
                                String.Format("Column most likely contains phonenumbers."));
                            return true;
                        }
                    }
                }
                // Counts sampled data rows whose column exists and passes IsPhoneNumber; rows that
                // fail to parse or are too short count as misses.
                var columnTrueCount = linesSubset.Skip(checkColumnStart).Select(l => this.GetDelimitedDataFromLine(l, this.mTextDelimiters)).
                        Where(d => d != null).
                        Where(e => e.Length > aColumn).
                        Where(e => IsPhoneNumber(e[aColumn])).
                        Select(b => b).Count();

                // The base is every sampled line, header included: 12 hits among 100 lines gives
                // 12%, which meets the 10% minimum. Math.Round rounds halves to even.
                var columnTruePerc = (int)Math.Round(((double)100 * columnTrueCount) / linesCount);
                FireLogEvent(TDatasourceLogLevelEnum.Info,
                    String.Format("Column {0}: phonenumbers={1}, lines={2} is {3}%, minimum {4}% .", aColumn, columnTrueCount, linesCount, columnTruePerc, 10));
                return columnTruePerc >= 10;
            }
            catch (Exception ex)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Error,
                    String.Format("Exception in ColumnContainsPhoneNumbers() Column=\"{0}\", CheckLines={1}, message=\"{2}\"",
                        aColumn, aCheckLinesCount, ex.Message));
                return false;
            }
        }



        /// <summary>
        /// Create datasource fields.
        /// </summary>
        protected override void CreateDatasourceFields()
        {
            Int32 i = 0;
            // Only the first line decides the column count, so later lines with more columns get
            // no extra fields.
            var check = File.ReadLines(mSettings.FileName, Encoding.Default).First();

            if (!String.IsNullOrEmpty(check))
            {
                var columns = this.GetLineColumns(check);
                if (columns == null)
                {
                    // A first line that fails to parse stops field creation, with the separator
                    // and pair reported as JSON.
                    throw new ArgumentException(
                        String.Format("Unable to detect datasource fields using delimiter: {0} and bracketPair {1}",
                        JsonConvert.SerializeObject(this.mFieldSeparator), JsonConvert.SerializeObject(this.mTextDelimiters)));
                }
                // Add fields.

                foreach (string column in columns)
                {
                    var field = new TDatasourceField();

                    // The identifier is the zero-based column position, matching the index into
                    // each row array.
                    field.Identifier = i.ToString();

                    if (this.mFirstLineContainsHeaders && !String.IsNullOrEmpty(column))
                    {
                        field.FieldLabel = column;
                    }
                    else
                    {
                        // Headerless or blank header columns get a padded label: column 7 becomes
                        // "Column007".
                        field.FieldLabel = "Column" + i.ToString("D3");
                    }

                    //  Detect the datatype.
                    if (ColumnContainsPhoneNumbers(i, 100))
                    {
                        // Typed as phone number when the header keywords or at least 10% of the
                        // first 100 lines point that way; each column re-reads those lines.
                        field.FieldType = TDatasourceFieldTypeEnum.PhoneNumber;
                    }
                    else
                    {
                        field.FieldType = TDatasourceFieldTypeEnum.String;
                    }
                    AddDatasourceField(field);
                    i++;
                }
            }
        }




        /// <summary>
        /// Counts every raw line, empty ones included, minus one for a header: 101 lines with a
        /// header give 100.
        /// </summary>
        protected int DatasourceGetTotalRecords()
        {   // Get the total list size.
            var linesTotal = File.ReadLines(mSettings.FileName, Encoding.Default).Count();
            if (this.mFirstLineContainsHeaders)
            {   // Take header into account.
                linesTotal--;
            }
            return linesTotal;
        }




        /// <summary>
        /// Tries each candidate pair in order and returns the first whose start and end characters
        /// wrap at least 20% of lines. Returns null for an empty file or when no pair qualifies.
        /// With more than one line, the first line is skipped because it may be a header, yet
        /// linesTotal still counts it in the base: 3 wrapped lines out of 10 give 30% and pass.
        /// </summary>
        protected TBracketPair DetectCommonBracketDelimiter()
        {
            int charStart, charEnd;
            var linesTotal = File.ReadLines(mSettings.FileName, Encoding.Default).Count();
            switch (linesTotal)
            {
                case 0: return null; // File is empty.

                case 1:
                    charStart = 0;
                    break;

                default:
                    charStart = 1;
                    break;
            };
            // Order matters: the first pair over the threshold wins, even if a later pair wraps
            // more lines.
            foreach (TBracketPair Pair in new[] {
                    new TBracketPair() { StartDelimiter=(Char)40, EndDelimiter=(Char)41 },
                    new TBracketPair() { StartDelimiter=(Char)123, EndDelimiter=(Char)125 },
                    new TBracketPair() { StartDelimiter=(Char)91, EndDelimiter=(Char)93 },
                    new TBracketPair() { StartDelimiter=(Char)60, EndDelimiter=(Char)62 },
                    new TBracketPair() { StartDelimiter=(Char)34, EndDelimiter=(Char)34 },
                    new TBracketPair() { StartDelimiter=(Char)39, EndDelimiter=(Char)39 }})
            {   // Check for all possible UI-enumerated delimiters.
                // A line counts only if its very first and very last characters are the pair, so
                // leading or trailing spaces prevent a match.
                var delimitersCount = File.ReadLines(mSettings.FileName, Encoding.Default).Skip(charStart).Count(l => l.StartsWith(Pair.StartDelimiter.ToString()) && l.EndsWith(Pair.EndDelimiter.ToString()));
                var delimitersPerc = (int)Math.Round(((double)100 * delimitersCount) / linesTotal);
                FireLogEvent(TDatasourceLogLevelEnum.Info,
                    String.Format("Test Bracket delimiter={0}, linesContainBracketPairs={1}, lines={2} is {3}%, minimum {4}% .",
                    JsonConvert.SerializeObject(Pair), delimitersCount, linesTotal, delimitersPerc, 20));
                if (delimitersPerc >= 20)
                {   // Check if required percentage is met.
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, String.Format("Bracket delimiter set: {0}", JsonConvert.SerializeObject(Pair)));
                    return Pair;
                }
            }
            // No text delimiter detected.
            FireLogEvent(TDatasourceLogLevelEnum.Warning, "No bracket delimiter detected.");
            return null;
        }



        /// <summary>
        /// Returns the first candidate separator that appears at least once on at least half of all
        /// lines, and falls back to comma otherwise. Enum.GetValues yields members sorted by value,
        /// so Tab is tried before Comma and Semicolon. A file where every line holds both a tab and
        /// a comma is therefore read as tab-separated.
        /// </summary>
        protected char DetectCommonFieldDelimiter()
        {
            var linesTotal = File.ReadLines(mSettings.FileName, Encoding.Default).Count();
            // Check for all possible UI-enumerated delimiters.
            foreach (TTextFileDatasourceFieldSeparatorEnum FieldSeparator in Enum.GetValues(typeof(TTextFileDatasourceFieldSeparatorEnum)))
            {
                var delimitersCount = File.ReadLines(mSettings.FileName, Encoding.Default).
                    Count(l => l.Count(s => s == (int)FieldSeparator) > 0);
                // For example, 60 lines containing the separator out of 100 gives 60%, which
                // passes the 50% minimum.
                var delimitersPerc = (int)Math.Round(((double)100 * delimitersCount) / linesTotal);
                FireLogEvent(TDatasourceLogLevelEnum.Info,
                    String.Format("Common delimiter={0}, occurs={1}, count={2} is {3}%, minimum {4}% .",
                    FieldSeparator.ToString(), delimitersCount, linesTotal, delimitersPerc, 50));
                if (delimitersPerc >= 50)
                {   // Check if required percentage is met.
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, String.Format("Common delimiter set: {0}", FieldSeparator.ToString()));
                    return (char)FieldSeparator;
                }
            }
            // No field delimiter detected.
            FireLogEvent(TDatasourceLogLevelEnum.Warning,
                String.Format("No field delimiter detected. Use default: {0}", TTextFileDatasourceFieldSeparatorEnum.Comma.ToString()));
            return (Char)TTextFileDatasourceFieldSeparatorEnum.Comma;
        }



        /// <summary>
        /// Treats the first line as a header when it parses into at least one column and none of
        /// them passes IsPhoneNumber. It parses with the current separator and pair, so it must run
        /// after both are set.
        /// </summary>
        protected Boolean DetectIfFirstLineContainsHeader()
        {
            var line = File.ReadLines(mSettings.FileName, Encoding.Default).First();
            if (!String.IsNullOrEmpty(line))
            {
                var columns = this.GetLineColumns(line);
                if (columns != null && columns.Count() > 0 && (columns.Count(c => IsPhoneNumber(c)) == 0))
                {
                    FireLogEvent(TDatasourceLogLevelEnum.Warning, "First line contains no empty fields or phonenumbers, therfore presume it contains headers.");
                    return true;
                }
            }
            return false;
        }



        /// <summary>
        /// Get the columns of the current line while respecting the use of separators in the field data.
        /// </summary>
        /// <param name="aLine"></param>
        /// <returns></returns>
        protected String[] GetDelimitedDataFromLine(string aLine, TBracketPair aBracketPair = null)
        {   // Resolve delimter/bracket section.
            try
            {
                // Line breaks are removed first so a trailing newline does not end up in the last
                // field.
                var line = aLine.Replace("\r", "").Replace("\n", "");
                var list = new List<String>();
                var fieldbuffer = "";
                // Three states: outside a bracket, inside one where separators are kept as data,
                // and just after a closing delimiter, where only a separator or the line end may
                // follow.
                var withinBracket = false;
                var withinDelimiterTrail = false;
                foreach (var c in line)
                {
                    if (withinDelimiterTrail)
                    {
                        if (c == this.mFieldSeparator)
                        {
                            withinDelimiterTrail = false;
                            list.Add(fieldbuffer);
                            fieldbuffer = "";
                        }
                        else
                        {   // Data after the closing bracket: the line cannot be parsed.
                            // A space between the closing delimiter and the separator also lands
                            // here, so a line like "a" ,b returns null.
                            return null;
                        }
                    }
                    else if (withinBracket)
                    {
                        // This check comes first inside a bracket, so with an identical start and
                        // end a doubled quote closes the field: "a""b" returns null.
                        if (aBracketPair != null && c == aBracketPair.EndDelimiter)
                        {
                            withinBracket = false;
                            withinDelimiterTrail = true;
                        }
                        else
                        {
                            fieldbuffer += c;
                        }
                    }
                    else
                    {
                        // Text before an opening delimiter stays in the buffer, so x"a" yields the
                        // field xa.
                        if (aBracketPair != null && c == aBracketPair.StartDelimiter)
                        {
                            withinBracket = true;
                        }
                        else if (c == this.mFieldSeparator)
                        {
                            list.Add(fieldbuffer);
                            fieldbuffer = "";
                        }
                        else
                        {
                            fieldbuffer += c;
                        }
                    }
                }
                // Add the last column.
                list.Add(fieldbuffer);
                // With comma and double quote, the line "a,b",c gives a,b and c; a trailing
                // separator adds one empty field at the end.
                return list.Select(d => d.Trim()).ToArray();
            }
            catch (Exception ex)
            {
                FireLogEvent(TDatasourceLogLevelEnum.Debug,
                    String.Format("Exception in GetDelimitedDataFromLine() Line=\"{0}\", FieldDelimiter='{1}', BracketDelimiter StartDelimiter='{2}', EndDelimiter='{3}', message={4}",
                        aLine, this.mFieldSeparator, aBracketPair.StartDelimiter, aBracketPair.EndDelimiter, ex.Message));
                return null;
            }
        }



        /// <summary>
        /// Resolve all fields on the current line.
        /// </summary>
        /// <param name="aLine"></param>
        /// <returns></returns>
        protected String[] GetLineColumns(String aLine)
        {
            // Parses with the delimiters chosen at initialization; the phone sampling passes the
            // same pair to GetDelimitedDataFromLine directly.
            return this.GetDelimitedDataFromLine(aLine, this.mTextDelimiters);
        }



        /// <summary>
        /// Zero-based index of the first data line, one past the header when there is one.
        /// </summary>
        protected override Int32 GetStartIndex()
        {
            if (mFirstLineContainsHeaders)
            {
                // Skip the header line.
                return 1;
            }
            else
            {
                return 0;
            }
        }




        /// <summary>
        /// Get the total amount of available datasource records.
        /// </summary>
        /// <returns></returns>
        protected override Int32? GetTotal()
        {
            // Recounts the whole file on each call.
            return DatasourceGetTotalRecords();
        }




        /// <summary>
        /// Order matters: the base initializer runs first, then the settings are validated. The
        /// header check runs last because it parses the first line with the pair and separator set
        /// just before it. A configured text delimiter uses its first character as both start and
        /// end; without one the pair is detected and may be null. Throws when the JSON gives no
        /// object, FileName is missing or the file does not exist.
        /// </summary>
        protected override void InitializeDatasource(String aJsonDatasourceSettings, bool aFullImport)
        {
            base.InitializeDatasource(aJsonDatasourceSettings, aFullImport);
            this.mSettings = JsonConvert.DeserializeObject<TTextFileDatasourceSettings>(aJsonDatasourceSettings);
            if (this.mSettings == null)
            {
                throw new ArgumentException("Invalid TextFile settings.");
            }
            if (this.mSettings.FileName == null)
            {
                throw new ArgumentNullException("FileName");
            }
            if (!File.Exists(this.mSettings.FileName))
            {
                throw new ArgumentException(String.Format("File \"{0}\" does not exist.", this.mSettings.FileName));
            }
            if (!String.IsNullOrEmpty(this.mSettings.TextDelimiter))
            {
                this.mTextDelimiters.StartDelimiter = this.mSettings.TextDelimiter[0];
                this.mTextDelimiters.EndDelimiter = this.mSettings.TextDelimiter[0];
            }
            else
            {
                this.mTextDelimiters = this.DetectCommonBracketDelimiter();
            }
            if (!String.IsNullOrEmpty(this.mSettings.FieldSeparator))
            {
                // Only the first character is used, so a longer separator setting is cut to one
                // char.
                this.mFieldSeparator = this.mSettings.FieldSeparator[0];
            }
            else
            {
                this.mFieldSeparator = this.DetectCommonFieldDelimiter();
            }

            this.mFirstLineContainsHeaders = this.DetectIfFirstLineContainsHeader();
        }
    }
}
