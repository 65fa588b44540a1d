/*
 * Adds nothing, so the text entity's tinting applies unchanged.
 */
namespace ZALRAZO.Core.Unity.UI
{
	public class UISubAdvancedTextMeshProEntity : UISubAdvancedTextEntity
	{

	}

}
