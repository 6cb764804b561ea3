/*
 * Plain holder for RIFF header fields: IDs, sizes and chunk type.
 */
using GARRILIX.HDDVR.Shared;
using System;

struct RiffHeader
{
    public string riffID;
    public UInt32 size;
    public string chunkType;
    public string fmtID;
    public UInt32 fmtSize;
}
