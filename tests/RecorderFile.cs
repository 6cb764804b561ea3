/*
 * Builds AVI bytes for the AVIReader tests. RecordInfo, Frame and TextChunk queue chunks and
 * return the builder so calls can be chained. ToBytes lays the chunks out as RIFF "AVI ": an hdrl
 * list with a zeroed 40-byte avih, then the record info chunks, then a movi list with the frames
 * and text in call order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Tests
{
    /// <summary>
    /// Writes a recorder's RIFF AVI file from bytes, in the layout that AVIReader reads.
    /// </summary>
    public class RecorderFile
    {
        private readonly List<byte[]> headerChunks = new List<byte[]>();
        private readonly List<byte[]> movieChunks = new List<byte[]>();

        /// <summary>
        /// Pads with NULs to the given width; a longer text is not cut, so the array can come out
        /// longer than width.
        /// </summary>
        public static byte[] Text(string text, int width) => Encoding.ASCII.GetBytes(text.PadRight(width, '\0'));

        public RecorderFile RecordInfo(params string[] fields)
        {
            var data = new List<byte>();
            foreach (var field in fields) data.AddRange(Text(field, 32));
            // Exactly one field makes rfi2 and any other count makes rfv2, each field taking 32
            // bytes; three fields give 96 bytes of data.
            headerChunks.Add(Chunk(fields.Length == 1 ? "rfi2" : "rfv2", data.ToArray()));
            return this;
        }

        public RecorderFile Frame(int size)
        {
            movieChunks.Add(Chunk("00dc", new byte[size]));
            return this;
        }

        public RecorderFile TextChunk(byte[] data)
        {
            movieChunks.Add(Chunk("02tx", data));
            return this;
        }

        /// <summary>
        /// One 700-series record of 452 bytes: the sentence in the first 128, the rest zero but
        /// the system time stamp at offset 212.
        /// </summary>
        public static byte[] Record700(string sentence, uint systemTimestamp)
        {
            var data = new byte[452];
            Text(sentence, 128).CopyTo(data, 0);
            // BitConverter writes in the machine's byte order.
            BitConverter.GetBytes(systemTimestamp).CopyTo(data, 212);
            return data;
        }

        public byte[] ToBytes()
        {
            var avih = new byte[40];
            var hdrl = List("hdrl", Chunk("avih", avih));
            var movi = List("movi", movieChunks.ToArray());
            var all = new List<byte[]> { Encoding.ASCII.GetBytes("AVI "), hdrl };
            // The record info chunks sit at the top level of the RIFF body, between hdrl and movi.
            all.AddRange(headerChunks);
            all.Add(movi);
            return Chunk("RIFF", Concat(all));
        }

        public string Write(string directory, string name)
        {
            var path = Path.Combine(directory, name);
            File.WriteAllBytes(path, ToBytes());
            return path;
        }

        private static byte[] List(string type, params byte[][] chunks)
        {
            var all = new List<byte[]> { Encoding.ASCII.GetBytes(type) };
            all.AddRange(chunks);
            return Chunk("LIST", Concat(all));
        }

        private static byte[] Chunk(string id, byte[] data)
        {
            var chunk = new List<byte>(Encoding.ASCII.GetBytes(id));
            // The size counts only the data, not the eight header bytes or the pad byte.
            chunk.AddRange(BitConverter.GetBytes((uint)data.Length));
            chunk.AddRange(data);
            // Odd-sized data gets one pad byte so the next chunk starts at an even offset:
            // Frame(3) makes a 12-byte chunk.
            if (data.Length % 2 == 1) chunk.Add(0);
            return chunk.ToArray();
        }

        private static byte[] Concat(IEnumerable<byte[]> parts)
        {
            var all = new List<byte>();
            foreach (var part in parts) all.AddRange(part);
            return all.ToArray();
        }
    }
}
