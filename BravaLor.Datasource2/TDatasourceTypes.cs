using System.Collections.Generic;

namespace BravaLor.Datasource2
{
    /// <summary>
    /// A scheduler task as a plug-in gets it; the same shape as BELMEVIO.TSchedulerUpdateTask.
    /// DatasourceSettings, DatasourceFields and NumberSettings hold JSON text.
    /// </summary>
    public class TDatasourceSchedulerUpdateTask
    {
        public string IntegrationGuid { get; set; }
        public string UpdateReference { get; set; }
        public TDatasourceSchedulerAction ActionId { get; set; }
        public string Name { get; set; }
        public string DatasourceType { get; set; }
        public string DatasourceSettings { get; set; }
        public string DatasourceFields { get; set; }
        public string NumberSettings { get; set; }
        public string ProgressUrl { get; set; }
    }

    public class TDatasourceDataRequest
    {
        public string JsonDatasourceSettings { get; set; }
        public int PortionSize { get; set; }
    }

    public class TDatasourceDataPreviewRequest : TDatasourceDataRequest
    {
        public string Reference { get; set; }
        public int RequestSize { get; set; }
    }

    public class TDatasourceGetDataResult
    {
        public object DatasourceSettings { get; set; }
        public List<TDatasourceField> DatasourceFields { get; set; }
        public List<string[]> DatasourceRows { get; set; }
        public int? TotalRecords { get; set; }
    }

    public class TDatasourceField
    {
        public string Identifier { get; set; }
        public string FieldLabel { get; set; }
        public TDatasourceFieldTypeEnum FieldType { get; set; }
        public bool Disabled { get; set; }
    }

    public class TDatasourceNumberSettings
    {
        public string CountryCode { get; set; }
        public string AreaCode { get; set; }
    }

    public class TDatasourceBulkInsertFileInfo
    {
        public string FileName { get; set; }
        public int Records { get; set; }
    }

    /// <summary>
    /// One phone number of one record. Two records with the same RusId are the same record: the id is
    /// derived from the number and the record's contents.
    /// </summary>
    public class TBulkInsertRecord
    {
        public long RusId { get; set; }
        public string Number { get; set; }
        public string Info { get; set; }

        public override bool Equals(object aObject)
        {
            return aObject is TBulkInsertRecord lOther && lOther.RusId == RusId;
        }

        public override int GetHashCode()
        {
            return RusId.GetHashCode();
        }
    }
}
