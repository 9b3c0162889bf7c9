namespace VG_REPORTING
{
    /// <summary>
    /// The report frequencies as stored in svg_ta_reportdefinitions.frequencytype: 0 is daily,
    /// 1 weekly and 4 monthly (types 2 and 3 are the two- and four-weekly periods).
    /// </summary>
    public enum reportfrequency
    {
        daily = 0,
        weekly = 1,
        monthly = 4
    }
}
