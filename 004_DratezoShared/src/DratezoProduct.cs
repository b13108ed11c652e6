/*
 * Lists product editions, each pinned to an explicit, non-contiguous integer value.
 */
namespace Dratezo.Shared
{
	public enum DratezoProduct
	{
		TpcEducational2013 = 25,
		Tpc2013 = 28,
		McEducationalBoth2013 = 36,
		McStart2013 = 1001,
		McNext2013 = 1002,
		BrimetoPointCreator = 1003,
	}
}
