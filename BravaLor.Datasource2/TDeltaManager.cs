using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace BravaLor.Datasource2
{
    /// <summary>
    /// Keeps, per integration, the ids (RusId) of the records that the last committed run delivered, in a
    /// hash file. A full run delivers every record; a delta run delivers only the records that the last
    /// run did not have, and reports the ids of the last run that are gone (DeleteIntegrationHashes).
    /// Commit stores the ids of this run as the state the next run compares against.
    /// </summary>
    public class TDeltaManager
    {
        private readonly string mHashFilePath;
        private readonly bool mFullImport;
        private readonly HashSet<long> mPreviousIds = new HashSet<long>();
        private readonly HashSet<long> mCurrentIds = new HashSet<long>();

        public TDeltaManager(string aHashFilePath, bool aFullImport)
        {
            mHashFilePath = aHashFilePath;
            mFullImport = aFullImport;

            if (!mFullImport && File.Exists(mHashFilePath))
            {
                foreach (string lLine in File.ReadAllLines(mHashFilePath, Encoding.UTF8))
                {
                    if (long.TryParse(lLine, out long lId))
                    {
                        mPreviousIds.Add(lId);
                    }
                }
            }
        }

        /// <summary>
        /// The hash file of an integration, under the machine's common application data folder.
        /// </summary>
        public static string IntegrationHashFilePath(string aIntegrationGuid)
        {
            string lFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "BravaLor", "Datasources", "Hashes");
            return Path.Combine(lFolder, aIntegrationGuid + ".hash");
        }

        /// <summary>
        /// Takes the next records of this run and returns those to be delivered.
        /// </summary>
        public HashSet<TBulkInsertRecord> NextData(HashSet<TBulkInsertRecord> aRecords)
        {
            HashSet<TBulkInsertRecord> lResult = new HashSet<TBulkInsertRecord>();
            foreach (TBulkInsertRecord lRecord in aRecords)
            {
                // A record seen earlier in this run is delivered once only.
                if (mCurrentIds.Add(lRecord.RusId) && (mFullImport || !mPreviousIds.Contains(lRecord.RusId)))
                {
                    lResult.Add(lRecord);
                }
            }
            return lResult;
        }

        /// <summary>
        /// The ids of the last committed run that this run did not deliver again; empty on a full run.
        /// </summary>
        public HashSet<string> DeleteIntegrationHashes
        {
            get
            {
                return new HashSet<string>(mPreviousIds.Where(lId => !mCurrentIds.Contains(lId)).Select(lId => lId.ToString()));
            }
        }

        public void Commit()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(mHashFilePath));
            string lTempPath = mHashFilePath + ".tmp";
            File.WriteAllLines(lTempPath, mCurrentIds.Select(lId => lId.ToString()), Encoding.UTF8);
            if (File.Exists(mHashFilePath))
            {
                File.Delete(mHashFilePath);
            }
            File.Move(lTempPath, mHashFilePath);
        }
    }
}
