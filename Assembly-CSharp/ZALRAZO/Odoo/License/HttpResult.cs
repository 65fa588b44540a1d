/*
 * Enumerates an HTTP outcome: None by default, Success, or Error.
 */
namespace ZALRAZO.Odoo.License
{
	public enum HttpResult
	{
		None,
		Success,
		Error
	}
}
