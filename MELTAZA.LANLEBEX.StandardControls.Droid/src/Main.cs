/*
 * Offers a static Init method whose body is empty, so calling it changes nothing.
 */
namespace MELTAZA.LANLEBEX.StandardControls.Droid
{
    public class Main
	{
		public static void Init()
		{
		}
	}
}
