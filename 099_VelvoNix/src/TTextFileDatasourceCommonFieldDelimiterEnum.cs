namespace VelvoNix {
    /// <summary>
    /// Each value equals the delimiter character's code, so casting to char yields the separator.
    /// </summary>
    public enum TTextFileDatasourceCommonFieldDelimiterEnum : int {
        Comma = ',', //44
        Semicolon = ';', //59
        Tab = 9, //'\t'
    }
}
