/*
 * Builds license-server URL paths from identifiers and posts them through OdooRequests.PostAsync,
 * returning each raw HttpResponseMessage for the caller to interpret. Three private helpers each
 * fill one path template and append a command suffix. The public methods only choose the helper
 * and the suffix. Serial-scoped calls take application, serial and hardware identifiers, Serial
 * takes application and hardware, and the hardware-only overloads act on a whole machine. The
 * class keeps no state, so calls need no order.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Odoo.License
{
    /// <summary>
    /// Software license api
    /// </summary>
    public static class SoftwareLicenseApi
    {
        /// <summary>
        /// The private templates below spell these segments out literally instead of composing them
        /// from these constants, so editing one does not change the other.
        /// </summary>
        public const string URL_BASE = "/api/license/v1";
        public const string URL_VAR_IDENTIFIER = "/identifier/";
        public const string URL_VAR_SERIAL = "/serial/";
        public const string URL_VAR_HARDWARE = "/hardware/";

        /// <summary>
        /// Example: ("app", "ABC", "HW1") plus "/Activate" yields
        /// "/api/license/v1/identifier/app/serial/ABC/hardware/HW1/Activate". Values are inserted
        /// without escaping, and a null argument becomes an empty segment.
        /// </summary>
        private const string __URL_IDENTIFIER_SERIAL_HARDWARE = "/api/license/v1/identifier/{0}/serial/{1}/hardware/{2}";
        private const string __URL_IDENTIFIER_HARDWARE = "/api/license/v1/identifier/{0}/hardware/{1}";
        private const string __URL_HARDWARE = "/api/license/v1/hardware/{0}";
        private const string __URL_RESET_TESTING = "/api/license/v1/ResetUnitTesting";

        static async Task<HttpResponseMessage> SerialCommand(HttpClient client, string command, string application_identifier, string serial, string hardware_identifier, JSONNode json_params = null)
        {
            // The command is appended after formatting, so it must start with "/" to form its own
            // segment.
            string url = string.Format(__URL_IDENTIFIER_SERIAL_HARDWARE, application_identifier, serial, hardware_identifier) + command;
            // The response comes back unchanged, and exceptions from the post propagate to the
            // caller.
            return await OdooRequests.PostAsync(client, url, json_params);
        }
        
        public static async Task<HttpResponseMessage> Activate(HttpClient client, string application_identifier, string serial, string hardware_identifier, JSONNode json_params = null)
        {
            return await SerialCommand(client, "/Activate", application_identifier, serial, hardware_identifier, json_params);
        }

        public static async Task<HttpResponseMessage> Deactivate(HttpClient client, string application_identifier, string serial, string hardware_identifier, JSONNode json_params = null)
        {
            return await SerialCommand(client, "/Deactivate", application_identifier, serial, hardware_identifier, json_params);
        }

        public static async Task<HttpResponseMessage> Validate(HttpClient client, string application_identifier, string serial, string hardware_identifier, JSONNode json_params = null)
        {
            return await SerialCommand(client, "/Validate", application_identifier, serial, hardware_identifier, json_params);
        }

        /// <summary>
        /// Example: ("app", "HW1") plus "/Serial" yields
        /// "/api/license/v1/identifier/app/hardware/HW1/Serial".
        /// </summary>
        static async Task<HttpResponseMessage> HardwareCommand(HttpClient client, string command, string application_identifier, string hardware_identifier, JSONNode json_params = null)
        {
            string url = string.Format(__URL_IDENTIFIER_HARDWARE, application_identifier, hardware_identifier) + command;
            return await OdooRequests.PostAsync(client, url, json_params);
        }

        public static async Task<HttpResponseMessage> Serial(HttpClient client, string application_identifier, string hardware_identifier, JSONNode json_params = null)
        {
            return await HardwareCommand(client, "/Serial", application_identifier, hardware_identifier, json_params);
        }

        /// <summary>
        /// Example: "HW1" plus "/Deactivate" yields "/api/license/v1/hardware/HW1/Deactivate", with
        /// no application or serial in the path.
        /// </summary>
        static async Task<HttpResponseMessage> HardwareBatchCommand(HttpClient client, string command, string hardware_identifier, JSONNode json_params = null)
        {
            string url = string.Format(__URL_HARDWARE, hardware_identifier) + command;
            return await OdooRequests.PostAsync(client, url, json_params);
        }
        
        /// <summary>
        /// This overload, unlike the one taking a serial, targets the hardware path only.
        /// </summary>
        public static async Task<HttpResponseMessage> Activate(HttpClient client, string hardware_identifier, JSONNode json_params = null)
        {
            return await HardwareBatchCommand(client, "/Activate", hardware_identifier, json_params);
        }

        public static async Task<HttpResponseMessage> Deactivate(HttpClient client, string hardware_identifier, JSONNode json_params = null)
        {
            return await HardwareBatchCommand(client, "/Deactivate", hardware_identifier, json_params);
        }
        
        public static async Task<HttpResponseMessage> Validate(HttpClient client, string hardware_identifier, JSONNode json_params = null)
        {
            return await HardwareBatchCommand(client, "/Validate", hardware_identifier, json_params);
        }

        public static async Task<HttpResponseMessage> ResetUnitTesting(HttpClient client, string same_hardware_identifier, string other_hardware_identifier)
        {
            // The template has no placeholders, so Format returns it as is.
            string url = string.Format(__URL_RESET_TESTING);
            // This endpoint takes no command suffix and sends both identifiers in the body under
            // fixed keys.
            JSONNode json = new JSONClass
            {
                ["same_hardware_identifier"] = same_hardware_identifier,
                ["other_hardware_identifier"] = other_hardware_identifier
            };

            return await OdooRequests.PostAsync(client, url, json);
        }
    }
}
