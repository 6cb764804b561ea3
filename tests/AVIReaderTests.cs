/*
 * Builds small recorder AVI files with RecorderFile in a temporary directory, reads them back with
 * AVIReader, and checks the record info, GPS points and 700-series fields that come out. Read
 * takes the undashed 800-series names and Read700 the dashed 700-series ones. The last two tests
 * change the written bytes to check that a wrong form type and a cut-short file each raise an
 * exception. xUnit makes a new instance for each test, so each test writes into its own directory,
 * and Dispose removes it.
 */
using System;
using System.IO;
using System.Linq;
using GARRILIX.HDDVR.Shared;
using Xunit;

namespace Tests
{
    public class AVIReaderTests : IDisposable
    {
        /// <summary>
        /// 4807.0380,N reads as 48 + 7.038/60 = 48.1173 degrees, and 01131.0000,E reads as 11 +
        /// 31/60 ≈ 11.5167. Time 120005.000 with date 050321 gives the UTC instant asserted in both
        /// series tests.
        /// </summary>
        private const string Sentence = "$GPRMC,120005.000,A,4807.0380,N,01131.0000,E,22.4,84.4,050321,3.1,W";
        private readonly string directory = Directory.CreateTempSubdirectory("avireader").FullName;

        public void Dispose() => Directory.Delete(directory, true);

        [Fact]
        public void Reads_an_800_series_file_as_the_exporter_does()
        {
            var path = new RecorderFile()
                .RecordInfo("LIC-800", "bob", "Bobby")
                .Frame(3)
                .TextChunk(RecorderFile.Text(Sentence, 96))
                .Frame(5)
                .TextChunk(RecorderFile.Text("$GPRMC,120006.000,A,3351.5000,S,15112.3000,W,0.0,0.0,050321,,", 96))
                .Write(directory, "1_20210305-120000.avi");

            var data = new AVIReader().Read(path);

            var info = Assert.IsType<RecordFileInfo2v2>(data.RecordInfo2);
            // LicenseID keeps the NUL padding of its 32-byte field, while the user name and alias
            // come back trimmed.
            Assert.Equal("LIC-800".PadRight(32, '\0'), info.LicenseID);
            Assert.Equal("bob", info.GetUsername());
            Assert.Equal("Bobby", info.GetUseralias());
            var points = data.GPSRecords.Select(r => r.GPSRecord).ToList();
            Assert.Equal(2, points.Count);
            Assert.Equal(48.1173m, points[0].Latitude);
            Assert.Equal(11.5167m, Math.Round(points[0].Longitude, 4));
            Assert.Equal(new DateTimeOffset(2021, 3, 5, 12, 0, 5, TimeSpan.Zero), points[0].DateTime);
            // 3351.5000,S is -(33 + 51.5/60) ≈ -33.8583, and 15112.3000,W is -(151 + 12.3/60) =
            // -151.205 exactly.
            Assert.Equal(-33.8583m, Math.Round(points[1].Latitude, 4));
            Assert.Equal(-151.205m, points[1].Longitude);
        }

        [Fact]
        public void Reads_a_700_series_file_as_the_exporter_does()
        {
            var text = RecorderFile.Record700(Sentence, 1614945605);
            // The last of the ten 18-byte motion-sensor samples from offset 256, then the end string.
            BitConverter.GetBytes(1614945606u).CopyTo(text, 256 + 9 * 18);
            // Ten 18-byte samples from offset 256 end at 436, so the 16-byte end string fills the
            // record out to its 452 bytes.
            RecorderFile.Text("END", 16).CopyTo(text, 436);
            var path = new RecorderFile()
                .RecordInfo("LIC-700")
                .Frame(4)
                .TextChunk(text)
                .Write(directory, "1_2021-03-05-12-00-00.avi");

            var data = new AVIReader().Read700(path);

            // A single field makes an rfi2 chunk, which is read as the older record info type, not
            // as RecordFileInfo2v2.
            Assert.IsNotType<RecordFileInfo2v2>(data.RecordInfo2);
            Assert.Equal("LIC-700", data.RecordInfo2.LicenseID.Replace("\0", ""));
            var record = Assert.Single(data.GPSRecords);
            Assert.Equal(48.1173m, record.GPSInfo.Latitude);
            Assert.Equal(11.5167m, Math.Round(record.GPSInfo.Longitude, 4));
            Assert.Equal(new DateTimeOffset(2021, 3, 5, 12, 0, 5, TimeSpan.Zero), record.GPSInfo.DateTime);
            Assert.Equal(new DateTime(2021, 3, 5, 12, 0, 5, DateTimeKind.Utc), record.TimeStamp);
            // Seconds is read from the four bytes written at 256 + 9 × 18 = 418.
            Assert.Equal(1614945606u, record.GSensorData[9].Seconds);
            Assert.Equal("END", record.EndString.TrimEnd('\0'));
        }

        [Fact]
        public void A_file_without_GPS_gives_an_empty_list()
        {
            var path = new RecorderFile().RecordInfo("LIC").Frame(2).Write(directory, "1_20210305-120000.avi");

            Assert.Empty(new AVIReader().Read(path).GPSRecords);
        }

        [Fact]
        public void Refuses_a_file_that_is_not_RIFF_AVI()
        {
            var wave = new RecorderFile().ToBytes();
            System.Text.Encoding.ASCII.GetBytes("WAVE").CopyTo(wave, 8);
            var path = Path.Combine(directory, "1_20210305-120000.avi");
            File.WriteAllBytes(path, wave);

            Assert.Throws<InvalidDataException>(() => new AVIReader().Read(path));
        }

        [Fact]
        public void Refuses_a_file_cut_short()
        {
            var bytes = new RecorderFile().RecordInfo("LIC").Frame(400).TextChunk(RecorderFile.Text(Sentence, 96)).ToBytes();
            var path = Path.Combine(directory, "1_20210305-120000.avi");
            // The text chunk takes 104 bytes. Cutting 300 bytes removes it and the last 196 bytes
            // of the 408-byte frame chunk, whose declared size then runs past the end of the file.
            File.WriteAllBytes(path, bytes.Take(bytes.Length - 300).ToArray());

            Assert.Throws<EndOfStreamException>(() => new AVIReader().Read(path));
        }
    }
}
