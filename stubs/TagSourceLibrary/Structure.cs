// Stand-in for the host's tag-source library (TagSourceLibrary): not the real code, only what LanbeNo calls.
namespace TagSourceLibrary
{
    /// <summary>
    /// A structure known to the host; the reader only hands the dictionary of them on.
    /// </summary>
    public class Structure
    {
    }
}
