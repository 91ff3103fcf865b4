/*
 * Stateless marker for a property value being set; the private constructor leaves Instance as its
 * only object.
 */
namespace CYVIVEX.SmartModelling.Common.SmartModels.Delta
{
    public class PropertyValueSet : ISpecificChange
    {
        private static PropertyValueSet instance = new PropertyValueSet();

        public static PropertyValueSet Instance
        {
            get { return instance; }
        }

        private PropertyValueSet()
        {

        }
    }
}
