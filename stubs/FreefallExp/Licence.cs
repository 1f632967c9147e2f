// Stand-in for the licence check. It always refuses: the program stays in demo mode, and no
// serial number is accepted.
namespace FreefallExp
{
	public static unsafe partial class Module1
	{
		/// <summary>Nonzero while the program is not registered, which here is always.</summary>
		public static int showWelcome()
		{
			return 1;
		}

		/// <summary>0: the serial number is refused.</summary>
		public static int RegisterSerial(sbyte* serial)
		{
			return 0;
		}
	}
}
