/*
 * Marker that SmartModelChangeLog.Add(SMObject) records when an item is added without a stated
 * change.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class Unknown : ISpecificChange
    {
        private static Unknown instance = new Unknown();

        public static Unknown Instance
        {
            get { return instance; }
        }

        private Unknown()
        {

        }
    }
}
