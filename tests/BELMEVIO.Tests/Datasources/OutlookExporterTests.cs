/*
 * Each test starts the OutlookExporter helper as its own mono process on a fresh tab-separated
 * contacts file, then drives the datasource type through TaskManagerHarness. The constructor
 * writes the file and finds the solution root by walking up the folders. It then starts the helper
 * with the file path and this process's id, and blocks until the helper prints "Listening".
 * Dispose kills the helper and deletes the file, so nothing carries over between tests. The tests
 * cover listing the address books, a two-row preview, a full export of one book, and the failure
 * for an unknown book. Entry ids are compared as the hex form that EntryId builds from a book
 * name.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BravaLor.Datasource2;
using Newtonsoft.Json.Linq;
using Xunit;

namespace BELMEVIO.Tests
{
    /// <summary>
    /// 071 (Outlook exporter) as the service loads it, talking over its pipes to the helper stand-in
    /// (stubs/OutlookExporter), which runs as its own process on a contacts file of two address books.
    /// </summary>
    public class OutlookExporterTests : IDisposable
    {
        /// <summary>
        /// Type key passed to every harness call in this class.
        /// </summary>
        private const string cType = "BravaLorDatasourcesOutlookExport";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own contacts file
        /// under the temp folder and can delete it without touching another test's file.
        /// </summary>
        private readonly string mContacts = Path.Combine(Path.GetTempPath(), "outlook-" + Guid.NewGuid().ToString("N") + ".txt");
        private readonly TaskManagerHarness mHarness = new TaskManagerHarness();
        private readonly Process mExporter;
        /// <summary>
        /// Static, so it is opened once per run and truncated then (append is false), and output
        /// from all tests goes into one log; AutoFlush keeps the log current if a run aborts.
        /// </summary>
        private static readonly StreamWriter sLog = new StreamWriter(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "outlookexporter.log"), false) { AutoFlush = true };

        public OutlookExporterTests()
        {
            // The header names AddressBook and then the 17 export columns. Two contacts sit in
            // "Contacts" and one in "Colleagues", which gives the counts 2 and 1 that
            // GetInfoListsTheAddressBooks expects.
            File.WriteAllLines(mContacts, new[]
            {
                "AddressBook\tBusiness2TelephoneNumber\tBusinessTelephoneNumber\tCompanyMainTelephoneNumber\tCompanyName\tEmail1Address\tFirstName\tFullName\tHome2TelephoneNumber\tHomeTelephoneNumber\tLastName\tPrimaryTelephoneNumber\tCallbackTelephoneNumber\tCarTelephoneNumber\tMobileTelephoneNumber\tOtherTelephoneNumber\tStoreId\tEntryId",
                Contact("Contacts", "Anna de Vries", (1, "020 5551234"), (3, "Vries BV"), (13, "06 11122233")),
                Contact("Contacts", "Bram Jansen", (8, "071 5559876")),
                Contact("Colleagues", "Carla Smit", (13, "06 44455566"))
            });
            // The helper's build output is found relative to the folder that holds BELMEVIO.slnx,
            // so the tests must run from somewhere below that folder.
            string lRoot = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(lRoot, "BELMEVIO.slnx")))
            {
                // BaseDirectory ends in a separator, and without TrimEnd GetDirectoryName would
                // only drop that separator instead of moving up one folder.
                lRoot = Path.GetDirectoryName(lRoot.TrimEnd(Path.DirectorySeparatorChar));
            }
            // Set by the output handler when the helper reports it is ready; the constructor waits
            // on it.
            ManualResetEvent lListening = new ManualResetEvent(false);
            // Output is redirected rather than shell-executed so every line the helper prints
            // reaches the handler below.
            mExporter = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + Path.Combine(lRoot, "stubs", "OutlookExporter", "bin", "Debug", "OutlookExporter.exe") + "\" \"" + mContacts + "\" --parent " + Process.GetCurrentProcess().Id)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                }
            };
            // Runs on a thread-pool thread for each line; the lock keeps lines from parallel
            // writers whole in the shared log.
            mExporter.OutputDataReceived += (s, e) =>
            {
                lock (sLog) { sLog.WriteLine(e.Data); }
                if (e.Data == "Listening") lListening.Set();
            };
            // The handler is attached before Start and reading begins right after it, so the
            // "Listening" line cannot be missed.
            mExporter.Start();
            mExporter.BeginOutputReadLine();
            // If the helper never says "Listening" within 30 seconds, the constructor fails and
            // the test reports the message.
            Assert.True(lListening.WaitOne(TimeSpan.FromSeconds(30)), "stubs/OutlookExporter did not start");
        }

        public void Dispose()
        {
            // WaitForExit follows even when Kill was skipped, so the process has ended before its
            // contacts file is deleted.
            if (!mExporter.HasExited) mExporter.Kill();
            mExporter.WaitForExit();
            File.Delete(mContacts);
        }

        /// <summary>A line of the contacts file: the address book, then the 17 columns of the export file.</summary>
        private static string Contact(string aBook, string aFullName, params (int Column, string Value)[] aValues)
        {
            // Index 6 is FullName in the header order, and all other columns stay empty unless a
            // value is given.
            string[] lColumns = Enumerable.Repeat("", 17).ToArray();
            lColumns[6] = aFullName;
            // Column numbers use the header order without AddressBook: 1 is
            // BusinessTelephoneNumber, 3 is CompanyName, 8 is HomeTelephoneNumber and 13 is
            // MobileTelephoneNumber. A later value for the same column overwrites an earlier one.
            foreach (var lValue in aValues) lColumns[lValue.Column] = lValue.Value;
            return aBook + "\t" + string.Join("\t", lColumns);
        }

        /// <summary>
        /// Upper-case hex of the UTF-8 bytes with no dashes; for example "AB" becomes "4142".
        /// </summary>
        private static string EntryId(string aName) => BitConverter.ToString(System.Text.Encoding.UTF8.GetBytes(aName)).Replace("-", "");

        [Fact]
        public void GetInfoListsTheAddressBooks()
        {
            // The books are expected in file order, each as name, contact count and hex entry id.
            var (lResult, lError) = mHarness.GetInfo(cType, new { Resource = "addressbooks" });

            Assert.Null(lError);
            Assert.Equal(new[] { "Contacts 2 " + EntryId("Contacts"), "Colleagues 1 " + EntryId("Colleagues") },
                JArray.FromObject(lResult).Select(b => b["Name"] + " " + b["Count"] + " " + b["EntryId"]));
        }

        [Fact]
        public void PreviewAsksTheHelperForThePreviewSize()
        {
            // Both books are selected, but the third argument 2 limits the preview to Anna and
            // Bram, so Carla from "Colleagues" does not appear.
            var (lResult, lFailReason) = mHarness.GetData(cType, new { AddressBookEntryIds = new[] { EntryId("Contacts"), EntryId("Colleagues") } }, 2);

            Assert.Equal("", lFailReason);
            Assert.Equal(17, lResult.DatasourceFields.Count);
            Assert.Equal(TDatasourceFieldTypeEnum.PhoneNumber, lResult.DatasourceFields.Single(f => f.FieldLabel == "MobileTelephoneNumber").FieldType);
            Assert.Equal(new[] { "Anna de Vries", "Bram Jansen" }, lResult.DatasourceRows.Select(r => r[6]));
            // Row columns follow the file's columns: index 8 is Bram's HomeTelephoneNumber.
            Assert.Equal("071 5559876", lResult.DatasourceRows[1][8]);
        }

        [Fact]
        public void ExportOfOneAddressBookCompletes()
        {
            // Export takes the ids as a delimited string, while the preview above takes an array.
            // Only "Contacts" is chosen, so Carla is left out.
            var lSettings = new { AddressBookEntryIdsDelimited = EntryId("Contacts") };
            // The fields from a preview call are passed into the export task.
            var lFields = mHarness.GetData(cType, lSettings).Result.DatasourceFields;

            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, lSettings, TSchedulerAction.StartFull, Guid.NewGuid().ToString(), lFields));
            Assert.Null(lExport.Failed);
            // Three numbers from two contacts: Anna's business and mobile numbers and Bram's home
            // number. Each is written as +31 followed by the number without its leading 0.
            Assert.Equal(3, lExport.CompletedCount);
            Assert.Equal(new[] { "+31205551234", "+31611122233", "+31715559876" }, lExport.Added.Select(r => r.Number).OrderBy(n => n));
            Assert.Contains("\"FullName\":\"Anna de Vries\"", lExport.Added.First(r => r.Number == "+31611122233").Info);
            // Progress counts contacts rather than numbers, so the total is 2, not 3.
            Assert.Contains(lExport.Progress, p => p.Progress == 2 && p.TotalRecords == 2);
        }

        [Fact]
        public void ExportOfAnUnknownAddressBookFailsWithTheHelpersReason()
        {
            // "Archive" is not in the contacts file; no fields are passed because the run is
            // expected to fail.
            var lExport = mHarness.Export(TaskManagerHarness.Task(cType, new { AddressBookEntryIdsDelimited = EntryId("Archive") }, TSchedulerAction.StartFull, Guid.NewGuid().ToString(), new TDatasourceField[0]));

            Assert.Contains("Address book " + EntryId("Archive") + " not found.", lExport.Failed);
        }
    }
}
