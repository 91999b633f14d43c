/*
 * Reads a CSV export of tag rows into a name-keyed dictionary of Variable objects and registers
 * each structure layout it finds as a DataType in a shared type registry. ReadCSVFile walks the
 * rows in order: scalar and array rows become variables, while a row whose type code names a
 * structure hands the reader to ProcessStruct. ProcessStruct consumes the member rows that follow,
 * recursing for nested structures, and returns the first row that does not belong, so the caller
 * processes that row without reading again. Type codes are the text before the first '-', looked
 * up in a code table that resolves to base DataTypes, with Unsupported as the fallback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TagSourceLibrary;
using TagSourceLibrary.Data;
using TagSourceLibrary.PLC;
using System.Windows.Forms;

namespace LanbeNo
{
    class VariableReader
    {
        /// <summary>
        /// Maps a type code prefix to one of the base type names; the AR1/AR2 variants resolve to
        /// the same base type as their element code.
        /// </summary>
        private Dictionary<string, string> dictionaryGALNOTRO = new Dictionary<string, string>();
        /// <summary>
        /// Type code prefixes that mark a structure row; IsStructDefinition compares against these
        /// exactly.
        /// </summary>
        private List<string> UDSTypes = new List<string>();
        /// <summary>
        /// Registry of every known type keyed by name: the base types plus each structure
        /// registered by ProcessStruct. The same dictionary is handed to every DataType created
        /// here and is returned by GetProviderTypes.
        /// </summary>
        private Dictionary<string, DataType> _providerTypes = new Dictionary<string, DataType>();

        private string SourceName;
        private Dictionary<string, Structure> Structures;

        /// <summary>
        /// Base type names, used both as keys in _providerTypes and as values in the code table.
        /// </summary>
        private string constBool = "Boolean";
        private string constInt = "Integer";
        private string constReal = "Real";
        private string constStr = "String";
        private string constUnsup = "Unsupported";

        /// <summary>
        /// SourceName and Structures must be assigned before AddDataTypes runs, because every base
        /// DataType is built from them.
        /// </summary>
        public VariableReader(string sourceName, Dictionary<string, Structure> structures)
        {
            SourceName = sourceName;
            Structures = structures;

            DictionaryConstructor();
            UDSTypesDictConstructor();
            AddDataTypes();
        }

        /// <summary>
        /// Column layout used throughout: 0 is the type code, 1 the full tag name, 8 and 9 the
        /// array sizes, 17 the structure name. Rows with an empty first column or a first column
        /// starting with "##" are skipped. If a name repeats, the first structure entry is kept,
        /// and a scalar entry keeps the largest size in each dimension.
        /// </summary>
        public Dictionary<string, Variable> ReadCSVFile(string filePath)
        {
            var fields = new List<string>();
            Dictionary<string, Variable> variablesDict = new Dictionary<string, Variable>();

            var reader = new CsvFileReader(filePath, EmptyLineBehavior.Ignore);

            bool readOK = true;
            bool lineAlreadyRead = false;
            while (readOK)
            {
                // After ProcessStruct returns, fields already holds the next unprocessed row, so
                // reading again here would drop it.
                if (!lineAlreadyRead)
                {
                    readOK = reader.ReadRow(fields);
                    if (!readOK)
                        break;
                }
                lineAlreadyRead = false;
                if (fields[0].Length != 0)
                {
                    if (!fields[0].StartsWith("##"))
                    {
                        string datatype = fields[0];
                        Variable var = new Variable();
                        if (IsStructDefinition(datatype))
                        {
                            var.Name = RemoveArrayIndexes(fields[1]);
                            string structName = fields[17];
                            var.DataType = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
                            var.DataType.Name = structName;
                            var.DataType.Type = TagType.Struct;

                            int arraySize = 0;
                            bool isArray = false;
                            string str = fields[8];
                            // The size column holds the highest index, so a value of 4 gives a
                            // dimension of 5.
                            if (datatype.Contains("AR") && str.Length != 0)// Array of structures
                            {
                                isArray = true;
                                arraySize = int.Parse(str);
                                var.Dimensions = new List<int>() { arraySize + 1 }.ToArray();
                            }

                            List<string> lastReadFields = ProcessStruct(structName,var.Name, datatype, isArray, arraySize, ref reader);
                            // An empty list means ProcessStruct reached the end of the file, which
                            // ends the loop.
                            if (lastReadFields.Count() == 0)
                                readOK = false;
                            else
                            {
                                fields.Clear();
                                // The returned list becomes the buffer for later ReadRow calls.
                                fields = lastReadFields;
                            }
                            lineAlreadyRead = true; //Sintomas de ter rodado ate struct e ler o seguinte de novo num mesmo ReadCSVFile
                            if (!variablesDict.ContainsKey(var.Name))
                                variablesDict.Add(var.Name, var);
                        }
                        else
                        {
                            var.Name = RemoveArrayIndexes(fields[1]);
                            var.DataType = GetDataType(datatype);
                            // Dimensions come from the "(n)" groups in the type column, not from
                            // the name, which has already had its indexes stripped.
                            var.Dimensions = GetDimensions(fields[0]);
                            if (variablesDict.ContainsKey(var.Name))
                            {
                                try
                                {
                                    // Grows the stored dimensions in place. If the counts differ
                                    // or either side is null, the exception is swallowed and the
                                    // stored entry stays unchanged.
                                    UpdateDimensions(variablesDict[var.Name].Dimensions, var.Dimensions);
                                }catch(Exception){ }
                                    
                            }
                            else
                                variablesDict.Add(var.Name, var);

                        }
                    }
                }
            }

            return variablesDict;
        }


        public Dictionary<string, DataType> GetProviderTypes()
        {
            return _providerTypes;
        }

        /// <summary>
        /// Matches only direct members. For struct "A", "A.b" leaves ".b" with one dot and returns
        /// true, while "A.b.c" leaves two dots and returns false. Equal dot counts, as with "A"
        /// against "A", always return false.
        /// </summary>
        public bool IsMemberOfStruct(string fullname, string structname)
        {
            if (fullname.Count(x => x == '.') == structname.Count(x => x == '.'))
                return false;
            if ((fullname.StartsWith(structname)) && (fullname.Contains(".")))
            {
                // Replace removes every occurrence of structname, not only the leading one.
                string name = fullname.Replace(structname, "");
                if (name.Count(x => x == '.') > 1)
                    return false;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the text after the last dot, or an empty string when the name is empty or has no
        /// dot.
        /// </summary>
        public string GetMemberName(String tagref)
        {
            if ((tagref.Length == 0) || (!tagref.Contains(".")))
                return "";
            return tagref.Split('.').Last();
        }

        /// <summary>
        /// Increments all (1 dimension or more) indexes of a list by 1
        /// </summary>
        /// <param name="listArrayIndex">List of array indexes</param>
        public void IncrementArrayIndexes(ref List<int> listArrayIndex)
        {
            for (int i = 0; i < listArrayIndex.Count; i++)
                listArrayIndex[i] = listArrayIndex[i] + 1;
        }

        /// <summary>
        /// Read Hint field and set Data Type accordingly, reading into reader is necessary
        /// to skip n lines until end of structure if DataType is an array
        /// </summary>
        public List<string> ProcessStruct(string structname, string tagname, string datatype, bool isArray, int array1Dsize, ref CsvFileReader reader)
        {
            var fields = new List<string>();

            DataType listStruct = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
            listStruct.Members = new List<DataTypeMember>();
            listStruct.Name = structname;
            listStruct.Type = TagType.Struct;

            // Rows for each element of an array of structures come before the member rows, so they
            // are skipped here; array1Dsize is the highest index, so array1Dsize + 1 rows are
            // consumed, as many as the dimension set by the caller.
            if (isArray)
            {
                for (int i = 0; i <= array1Dsize; i++)
                    reader.ReadRow(fields);
                fields.Clear();
            }

            bool readOK = true;
            bool lastLine = false;
            while (readOK)
            {
                // lastLine is set after a nested ProcessStruct, whose returned row must be
                // examined here before any new row is read.
                if(!lastLine)
                    readOK = reader.ReadRow(fields);
                lastLine = false;
                // An empty or one-column row, or a row outside this structure, ends the loop, and
                // that row is the return value.
                if (fields.Count <= 1 || !IsMemberOfStruct(fields[1], tagname))
                    break;
                string currDatatype = fields[0];
                if (IsStructDefinition(currDatatype))
                {
                    var currStructName = fields[17];

                    int arraySize = 0;
                    bool isArraySubstruct = false;
                    string str = fields[8];
                    if (fields[0].Contains("AR") && str.Length != 0)
                    {
                        isArraySubstruct = true;
                        arraySize = int.Parse(str);
                    }

                    // The recursion consumes the nested structure's own member rows before this
                    // level continues.
                    List<string> lastReadFields = ProcessStruct(currStructName, RemoveArrayIndexes(fields[1]), currDatatype, isArraySubstruct, arraySize, ref reader);
                    lastLine = true;
                    
                    DataTypeMember currStructMember = new DataTypeMember();
                    currStructMember.Type = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
                    currStructMember.Type.Name = currStructName;
                    currStructMember.Type.Type = TagType.Struct;
                    if (isArraySubstruct)
                        currStructMember.Dimensions = new List<int>() { arraySize + 1 }.ToArray();
                    else
                        currStructMember.Dimensions = GetDimensions(fields[0]);
                    // fields still holds the nested structure's header row here. It is replaced by
                    // the returned row only after the member is built.
                    currStructMember.Name = RemoveArrayIndexes(GetMemberName(fields[1]));
                    listStruct.Members.Add(currStructMember);

                    if (lastReadFields.Count() == 0)
                        readOK = false;
                    fields.Clear();
                    fields = lastReadFields;
                }
                else if (currDatatype.StartsWith("AR"))//Array processing
                {
                    DataTypeMember member = new DataTypeMember();
                    int n1, n2;
                    n1 = n2 = 0;

                    int.TryParse(fields[8], out n1);
                    int.TryParse(fields[9], out n2);
                    var dimensions = new List<int>();
                    if(n1 != 0)
                        dimensions.Add(n1);
                    if (n2 != 0)
                        dimensions.Add(n2);

                    if (n1 != 0 || n2 != 0)
                    {
                        // If the name does not end in "()", no dimensions are assigned, although
                        // the element rows are still skipped.
                        if (IsMemberArray(fields[1]))
                        {
                            IncrementArrayIndexes(ref dimensions);
                            member.Dimensions = dimensions.ToArray();
                        }
                        if (n2 == 0)
                            reader.SkipLines(n1);
                        else
                            reader.SkipLines(n2 * n1);
                    }
                    member.Type = GetDataType(currDatatype);
                    member.Name = RemoveArrayIndexes(GetMemberName(fields[1]));
                    listStruct.Members.Add(member);
                }
                else
                {
                    DataTypeMember member = new DataTypeMember();
                    member.Type = GetDataType(currDatatype);
                    member.Dimensions = GetDimensions(fields[0]);
                    // Unlike the other branches, the member name keeps any array indexes.
                    member.Name = GetMemberName(fields[1]);
                    listStruct.Members.Add(member);
                }

                // The row buffer is cleared only when it was consumed. After a nested structure it
                // holds the row still to be examined.
                if (!lastLine)
                    fields.Clear();
            }

            // Structures with no members are not registered. The first layout registered under a
            // name is kept.
            if (!_providerTypes.ContainsKey(structname) && listStruct.Members.Count() > 0)
                _providerTypes.Add(structname, listStruct);

            return fields;
        }


        public bool IsMemberArray(string fulltagname)
        {
            return fulltagname.EndsWith("()");
        }

        public string RemoveArrayIndexes(string str)
        {
            if (str.IndexOf('(') != (-1))
                return str.Substring(0, str.IndexOf('('));
            else
                return str;
        }
        /// <summary>
        /// Only the text before the first '-' is compared, so "USTRUC-x" is a structure and
        /// "AR1USTRUC" counts as one too.
        /// </summary>
        public bool IsStructDefinition(string datatype)
        {
            string[] parts = datatype.Split('-');
            return UDSTypes.Any(stringToCheck => stringToCheck == parts[0]);
        }

        private DataType GetDataType(string str)
        {
            // Ensures the base types exist before they are indexed below.
            AddDataTypes();
            int index = str.IndexOf('-');
            // Without a '-' or with an unknown prefix the Unsupported type is returned. "S16-x"
            // gives prefix "S16", which maps to Integer.
            if (index != (-1))
            {
                str = str.Substring(0, index);
                if (dictionaryGALNOTRO.ContainsKey(str))
                {
                    string decodedDataType = dictionaryGALNOTRO[str];
                    return _providerTypes[decodedDataType];
                }
                else
                    return _providerTypes[constUnsup];
            }
            else
                return _providerTypes[constUnsup];
        }
        /// <summary>
        /// Each "(n)" group becomes n + 1, so "X(3)(4)" gives [4, 5]. Null is returned when there
        /// is no group.
        /// </summary>
        private int[] GetDimensions(string str)
        {
            MatchCollection matches = Regex.Matches(str, @"\((\d+)\)");
            List<int> dimensions = new List<int>();
            for (int i = 0; i < matches.Count; i++)
            {
                string num = matches[i].Groups[1].Captures[0].Value;
                dimensions.Add(int.Parse(num) + 1);
            }
            if (dimensions.Count > 0)
                return dimensions.ToArray();
            else
                return null;
        }

        /// <summary>
        /// Raises each target entry to the new value where that is larger: [3, 2] against [5, 1]
        /// becomes [5, 2].
        /// </summary>
        private void UpdateDimensions(int[] targetDimensions, int[] newDimensions)
        {
            if(targetDimensions == null ^ newDimensions == null)
                 throw new ArgumentNullException();
            if(targetDimensions.Length != newDimensions.Length)
                throw new ArgumentException("Dimensions length do not match");
            for (int i = 0; i < targetDimensions.Length; i++)
            {
                if (targetDimensions[i] < newDimensions[i])
                    targetDimensions[i] = newDimensions[i];
            }
        }

        /// <summary>
        /// Idempotent: each base type is added only when its name is missing, so repeated calls
        /// from GetDataType add nothing.
        /// </summary>
        private void AddDataTypes()
        {
            //Adiciona os tipos, se estes ainda não estiverem adicionados
            if (!(_providerTypes.ContainsKey(constBool)))
            {
                var dataType = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
                dataType.Name = constBool;
                dataType.Type = TagType.Bool;
                _providerTypes.Add(constBool, dataType);
            }
            if (!(_providerTypes.ContainsKey(constInt)))
            {
                var dataType = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
                dataType.Name = constInt;
                dataType.Type = TagType.Int;
                _providerTypes.Add(constInt, dataType);
            }
            if (!(_providerTypes.ContainsKey(constReal)))
            {
                var dataType = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
                dataType.Name = constReal;
                dataType.Type = TagType.Real;
                _providerTypes.Add(constReal, dataType);
            }
            if (!(_providerTypes.ContainsKey(constStr)))
            {
                var dataType = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
                dataType.Name = constStr;
                dataType.Type = TagType.String;
                _providerTypes.Add(constStr, dataType);
            }
            if (!(_providerTypes.ContainsKey(constUnsup)))
            {
                var dataType = new DataType(_providerTypes, "TAG:", "P_", SourceName, Structures);
                dataType.Name = constUnsup;
                dataType.Type = TagType.Unsupported;
                _providerTypes.Add(constUnsup, dataType);
            }
        }

        /// <summary>
        /// Must run only once, because Dictionary.Add throws on a duplicate key.
        /// </summary>
        private void DictionaryConstructor()
        {
            dictionaryGALNOTRO.Add("C", constBool);
            dictionaryGALNOTRO.Add("SBR", constBool);
            dictionaryGALNOTRO.Add("SBRW", constBool);
            dictionaryGALNOTRO.Add("US8", constInt);
            dictionaryGALNOTRO.Add("S16", constInt);
            dictionaryGALNOTRO.Add("BCD16", constInt);
            dictionaryGALNOTRO.Add("US16", constInt);
            dictionaryGALNOTRO.Add("SWR", constInt);
            dictionaryGALNOTRO.Add("SWRW", constInt);
            dictionaryGALNOTRO.Add("S32", constInt);
            dictionaryGALNOTRO.Add("BCD32", constInt);
            dictionaryGALNOTRO.Add("F32", constReal);
            dictionaryGALNOTRO.Add("AR1C", constBool);
            dictionaryGALNOTRO.Add("AR2C", constBool);
            dictionaryGALNOTRO.Add("AR1US8", constInt);
            dictionaryGALNOTRO.Add("AR2US8", constInt);
            dictionaryGALNOTRO.Add("STR", constStr);
            dictionaryGALNOTRO.Add("SSTR", constStr);
            dictionaryGALNOTRO.Add("AR1STR", constStr);
            dictionaryGALNOTRO.Add("AR2STR", constStr);
            dictionaryGALNOTRO.Add("AR1S16", constInt);
            dictionaryGALNOTRO.Add("AR2S16", constInt);
            dictionaryGALNOTRO.Add("AR1US16", constInt);
            dictionaryGALNOTRO.Add("AR2US16", constInt);
            dictionaryGALNOTRO.Add("AR1BCD16", constInt);
            dictionaryGALNOTRO.Add("AR2BCD16", constInt);
            dictionaryGALNOTRO.Add("AR1S32", constInt);
            dictionaryGALNOTRO.Add("AR2S32", constInt);
            dictionaryGALNOTRO.Add("AR1BCD32", constInt);
            dictionaryGALNOTRO.Add("AR2BCD32", constInt);
            dictionaryGALNOTRO.Add("AR1F32", constReal);
            dictionaryGALNOTRO.Add("AR2F32", constReal);
            dictionaryGALNOTRO.Add("DI", constBool);
            dictionaryGALNOTRO.Add("DO", constBool);
            dictionaryGALNOTRO.Add("MST", constInt);
            dictionaryGALNOTRO.Add("AIS32", constInt);
            dictionaryGALNOTRO.Add("AOS32", constInt);
            dictionaryGALNOTRO.Add("AIF32", constReal);
            dictionaryGALNOTRO.Add("AOF32", constReal);
        }

        private void UDSTypesDictConstructor()
        {
            UDSTypes.Add("USTRUC");
            UDSTypes.Add("SSTRUC");
            UDSTypes.Add("AR1USTRUC");
        }
    }
}

/// <summary>
/// ReadCSVFile opens its reader with Ignore.
/// </summary>
internal enum EmptyLineBehavior
{
    NoColumns,
    EmptyColumn,
    Ignore,
    EndOfFile
}
