// Stand-in for the host's tag-source library (TagSourceLibrary): not the real code, only what LanbeNo calls.
using System.Collections.Generic;

namespace TagSourceLibrary.Data
{
    public enum TagType
    {
        Bool,
        Int,
        Real,
        String,
        Struct,
        Unsupported
    }

    /// <summary>
    /// A data type of the tag source: a base type, or a structure with its members.
    /// </summary>
    public class DataType
    {
        public string Name { get; set; }
        public TagType Type { get; set; }
        public List<DataTypeMember> Members { get; set; }

        public DataType(Dictionary<string, DataType> providerTypes, string tagPrefix, string typePrefix, string sourceName, Dictionary<string, Structure> structures)
        {
            // The host resolves tags of this type through these; the reader only hands them on.
        }
    }

    public class DataTypeMember
    {
        public string Name { get; set; }
        public DataType Type { get; set; }
        public int[] Dimensions { get; set; }
    }
}
