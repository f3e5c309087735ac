/*
 * Declares an empty class, and Commands.ShowApplication holds a shared instance.
 */
namespace WellaNia.ViewModel.Commands
{
	public class ShowApplicationCommand
	{
	}
}
