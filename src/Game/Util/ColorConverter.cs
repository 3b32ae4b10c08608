using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Colour and fret-mask bit helpers, highway position maths and data file lookups.</summary>
public static class ColorConverter
{
    /// <summary>
    /// rgb is packed as 0xRRGGBB, and bits above 23 are ignored. For example, 0xFF8000 gives (1,
    /// 0.502, 0, alpha).
    /// </summary>
    public static Color ToColor(int rgb, float alpha)
    {
        return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, alpha);
    }

    public static int CountBits(uint mask)
    {
        int count = 0;
        // Each pass clears the lowest set bit, so the loop runs once per set bit. For example,
        // 0b1011 gives 3.
        for (; mask != 0; mask &= mask - 1) count++;
        return count;
    }

    /// <summary>
    /// ~mask + 1 is the two's-complement negation, and ANDing with it keeps only the lowest set
    /// bit. For example, 0b0110 gives 0b0010, and 0 gives 0.
    /// </summary>
    public static uint LowestBit(uint mask) => mask & (~mask + 1);

    public static uint HighestBit(uint mask)
    {
        uint bit = 0;
        // bit doubles once per position up to the top set bit, so it ends as that bit's value. For
        // example, 0b0110 gives 0b0100, and 0 gives 0.
        for (; mask != 0; mask >>= 1) bit = bit == 0 ? 1 : bit << 1;
        return bit;
    }

    /// <summary>The index-th set bit of the mask, counting from the lowest; 0 when there are fewer.</summary>
    public static ushort SelectBit(ushort mask, int index)
    {
        // This returns the bit's value, not its index. For example, mask 0b1010 with index 1 gives
        // 8. A negative index never reaches 0, so it returns 0.
        foreach (int bit in GetFretBits(mask))
            if (index-- == 0) return (ushort)bit;
        return 0;
    }

    public static FretMaskEnumerable GetFretBits(ushort mask) => new FretMaskEnumerable(mask);

    public static NoteCursor FromMask(ushort mask) => new NoteCursor(mask);

    /// <summary>Where a note at noteTime sits on the highway at songTime: its distance past the strikeline.</summary>
    public static float CalcNoteYPosition(float noteTime, double songTime, float timeOffset, float noteSpeed)
    {
        // This is the inverse of CalcTimeAtYPosition. For example, noteTime 2, songTime 1.5, speed
        // 10 and offset 0 give 5.
        return (float)((noteTime - songTime) * noteSpeed) + timeOffset;
    }

    /// <summary>The song time shown at a highway position.</summary>
    public static float CalcTimeAtYPosition(float position, double songTime, float timeOffset, float noteSpeed)
    {
        // Undoes CalcNoteYPosition: position 5 with the same values gives back (5 - 0) / 10 + 1.5
        // = 2. noteSpeed must not be 0.
        return (float)((position - timeOffset) / noteSpeed + songTime);
    }

    public static string GetDataDirectory() => Application.dataPath;

    public static string GetPluginDirectory() => Path.Combine(Application.persistentDataPath, "Plugins");

    /// <summary>The first file that is the path with one of the extensions; maxDepth is kept for the callers.</summary>
    public static string FindFile(string pathWithoutExtension, string[] extensions, int maxDepth)
    {
        // Extensions are tried in array order. The result is null when none of the files exists.
        return extensions.Select(extension => pathWithoutExtension + extension).FirstOrDefault(File.Exists);
    }

    public static string[] GetFiles(string folder, string[] extensions, SearchOption option)
    {
        // Returns null rather than an empty array when the folder is missing. Extensions are
        // matched against the lowercased extension including its dot, so list entries must look
        // like ".ogg".
        if (!Directory.Exists(folder)) return null;
        return Directory.GetFiles(folder, "*", option)
            .Where(path => extensions.Contains(Path.GetExtension(path).ToLowerInvariant())).ToArray();
    }

    /// <summary>Walks the set bits of a fret mask, each as its bit value.</summary>
    public struct FretMaskEnumerable
    {
        NoteCursor cursor;

        public FretMaskEnumerable(ushort mask)
        {
            cursor = new NoteCursor(mask);
        }

        /// <summary>
        /// Returns a copy of the struct, so foreach walks the copy without allocating and leaves
        /// this value at its start.
        /// </summary>
        public FretMaskEnumerable GetEnumerator() => this;

        public bool MoveNext() => cursor.MoveNext();

        /// <summary>
        /// Valid only after MoveNext has returned true. It is the bit value, so lane 3 gives 8.
        /// </summary>
        public int Current => 1 << cursor.Index;
    }

    /// <summary>Walks the lanes (bit indices) of a fret mask.</summary>
    public struct NoteCursor
    {
        readonly ushort mask;
        int index;

        public NoteCursor(ushort mask)
        {
            this.mask = mask;
            // Starts at -1 so the first MoveNext tests bit 0.
            index = -1;
        }

        public NoteCursor GetCursor() => this;

        public bool MoveNext()
        {
            // Only the 16 bits of a ushort are tested. Once this returns false, index stays at 16
            // or above and later calls keep returning false.
            while (++index < 16)
                if ((mask & (1 << index)) != 0) return true;
            return false;
        }

        public int Index => index;
    }
}
