using System;
using System.IO;
using System.Text;

namespace GARRILIX.HDDVR.Shared
{
    /// <summary>
    /// Reads the record info and the text records of a recorder's RIFF AVI file. Lists are walked
    /// into, the chunks named below are read, and every other chunk (video frames among them) is
    /// skipped by its size; a chunk of odd size is followed by one pad byte.
    /// </summary>
    public class AVIReader
    {
        private const string TextChunkId = "02tx";

        public DVR800Metadata Read(string path)
        {
            var metadata = new DVR800Metadata();
            Walk(path, info => metadata.RecordInfo2 = info,
                (br, id, size) => metadata.GPSRecords.Add(new GPSTextRecord(br, id, size)));
            return metadata;
        }

        public DVR700Metadata Read700(string path)
        {
            var metadata = new DVR700Metadata();
            Walk(path, info => metadata.RecordInfo2 = info,
                (br, id, size) => metadata.GPSRecords.Add(new TextRecord(br, id, size)));
            return metadata;
        }

        /// <summary>
        /// Throws InvalidDataException when the file is not RIFF AVI, and EndOfStreamException when
        /// a header or a chunk reaches past the end of the file.
        /// </summary>
        private static void Walk(string path, Action<RecordFileInfo2> recordInfo, Action<BinaryReader, string, uint> textRecord)
        {
            using (var stream = File.OpenRead(path))
            using (var br = new BinaryReader(stream, Encoding.ASCII))
            {
                var riff = new RiffHeader { riffID = ReadId(br), size = br.ReadUInt32(), chunkType = ReadId(br) };
                if (riff.riffID != "RIFF" || riff.chunkType != "AVI ")
                {
                    throw new InvalidDataException($"{path} is not a RIFF AVI file.");
                }

                var riffEnd = 8L + riff.size;
                while (stream.Position < riffEnd)
                {
                    var id = ReadId(br);
                    var size = br.ReadUInt32();
                    if (id == "LIST")
                    {
                        // The list's own chunks follow its type, so the walk goes on inside it.
                        ReadId(br);
                        continue;
                    }

                    var start = stream.Position;
                    if (start + size > stream.Length)
                    {
                        throw new EndOfStreamException($"{path} is cut short in chunk {id}.");
                    }

                    switch (id)
                    {
                        case "avih":
                            ReadMainAVIHeader(br, size);
                            break;
                        case "rfi2":
                            recordInfo(new RecordFileInfo2(br));
                            break;
                        case "rfv2":
                            recordInfo(new RecordFileInfo2v2(br));
                            break;
                        case TextChunkId:
                            textRecord(br, id, size);
                            break;
                    }

                    stream.Position = start + size + (size % 2);
                }
            }
        }

        private static MainAVIHeader ReadMainAVIHeader(BinaryReader br, uint length)
        {
            return new MainAVIHeader
            {
                length = length,
                dwMicroSecPerFrame = br.ReadUInt32(),
                dwMaxBytesPerSec = br.ReadUInt32(),
                dwPaddingGranularity = br.ReadUInt32(),
                dwFlags = br.ReadUInt32(),
                dwTotalFrames = br.ReadUInt32(),
                dwInitialFrames = br.ReadUInt32(),
                dwStreams = br.ReadUInt32(),
                dwSuggestedBufferSize = br.ReadUInt32(),
                dwWidth = br.ReadUInt32(),
                dwHeight = br.ReadUInt32(),
            };
        }

        private static string ReadId(BinaryReader br)
        {
            var bytes = br.ReadBytes(4);
            if (bytes.Length < 4)
            {
                throw new EndOfStreamException("The file ends inside a chunk header.");
            }
            return Encoding.ASCII.GetString(bytes);
        }
    }
}
