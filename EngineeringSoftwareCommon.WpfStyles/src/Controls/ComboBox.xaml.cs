/*
 * Holds a plain class that has no members beyond an empty constructor.
 */
namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public class ComboBox
    {
        public ComboBox()
        {

        }
    }
}
