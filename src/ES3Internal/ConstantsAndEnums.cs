using System;

namespace ES3Internal
{
    /// <summary>
    /// How we're opening the file.
    /// </summary>
    public enum ES3FileMode { Read, Write, Append };
    
    /// <summary> These special bytes are used to determine what each byte in an Easy Save 3 file signifies.
    /// Please let us know if you need to use more than 256, and we'll see if we can implement a workaround. </summary>
    internal enum ES3SpecialByte : byte
    {
        Null,
        Bool,
        Byte,
        Sbyte,
        Char,
        Decimal,
        Double,
        Float,
        Int,
        Uint,
        Long,
        Ulong,
        Short,
        Ushort,
        String,
        ByteArray,

        // Collection types start at 128.
        Collection=128,
        /// <summary>
        /// Implicitly 129; the two entries after it take 130 and 131 by position, so inserting a
        /// member here shifts them.
        /// </summary>
        Dictionary,

        // Custom starts at 130
        CollectionItem,
        PropertySeparator,

        // Object starts at 254
        Object=254, 
        /// <summary>
        /// Implicitly 255, the largest value a byte holds, so nothing can follow it.
        /// </summary>
        Terminator
    }
}
