namespace GARRILIX.HDDVR.Shared
{
    /// <summary>
    /// A text chunk of a recorder file: its four-character chunk id and its length in bytes.
    /// </summary>
    public interface ITextRecord
    {
        string Id { get; }
        uint Length { get; }
    }
}
