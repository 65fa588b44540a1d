/*
 * Returns the first UnityEngine.Object among the arguments, or null when there is none or the
 * array is null.
 */
using UnityEngine;

namespace ZALRAZO.Unity
{
	public static class Context
	{
		public static Object Get(params object[] paramList)
		{
			Object	context	= null;
			if (paramList != null)
			{
				for (int i=0;i<paramList.Length;i++)
				{
					if (paramList[i] is Object)
					{
						context	= paramList[i] as Object;
						break;
					}
				}
			}
			return context;
		}
	}
}
