/*
 * Orders SMMetaClass2MetaProperty links by their nullable OrderID for sorting. A link without an
 * OrderID comes before any link that has one, and two links without one are ordered by their
 * MetaProperty's Description.
 */
using System.Collections.Generic;
using CYVIVEX.SmartModelling.Common.Models;

namespace CYVIVEX.SmartModelling.Common.Merger.SpecialType
{
    public class SMMetaClass2MetaPropertyComparer : IComparer<SMMetaClass2MetaProperty>
    {
        private const int MORE = 1;
        private const int LESS = -1;
        private const int EQUAL = 0;

        /// <summary>
        /// Both arguments must be non-null because OrderID is read without a check. A null
        /// MetaProperty yields a null Description, which string.Compare puts before any text.
        /// </summary>
        public int Compare(SMMetaClass2MetaProperty x, SMMetaClass2MetaProperty y)
        {
            int? first = x.OrderID;
            int? second = y.OrderID;

            if (!first.HasValue)
            {
                if (!second.HasValue)
                    return string.Compare(x.MetaProperty?.Description, y.MetaProperty?.Description);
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
