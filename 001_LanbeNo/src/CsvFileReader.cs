using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// Reads a CSV file row by row: fields are separated by commas, a field in double quotes may hold
/// commas, and a doubled quote inside it stands for one quote.
/// </summary>
internal class CsvFileReader
{
    private readonly string[] lines;
    private readonly EmptyLineBehavior emptyLineBehavior;
    private int nextLine;

    public CsvFileReader(string path, EmptyLineBehavior emptyLineBehavior)
    {
        lines = File.ReadAllLines(path);
        this.emptyLineBehavior = emptyLineBehavior;
    }

    /// <summary>
    /// Fills columns with the next row's fields; false, with columns empty, at the end of the file.
    /// </summary>
    public bool ReadRow(List<string> columns)
    {
        columns.Clear();
        while (nextLine < lines.Length)
        {
            string line = lines[nextLine++];
            if (line.Length == 0)
            {
                switch (emptyLineBehavior)
                {
                    case EmptyLineBehavior.Ignore:
                        continue;
                    case EmptyLineBehavior.EndOfFile:
                        nextLine = lines.Length;
                        return false;
                    case EmptyLineBehavior.EmptyColumn:
                        columns.Add("");
                        break;
                }
                return true;
            }
            ParseLine(line, columns);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Skips the next n rows.
    /// </summary>
    public void SkipLines(int n)
    {
        var skipped = new List<string>();
        for (int i = 0; i < n; i++)
            ReadRow(skipped);
    }

    private static void ParseLine(string line, List<string> columns)
    {
        var field = new StringBuilder();
        bool quoted = false;
        for (int i = 0; i < line.Length; i++)
        {
            char c = line[i];
            if (quoted)
            {
                if (c != '"')
                    field.Append(c);
                else if (i + 1 < line.Length && line[i + 1] == '"')
                    field.Append(line[++i]);
                else
                    quoted = false;
            }
            else if (c == '"')
                quoted = true;
            else if (c == ',')
            {
                columns.Add(field.ToString());
                field.Clear();
            }
            else
                field.Append(c);
        }
        columns.Add(field.ToString());
    }
}
