/*
 * Orders smart models by where their exact runtime type sits in a given type list, so that models
 * can be sorted by type precedence.
 */
using System;
using System.Collections.Generic;

namespace CYVIVEX.SmartModelling.Common.Merger
{
#region Class: SMTypeComparer
    class SMTypeComparer : Comparer<ISMObject>
    {
        List<Type> orders;

        public SMTypeComparer (List<Type> orders)
        {
            this.orders = orders;
        }

        public override int Compare(ISMObject x, ISMObject y)
        {
            if(x == null || y == null) {
                throw new ArgumentNullException ("SmartModels mustn't be null");
            }

            // Types missing from the list get Int32.MaxValue, so they sort after every listed type
            // and tie with each other. For example, with orders [A, B], an x of type B and an
            // unlisted y compare as 1 against MaxValue, which returns -1.
            int xOrder = Int32.MaxValue;
            int yOrder = Int32.MaxValue;
            if(orders.Contains(x.GetType ())) {
                xOrder = orders.IndexOf (x.GetType ());
            }
            if (orders.Contains (y.GetType ())) {
                yOrder = orders.IndexOf (y.GetType ());
            }

            if (xOrder > yOrder) {
                return 1;
            } else if (xOrder < yOrder) {
                return -1;
            } else {
                return 0;
            }
        }

    }
#endregion
}
