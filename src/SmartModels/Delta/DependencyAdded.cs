/*
 * Stateless marker for an added dependency; the private constructor leaves the shared Instance as
 * its only object.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class DependencyAdded : ISpecificChange
    {
        private static DependencyAdded instance = new DependencyAdded();

        public static DependencyAdded Instance
        {
            get { return instance; }
        }

        private DependencyAdded()
        {

        }
    }
}
