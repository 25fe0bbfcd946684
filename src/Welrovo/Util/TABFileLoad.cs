/*
 * Parses tab-separated text into rows of string fields. The first two non-blank lines, holding
 * field types and names, are skipped, and each later non-blank line becomes one row.
 */
using System.Collections.Generic;

namespace Welrovo.Util
{
    /// <summary>
    /// TAB表的一个字段
    /// </summary>
    public class FIELD
    {
        public string FieldValueStr;

        public FIELD(string value)
        {
            FieldValueStr = value;
        }
    }

    /// <summary>
    /// TAB表：第一行字段类型，第二行字段名，之后每行一条数据，字段用TAB分隔，空行跳过
    /// </summary>
    public class TABFileLoad
    {
        private List<List<FIELD>> mRows = new List<List<FIELD>>();

        public TABFileLoad(string name)
        {
        }

        public int RowsNum
        {
            get { return mRows.Count; }
        }

        public void OpenFromText(string text)
        {
            mRows.Clear();
            // Null or empty text leaves zero rows.
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            int lineIndex = 0;
            // Splitting on '\n' and trimming '\r' handles both LF and CRLF line endings.
            foreach (string line in text.Split('\n'))
            {
                string tempLine = line.TrimEnd('\r');
                // Blank lines are skipped before the header count, so they never count as the two
                // header lines.
                if (tempLine.Length == 0)
                {
                    continue;
                }
                //前两行为字段类型和字段名
                if (lineIndex++ < 2)
                {
                    continue;
                }
                List<FIELD> fields = new List<FIELD>();
                // Fields are not trimmed and empty ones are kept, so "a\t\tb" gives three fields,
                // and rows can differ in length.
                foreach (string value in tempLine.Split('\t'))
                {
                    fields.Add(new FIELD(value));
                }
                mRows.Add(fields);
            }
        }

        public List<FIELD> GetFieldsByIndex(int index)
        {
            // An index outside 0 to RowsNum-1 throws.
            return mRows[index];
        }
    }
}
