using System.Collections.Generic;

namespace GARRILIX.HDDVR.Shared
{
    /// <summary>
    /// What an 800-series file holds for the export: its record info and its GPS sentences.
    /// </summary>
    public class DVR800Metadata
    {
        public RecordFileInfo2 RecordInfo2 { get; set; }
        public List<GPSTextRecord> GPSRecords { get; } = new List<GPSTextRecord>();
    }

    /// <summary>
    /// What a 700-series file holds for the export: its record info and its text records.
    /// </summary>
    public class DVR700Metadata
    {
        public RecordFileInfo2 RecordInfo2 { get; set; }
        public List<TextRecord> GPSRecords { get; } = new List<TextRecord>();
    }
}
