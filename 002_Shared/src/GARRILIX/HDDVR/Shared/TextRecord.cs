/*
 * Parses a fixed-layout binary text record from a stream: a 128-byte GPS sentence, alarm flags,
 * several opaque byte blocks, timestamps, ten 18-byte G-sensor samples and a 16-byte trailer, 452
 * bytes in all. TextRecord reads its fields strictly in stream order. It then splits the alarm
 * text into up to four names and passes the GPS text to GPRMCInfo, which parses an NMEA RMC
 * sentence into position, speed, course and time. GSensorData reads one sample per call from the
 * same reader, so the reader position carries from one sample to the next.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace GARRILIX.HDDVR.Shared
{
    public class TextRecord : ITextRecord
    {
        public string Id { get; set; }
        /// <summary>
        /// Stored as given; the constructor always reads 452 bytes whatever this says.
        /// </summary>
        public uint Length { get; set; }

        public string GPSRecord { get; set; }
        public byte[] AlarmBytes { get; private set; }
        public bool Alarm1 { get; set; }
        public bool Alarm2 { get; set; }
        public bool Alarm3 { get; set; }
        public bool Alarm4 { get; set; }
        public byte[] EncryptionData { get; set; }
        public string EncryptionDataString => Encoding.UTF8.GetString(EncryptionData);
        public byte[] TaxData { get; private set; }
        public byte[] CTS { get; private set; }
        public uint SystemTimestamp { get; set; }
        public byte[] AlarmInformation { get; private set; }
        public string AlarmInfo { get; set; }
        public string Alarm1Name { get; private set; }
        public string Alarm2Name { get; private set; }
        public string Alarm3Name { get; private set; }
        public string Alarm4Name { get; private set; }
        public uint TimeStampMilliseconds { get; private set; }
        /// <summary>
        /// Computed on every read from SystemTimestamp alone; TimeStampMilliseconds is not added
        /// in.
        /// </summary>
        public DateTime TimeStamp => AVIExtractorHelpers.UnixTimeStampToDateTime(SystemTimestamp);
        public uint GPSSentenceCount { get; set; }
        public byte[] DataFlag { get; private set; }
        public string DataFlagString => Encoding.UTF8.GetString(DataFlag);
        public uint UTCTime { get; set; }
        /// <summary>
        /// A public field, not a property; the constructor appends exactly ten samples to it.
        /// </summary>
        public List<GSensorData> GSensorData = new List<GSensorData>();
        public string EndString { get; set; }

        public GPRMCInfo GPSInfo { get; private set; }

        /// <summary>
        /// The reader must sit at the start of the record. On a short stream, ReadBytes returns
        /// fewer bytes and the alarm indexing throws, while ReadUInt32 throws EndOfStreamException;
        /// neither is caught here.
        /// </summary>
        public TextRecord(BinaryReader br, string id, uint len)
        {
            Id = id;
            Length = len;
            // Padding NUL bytes stay in this string; GPRMCInfo treats an all-NUL or blank sentence
            // as empty.
            GPSRecord = Encoding.UTF8.GetString(br.ReadBytes(128));
            AlarmBytes = br.ReadBytes(4);
            // Only a byte equal to 1 sets a flag; any other value reads as false.
            Alarm1 = AlarmBytes[0] == 1;
            Alarm2 = AlarmBytes[1] == 1;
            Alarm3 = AlarmBytes[2] == 1;
            Alarm4 = AlarmBytes[3] == 1;
            EncryptionData = br.ReadBytes(4);
            TaxData = br.ReadBytes(72);
            CTS = br.ReadBytes(4);
            SystemTimestamp = br.ReadUInt32();
            AlarmInformation = br.ReadBytes(24);
            AlarmInfo = Encoding.UTF8.GetString(AlarmInformation);
            TimeStampMilliseconds = br.ReadUInt32();
            GPSSentenceCount = br.ReadUInt32();
            DataFlag = br.ReadBytes(4);
            UTCTime = br.ReadUInt32();
            for (var i = 0; i < 10; i++)
            {
                GSensorData.Add(new GSensorData(br));
            }
            EndString = Encoding.UTF8.GetString(br.ReadBytes(16));
            try
            {
                // Without a comma, even a single name is dropped and all four names stay null.
                // Items past the fourth are ignored. For example, "Door,Brake" gives Alarm1Name
                // "Door", Alarm2Name "Brake", and the other two names null.
                var items = (AlarmInfo?.Contains(",") ?? false) ? AlarmInfo.Split(',').ToList() : new List<string>();
                for (var a = 0; a < items.Count; a++)
                {
                    if (a == 0)
                    {
                        Alarm1Name = items[a];
                    }
                    else if (a == 1)
                    {
                        Alarm2Name = items[a];
                    }
                    else if (a == 2)
                    {
                        Alarm3Name = items[a];
                    }
                    else if (a == 3)
                    {
                        Alarm4Name = items[a];
                    }
                }

                // No file start time or offset is passed, so the parsed time keeps a zero offset.
                GPSInfo = new GPRMCInfo(GPSRecord);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.TraceError($"Error parsing alarm info or GPS for 700 series textrecord.{e.Message}");
            }
        }
    }

    public class GPRMCInfo
    {
        public DateTimeOffset DateTime { get; private set; }
        public bool ActiveFix { get; private set; }
        public decimal Latitude { get; private set; }
        public decimal Longitude { get; private set; }
        public decimal SpeedInKnots { get; private set; }
        public decimal TrackAngleTrueDegrees { get; private set; }
        public decimal MagneticVariationDegrees { get; private set; }

        /// <summary>
        /// Field order read: [1] hhmmss.sss, [2] status, [3–4] ddmm.mmmm and N/S, [5–6] dddmm.mmmm
        /// and E/W, [7] speed, [8] course, [9] ddmmyy, [10] variation. Properties are set in this
        /// order, and any exception silently stops the rest, so later properties keep their
        /// defaults.
        /// </summary>
        public GPRMCInfo(string sentence, DateTime? fileStartLocalTime = null, TimeSpan? offset = null)
        {
            try
            {
                // A null, blank or all-NUL sentence leaves every property at its default.
                if (sentence == null || string.IsNullOrEmpty(sentence.Replace("\0", "").Trim())) { return; }
                var split = sentence.Split(',');
                var timeSplit = split[1];
                ActiveFix = split[2] == "A";
                // For example, "4807.038" with "N" gives 48 + 7.038/60 = 48.1173. Any letter other
                // than N makes the value negative.
                Latitude = (decimal.Parse(split[3].Substring(0, 2)) + (decimal.Parse(split[3].Substring(2, split[3].Length - 2)) / 60)) * (split[4] == "N" ? 1 : -1);
                Longitude = (decimal.Parse(split[5].Substring(0, 3)) + (decimal.Parse(split[5].Substring(3, split[5].Length - 3)) / 60)) * (split[6] == "E" ? 1 : -1);
                SpeedInKnots = ToDecimalOrDefault(split[7], 0);
                TrackAngleTrueDegrees = ToDecimalOrDefault(split[8], 0);
                // The year is taken as 2000+yy. Milliseconds come from characters 7–9, so the time
                // must look like "123519.000"; a shorter time throws here.
                var gpsTimeInUtc = new DateTime(2000 + int.Parse(split[9].Substring(4, 2)), int.Parse(split[9].Substring(2, 2)), int.Parse(split[9].Substring(0, 2)), int.Parse(timeSplit.Substring(0, 2)), int.Parse(timeSplit.Substring(2, 2)), int.Parse(timeSplit.Substring(4, 2)), int.Parse(timeSplit.Substring(7, 3)));
                // A file start time replaces any offset passed in.
                if (fileStartLocalTime != null && fileStartLocalTime.HasValue)
                {
                    offset = TimeSpan.FromHours(CalculateOffset(gpsTimeInUtc, fileStartLocalTime.Value));
                }
                if (offset.HasValue)
                {
                    // The UTC reading is shifted by the offset and labelled with it, so the
                    // instant stays the same.
                    DateTime = new DateTimeOffset(gpsTimeInUtc.Add(offset.Value), offset.Value);
                }
                else
                {
                    DateTime = new DateTimeOffset(gpsTimeInUtc, TimeSpan.FromSeconds(0));
                }
                MagneticVariationDegrees = ToDecimalOrDefault(split[10], 0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Treats the gap as a zone offset only when it sits within 10 seconds of a whole minute
        /// and its minute part is near :00 or :30. Example: GPS 12:00:05 and local 17:00:00 give
        /// diff −4:59:55. The seconds are 55 and the minutes 59, so the result is round(4.998, 1) =
        /// 5.0 hours.
        /// </summary>
        private double CalculateOffset(DateTime gpsTimeInUtc, DateTime fileStartLocalTime)
        {
            var diff = gpsTimeInUtc - fileStartLocalTime;
            // The check reads the size of the gap, so a local start later than GPS time (east of
            // UTC) is held to the same rule.
            var gap = diff.Duration();
            // Hours are not checked; a gap such as 0:10:00 fails the minutes test and yields 0.
            if ((gap.Seconds > 50 || gap.Seconds < 10) && (gap.Minutes >= 59 || gap.Minutes <= 1 || (gap.Minutes >= 29 && gap.Minutes <= 31)))
            {
                return Math.Round(diff.TotalHours * -1, 1);
            }
            return 0;
        }

        private static decimal ToDecimalOrDefault(string src, decimal def)
        {
            if (string.IsNullOrEmpty(src)) { return def; }
            if (!decimal.TryParse(src, out var dest))
            {
                return def;
            }
            return dest;
        }

        public decimal SpeedInMph
        {
            get
            {
                // At 1.15078 mph per knot, 10 knots gives 11.5078 mph.
                return SpeedInKnots * 1.15078m;
            }
        }

        public decimal SpeedInKph
        {
            get
            {
                // At 1.852 km/h per knot, 10 knots gives 18.52 km/h.
                return SpeedInKnots * 1.852m;
            }
        }
    }


    public class GSensorData
    {
        /// <summary>
        /// Reads 18 bytes per sample in this order: seconds, milliseconds, a 16-bit value, signed
        /// X, Y and Z, then two bytes that no field holds.
        /// </summary>
        public GSensorData(BinaryReader br)
        {
            Seconds = br.ReadUInt32();
            Milliseconds = br.ReadUInt32();
            Staff = br.ReadUInt16();
            X = br.ReadInt16();
            Y = br.ReadInt16();
            Z = br.ReadInt16();
            br.ReadBytes(2);
        }

        /// <summary>
        /// Returns null instead of throwing if the timestamp conversion fails.
        /// </summary>
        public DateTime? Date
        {
            get
            {
                try
                {
                    return AVIExtractorHelpers.UnixTimeStampToDateTime(Seconds);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public uint Seconds { get; set; }
        public uint Milliseconds { get; set; }
        public UInt16 Staff { get; set; }
        public Int16 X { get; set; }
        public Int16 Y { get; set; }
        public Int16 Z { get; set; }
    }
}
