using System.IO;
using System.Text;

namespace GARRILIX.HDDVR.Shared
{
    /// <summary>
    /// An 800-series text chunk: one NMEA RMC sentence in NUL-padded ASCII.
    /// </summary>
    public class GPSTextRecord : ITextRecord
    {
        public string Id { get; private set; }
        public uint Length { get; private set; }
        public GPRMCInfo GPSRecord { get; private set; }

        public GPSTextRecord(BinaryReader br, string id, uint len)
        {
            Id = id;
            Length = len;
            GPSRecord = new GPRMCInfo(Encoding.ASCII.GetString(br.ReadBytes((int)len)).TrimEnd('\0'));
        }
    }
}
