/*
 * Stateless marker for an added model, with one shared Instance because the constructor is
 * private.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class Added : ISpecificChange
    {
        private static Added instance = new Added();

        public static Added Instance
        {
            get { return instance; }
        }

        private Added()
        {

        }
    }
}
