/*
 * Reads the tag-export CSV named by args[0] through a VariableReader for source "PLC1" with no
 * known structures, prints each variable with its type and dimensions, then prints each provider
 * type that has a member list, with its members.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanbeNo;
using TagSourceLibrary;

// Does the host's part: reads the tag-export CSV named on the command line and prints what it holds.
class Program
{
    static string Dims(int[] dimensions)
    {
        // A null array, as for a scalar, prints nothing, while {2, 3} prints "[2,3]".
        return dimensions == null ? "" : "[" + string.Join(",", dimensions) + "]";
    }

    static void Main(string[] args)
    {
        var reader = new VariableReader("PLC1", new Dictionary<string, Structure>());
        foreach (var variable in reader.ReadCSVFile(args[0]).Values)
            Console.WriteLine("variable {0}: {1}{2}", variable.Name, variable.DataType.Name, Dims(variable.Dimensions));
        // Types whose Members is null are left out, so only types with a member list are printed.
        foreach (var type in reader.GetProviderTypes().Values.Where(t => t.Members != null))
        {
            Console.WriteLine("structure type {0}:", type.Name);
            foreach (var member in type.Members)
                Console.WriteLine("  {0}: {1}{2}", member.Name, member.Type.Name, Dims(member.Dimensions));
        }
    }
}
