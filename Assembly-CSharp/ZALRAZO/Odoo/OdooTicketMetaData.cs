using System;
using System.Net.NetworkInformation;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity.ThreadSafe;
using static ZALRAZO.Odoo.OdooTicket.OdooTicketData;

namespace ZALRAZO.Odoo
{
    /// <summary>
    /// What a support ticket carries besides the user's message: hardware and software tables, and the Odoo project tag.
    /// </summary>
    public static class OdooTicketMetaData
    {
        /// <summary>
        /// Each handler appends its rows to the software table.
        /// </summary>
        public static event Func<string, string> AppendSoftwareInfo;
        public static event Func<string> OnGetProjectTag;

        public static string GetSystemInformation()
        {
            IPGlobalProperties properties = IPGlobalProperties.GetIPGlobalProperties();
            string html = StartHTMLTable("Informations matérielles");
            html = AppendHTMLTableRow(html, "operating system", SystemInfo.operatingSystem);
            html = AppendHTMLTableRow(html, "processor type", SystemInfo.processorType);
            html = AppendHTMLTableRow(html, "system memory size", SystemInfo.systemMemorySize.ToString());
            html = AppendHTMLTableRow(html, "graphics device name", SystemInfo.graphicsDeviceName);
            html = AppendHTMLTableRow(html, "device name", SystemInfo.deviceName);
            html = AppendHTMLTableRow(html, "machine name", Environment.MachineName);
            html = AppendHTMLTableRow(html, "host name", properties.HostName);
            html = EndHTMLTable(html);

            string digest = StartHTMLTable("Informations logicielles");
            digest = AppendHTMLTableRow(digest, "hardwareID", HardwareInformation.GetHardwareIdentifier());
            if (AppendSoftwareInfo != null)
            {
                foreach (Func<string, string> append in AppendSoftwareInfo.GetInvocationList())
                    digest = append(digest);
            }
            return $"{html}<br>{EndHTMLTable(digest)}";
        }

        /// <summary>
        /// The overriding tag first, then the running program's project, then a fallback by ticket type.
        /// </summary>
        public static string GetProjectTag(string overridenProjectTag, TicketType ticketType)
        {
            string projectTag = overridenProjectTag;
            if (string.IsNullOrEmpty(projectTag))
                projectTag = OnGetProjectTag?.Invoke();
            if (string.IsNullOrEmpty(projectTag))
                projectTag = ticketType == TicketType.contact || ticketType == TicketType.other ? "Prospection" : "SDK";
            return projectTag;
        }
    }
}
