/*
 * Stateless marker for a shallow removal; unlike Removed, it doesn't make SmartModelChangeLog list
 * the model under RemovedModels.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class ShallowRemoved: ISpecificChange
    {
        private static ShallowRemoved instance = new ShallowRemoved();

        public static ShallowRemoved Instance
        {
            get { return instance; }
        }

        private ShallowRemoved()
        {

        }
    }
}
