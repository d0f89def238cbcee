/*
 * Declares the CustomStyles class, which has no members or behaviour.
 */
namespace Installer.Client.StartMenu.Styles
{
    public class CustomStyles
    {
    }
}
