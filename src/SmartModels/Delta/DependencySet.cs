/*
 * Stateless marker for a dependency being set; the private constructor leaves Instance as its only
 * object.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class DependencySet : ISpecificChange
    {
        private static DependencySet instance = new DependencySet();

        public static DependencySet Instance
        {
            get { return instance; }
        }

        private DependencySet()
        {

        }
    }
}
