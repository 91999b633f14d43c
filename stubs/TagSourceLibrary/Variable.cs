// Stand-in for the host's tag-source library (TagSourceLibrary): not the real code, only what LanbeNo calls.
using TagSourceLibrary.Data;

namespace TagSourceLibrary.PLC
{
    /// <summary>
    /// A PLC variable: its name, its data type and, for an array, its dimensions (null for a scalar).
    /// </summary>
    public class Variable
    {
        public string Name { get; set; }
        public DataType DataType { get; set; }
        public int[] Dimensions { get; set; }
    }
}
