using System.IO;
using System.Text;

namespace GARRILIX.HDDVR.Shared
{
    /// <summary>
    /// The "rfi2" chunk: the licence id as 32 bytes of NUL-padded ASCII, kept as read.
    /// </summary>
    public class RecordFileInfo2
    {
        public const int FieldLength = 32;

        public string LicenseID { get; private set; }

        public RecordFileInfo2(BinaryReader br)
        {
            LicenseID = ReadField(br);
        }

        protected static string ReadField(BinaryReader br)
        {
            return Encoding.ASCII.GetString(br.ReadBytes(FieldLength));
        }

        /// <summary>
        /// The text before the first NUL of a fixed-width field.
        /// </summary>
        protected static string WithoutPadding(string field)
        {
            var end = field.IndexOf('\0');
            return end < 0 ? field : field.Substring(0, end);
        }
    }

    /// <summary>
    /// The "rfv2" chunk: licence id, user name and user alias, 32 bytes each.
    /// </summary>
    public class RecordFileInfo2v2 : RecordFileInfo2
    {
        private readonly string username;
        private readonly string useralias;

        public RecordFileInfo2v2(BinaryReader br) : base(br)
        {
            username = ReadField(br);
            useralias = ReadField(br);
        }

        public string GetUsername()
        {
            return WithoutPadding(username);
        }

        public string GetUseralias()
        {
            return WithoutPadding(useralias);
        }
    }
}
