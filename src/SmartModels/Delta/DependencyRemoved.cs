/*
 * Stateless marker for a removed dependency; because the constructor is private, the shared
 * Instance is the only object ever made.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class DependencyRemoved : ISpecificChange
    {
        private static DependencyRemoved instance = new DependencyRemoved();

        public static DependencyRemoved Instance
        {
            get { return instance; }
        }

        private DependencyRemoved()
        {

        }
    }
}
