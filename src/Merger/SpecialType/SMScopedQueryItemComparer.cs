/*
 * Orders SMScopedQueryItem objects by nullable OrderID, with unnumbered items first and ordered
 * among themselves by Description. ScopedQueryMerger sorts merged items with this comparer before
 * renumbering them.
 */
using System.Collections.Generic;
using CYVIVEX.SmartModelling.Common.Models.ACM;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class SMScopedQueryItemComparer : IComparer<SMScopedQueryItem>
    {
        private const int MORE = 1;
        private const int LESS = -1;
        private const int EQUAL = 0;

        public int Compare(SMScopedQueryItem x, SMScopedQueryItem y)
        {
            int? first = x.OrderID;
            int? second = y.OrderID;

            // An item without an OrderID ranks below one that has an OrderID. After an ascending
            // sort, unnumbered items therefore receive the lowest new numbers when
            // ScopedQueryMerger renumbers them.
            if (!first.HasValue)
            {
                if (!second.HasValue)
                    return string.Compare(x.Description, y.Description);
                else
                    return LESS;
            }
            else if (!second.HasValue)
            {
                return MORE;
            }
            else
            {
                if (first == second)
                    return EQUAL;
                else
                    return first > second ? MORE : LESS;
            }
        }
    }
} // CYVIVEX.SmartModelling.Common.Merger.SpecialType namespace
