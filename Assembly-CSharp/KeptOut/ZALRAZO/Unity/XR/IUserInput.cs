/*
 * Groups the left and right controller inputs, a lookup by Side, a lock flag, a mapping and an
 * IPSMove_Wrapper.
 */
namespace ZALRAZO.Unity.XR
{
	public interface IUserInput
	{
		bool locked { get; set; }

		Mapping mapping { get; set; }


		IControllerInput left { get; }

		IControllerInput right { get; }


		IControllerInput Get(Side side);


		IPSMove_Wrapper psmove_Wrapper { get; }
	}
}
