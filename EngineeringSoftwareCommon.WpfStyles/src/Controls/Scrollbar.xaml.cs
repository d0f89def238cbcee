/*
 * Declares a class with no members, only an empty constructor.
 */
namespace EngineeringSoftwareCommon.WpfStyles.Controls
{
    public class Scrollbar
    {
        public Scrollbar() { }
    }
}
