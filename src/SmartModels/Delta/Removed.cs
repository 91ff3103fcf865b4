/*
 * Marker that SmartModelChangeLog checks by type to put a model into its RemovedModels set.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class Removed : ISpecificChange
    {
        private static Removed instance = new Removed();

        public static Removed Instance
        {
            get { return instance; }
        }

        private Removed()
        {

        }
    }
}
