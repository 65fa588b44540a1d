namespace ZALRAZO.Odoo
{
    /// <summary>
    /// Odoo addresses, all built from one base URL; the ZALRAZO_ODOO_URL environment setting points it at another server.
    /// </summary>
    public static class OdooLinks
    {
        public static string urlBase = System.Environment.GetEnvironmentVariable("ZALRAZO_ODOO_URL") ?? "https://erp.vendor.example";
        public static string stagingUrlBase = "https://staging.erp.vendor.example";
        public static bool staging { get; set; }

        /// <summary>
        /// Staging wins whenever it is set, and GetHttpClient sets it on every call, so the last
        /// client built decides every link below. Trailing slashes are trimmed because each path
        /// starts with "/": a base ending in "/" would otherwise give "//web/session/destroy".
        /// </summary>
        public static string GetUrlBase()
        {
            return (staging ? stagingUrlBase : urlBase).TrimEnd('/');
        }

        public static string authenticateURL => GetUrlBase() + "/web/session/authenticate";
        public static string sessionInfoURL => GetUrlBase() + "/web/session/get_session_info";
        public static string logoutURL => GetUrlBase() + "/web/session/destroy";
        public static string magicCodeURL => GetUrlBase() + "/api/auth_unique_link/v1/SendLink";
        public static string forgotPasswordURL => GetUrlBase() + "/web/reset_password";
        public static string licensesPortal => GetUrlBase() + "/my/licenses";
        public static string faq => GetUrlBase() + "/launcher-v2/FAQ-launcher.pdf";
        public static string ticketURL => GetUrlBase() + "/api/helpdesk/v1/Ticket/New";
        public static string manifestDataWithImages => GetUrlBase() + "/api/launcher/v1/Manifest/Images";
        public static string manifestDataWithoutImages => GetUrlBase() + "/api/launcher/v1/Manifest";
    }
}
