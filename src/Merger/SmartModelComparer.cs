/*
 * Orders smart-model meta objects so that an ancestor sorts before any type that descends from it.
 * Ancestry is found by walking Parent chains, using SoftEquals to decide whether two objects are
 * the same. Four same-type pairings are checked: meta classes, meta-class-to-property links
 * (compared through their MetaClass), meta proxies, and meta-proxy properties (compared through
 * their MetaProxy). Only for meta classes does an unrelated pair also get ordered by the depth of
 * its inheritance chain. Any pair that none of these rules decides, including mixed types, goes to
 * the wrapped default comparer, or compares as 0 when there is none.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using CYVIVEX.Kernel;
using CYVIVEX.SmartModelling.Common.Models;
using CYVIVEX.SmartModelling.Common.SmartModels.Models.Proxy;

namespace CYVIVEX.SmartModelling.Common.Merger
{
    /// <summary>
    /// Comparer class for sorting in particular orders
    /// </summary>
    public class InheritanceAwareSmartModelComparer : Comparer<ISMObject>
    {
        /// <summary>
        /// Null is allowed; every pair that the inheritance rules leave undecided then compares as
        /// 0, which a sort treats as a tie.
        /// </summary>
        private Comparer<ISMObject> m_defaultComparer = null;

        /// <summary>
        /// Creates a default comparer
        /// </summary>
        /// <param name="defaultComparer"></param>
        public InheritanceAwareSmartModelComparer(Comparer<ISMObject> defaultComparer)
        {
            m_defaultComparer = defaultComparer;
        }

        /// <summary>
        /// Compare two parameters
        /// </summary>
        public override int Compare(ISMObject x, ISMObject y)
        {
            // Both arguments must have the same kind; for example, a meta class compared with a
            // proxy skips every branch and goes straight to the fallback.
            if (x is SMMetaClass && y is SMMetaClass)
            {
                SMMetaClass mcx = (SMMetaClass)x;
                SMMetaClass mcy = (SMMetaClass)y;

                //Don't compare if it's the same
                if (mcx != null && mcy != null && !mcx.SoftEquals(mcy))
                {
                    //Check inheritance prerequisites
                    int lvlx = 0;
                    // Walks x's ancestors looking for y. For example, if x is Derived and its
                    // Parent is Base, and y is Base, the first step matches and 1 is returned, so
                    // x sorts after y. When there is no match, lvlx ends up equal to the number of
                    // ancestors of x.
                    while (mcx.Parent != null)
                    {
                        mcx = mcx.Parent;
                        if(mcx.SoftEquals(mcy))
                        {
                            return 1;
                        }

                        lvlx++;
                    }

                    // The first loop moved mcx up to the root, so it is reset to x because the
                    // second loop must test against x itself.
                    mcx = (SMMetaClass)x;
                    int lvly = 0;
                    // This mirrors the first loop: if x is found among y's ancestors, y is the
                    // descendant and -1 puts x first.
                    while (mcy.Parent != null)
                    {
                        mcy = mcy.Parent;
                        if (mcy.SoftEquals(mcx))
                        {
                            return -1;
                        }
                        lvly++;
                    }

                    // The classes are unrelated at this point, so the deeper one sorts later. For
                    // example, x with three ancestors and y with one give 3 > 1, which returns 1.
                    // Equal depths fall through to the default comparer.
                    if (lvlx > lvly)
                    {
                        return 1;
                    }
                    else if (lvly > lvlx)
                    {
                        return -1;
                    }
                }
            }
            else if (x is SMMetaClass2MetaProperty && y is SMMetaClass2MetaProperty)
            {
                //Find their metaclass and do the same
                SMMetaClass mcx = ((SMMetaClass2MetaProperty)x).MetaClass;
                // Links are ordered by ancestry of their meta classes only; there is no depth
                // tie-break, so unrelated classes fall to the default comparer.
                SMMetaClass mcy = ((SMMetaClass2MetaProperty)y).MetaClass;

                //Don't compare if it's the same
                if (mcx != null && mcy != null && !mcx.SoftEquals(mcy))
                {
                    //Check inheritance prerequisites
                    while (mcx.Parent != null)
                    {
                        mcx = mcx.Parent;
                        if (mcx.SoftEquals(mcy))
                        {
                            return 1;
                        }
                    }

                    // The link's MetaClass is read again because mcx now points at the top of the
                    // chain.
                    mcx = ((SMMetaClass2MetaProperty)x).MetaClass;
                    while (mcy.Parent != null)
                    {
                        mcy = mcy.Parent;
                        if (mcy.SoftEquals(mcx))
                        {
                            return -1;
                        }
                    }
                }
            }
            else if(x is SMMetaProxy && y is SMMetaProxy)
            {
                SMMetaProxy ppx = (SMMetaProxy)x;
                SMMetaProxy ppy = (SMMetaProxy)y;

                //Don't compare if it's the same
                if (ppx != null && ppy != null && !ppx.SoftEquals(ppy))
                {
                    //Check inheritance prerequisites
                    while (ppx.Parent != null)
                    {
                        ppx = ppx.Parent;
                        if (ppx.SoftEquals(ppy))
                        {
                            return 1;
                        }
                    }

                    ppx = (SMMetaProxy)x;
                    while (ppy.Parent != null)
                    {
                        ppy = ppy.Parent;
                        if (ppy.SoftEquals(ppx))
                        {
                            return -1;
                        }
                    }
                }
            }
            else if (x is SMMetaProxyProperty && y is SMMetaProxyProperty)
            {
                //Find their metaproxy and do the same
                SMMetaProxy ppx = ((SMMetaProxyProperty)x).MetaProxy;
                // Proxy properties are compared through their owning meta proxies; a null proxy on
                // either side skips straight to the fallback.
                SMMetaProxy ppy = ((SMMetaProxyProperty)y).MetaProxy;

                //Don't compare if it's the same
                if (ppx != null && ppy != null && !ppx.SoftEquals(ppy))
                {
                    //Check inheritance prerequisites
                    while (ppx.Parent != null)
                    {
                        ppx = ppx.Parent;
                        if (ppx.SoftEquals(ppy))
                        {
                            return 1;
                        }
                    }

                    ppx = ((SMMetaProxyProperty)x).MetaProxy;
                    while (ppy.Parent != null)
                    {
                        ppy = ppy.Parent;
                        if (ppy.SoftEquals(ppx))
                        {
                            return -1;
                        }
                    }
                }
            }
            

            // Also reached when an inheritance branch ran but found no ancestor relation.
            if (m_defaultComparer != null)
            {
                return m_defaultComparer.Compare(x, y);
            }
            else
            {
                return 0;
            }
        }
    }
}
