/*
 * Holds one unsigned constant, DEFAULT_PRODUCT_ID, set to 1.
 */
using ZALRAZO.Utils.Log;

namespace ZALRAZO.License
{
	public class Const
	{
		public const uint DEFAULT_PRODUCT_ID = 1;
	}
}
