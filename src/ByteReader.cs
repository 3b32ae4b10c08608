public static class ByteReader {
    public static byte ReadByte(byte[] data, ref int offset) {
        return data[offset++];
    }

    /// <summary>
    /// Copies count bytes into target from index 0, then moves offset past them.
    /// </summary>
    public static void ReadBytes(byte[] data, ref int offset, byte[] target, uint count) {
        System.Array.Copy(data, offset, target, 0, count);
        offset += (int)count;
    }
}
