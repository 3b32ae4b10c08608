/*
 * Checks an eight-byte buffer for a three-byte signature and mode 0, then reads the channel, depth
 * and level bytes in order through one shared offset; a size, signature or mode mismatch returns a
 * default Header whose IsValid is false.
 */
using System.Linq;

public static class HeaderParser {
    public static HeaderParser.Header Parse(byte[] data) {
        if (data.Length == 8) {
            HeaderParser.Header header;
            header = default(HeaderParser.Header);
            int offset = 0;
            byte[] magic = new byte[3];
            ByteReader.ReadBytes(data, ref offset, magic, 3u);
            if (magic.SequenceEqual(Magic)) {
                header.Mode = ByteReader.ReadByte(data, ref offset);
                // Any nonzero mode falls through to the default result, discarding the Mode value
                // already read.
                if (header.Mode == 0) {
                    header.Channels = ByteReader.ReadByte(data, ref offset);
                    header.Depth = ByteReader.ReadByte(data, ref offset);
                    header.Level = ByteReader.ReadByte(data, ref offset);
                    header.IsValid = true;
                    return header;
                }
            }
        }
        return default(HeaderParser.Header);
    }
    
    private static readonly byte[] Magic = new byte[]{80, 83, 0};
    public struct Header {
        public byte Mode;
        public byte Channels;
        public byte Depth;
        public byte Level;
        public bool IsValid;
    }
}
