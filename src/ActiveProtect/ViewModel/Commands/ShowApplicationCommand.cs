/*
 * Declares an empty command class that has no members or behavior.
 */
namespace ActiveProtect.ViewModel.Commands
{
    public class ShowApplicationCommand
    {
    }
}
