/*
 * Stateless marker for a model added from a project; the private constructor leaves Instance as
 * its only object.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class AddedFromProject : ISpecificChange
    {
        private static AddedFromProject instance = new AddedFromProject();

        public static AddedFromProject Instance
        {
            get { return instance; }
        }

        private AddedFromProject()
        {

        }
    }
}
