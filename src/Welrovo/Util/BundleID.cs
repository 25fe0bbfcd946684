/*
 * Parses unsigned integer IDs separated by a given string, appending them to a list the caller
 * passes by ref.
 */
using System;
using System.Collections.Generic;

namespace Welrovo.Util
{
    public class BundleID
    {
        /// <summary>
        /// 解析资源ID列表，ids总是返回一个列表（空文本时为空列表）
        /// </summary>
        public static void ParserAssetIDList(string text, string separator, ref List<ulong> ids)
        {
            // An existing list is appended to, not cleared.
            if (ids == null)
            {
                ids = new List<ulong>();
            }
            if (string.IsNullOrEmpty(text))
            {
                return;
            }
            // Empty entries are dropped and each entry is trimmed, so "1,,2," yields 1 and 2; text
            // that is not a number makes Convert.ToUInt64 throw.
            foreach (string id in text.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries))
            {
                ids.Add(Convert.ToUInt64(id.Trim()));
            }
        }
    }
}
