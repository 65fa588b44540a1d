/*
 * Builds support tickets and posts them to the Odoo ticket endpoint. OdooTicketData holds the form
 * fields, checks them with IsDataValid and turns them into request params through GetJSONParams.
 * Those params carry an HTML description made of the message, a contact table and the caller's
 * system information text. The static Send posts the params only when the data is valid and
 * returns the parsed reply, or null when nothing was sent.
 */
using ZALRAZO.Core;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.JSON;
using System.Threading.Tasks;

namespace ZALRAZO.Odoo
{
    public static class OdooTicket
    {
        public class OdooTicketData
        {
            public string email { get; private set; }
            /// <summary>
            /// Checked again on each access, so it follows the current email value.
            /// </summary>
            public bool isEmailValid => RegexUtils.IsValidEmailAddress(email);
            public string firstName { get; private set; }
            public string lastName { get; private set; }
            public string address { get; private set; }
            public string school { get; private set; }
            public string messageTitle { get; private set; }
            public string messageContent { get; private set; }
            public TicketType ticketType { get; private set; }
            public enum TicketType { bugReport, contact, other, accountCreation }

            public OdooTicketData(string email,
                                string lastName, string firstName,
                                string messageTitle, string messageContent, string address,
                                TicketType ticketType, string school = "")
            {
                this.email = email;
                this.lastName = lastName;
                this.firstName = firstName;
                this.address = address;
                this.school = school;
                this.messageTitle = messageTitle;
                this.messageContent = messageContent;
                this.ticketType = ticketType;
            }

            public bool IsDataValid()
            {
                // A valid email plus non-empty last name, first name, title and content are
                // required; address and school may be empty.
                bool isOk = isEmailValid;
                isOk &= !string.IsNullOrEmpty(lastName) && !string.IsNullOrEmpty(firstName) &&
                       !string.IsNullOrEmpty(messageTitle) && !string.IsNullOrEmpty(messageContent);

                return isOk;
            }

            /// <summary>
            /// Validation happens inside the static Send, so invalid data returns null without any
            /// request being made.
            /// </summary>
            public async Task<JSONNode> Send(string systemInformation, string project)
            {
                return await OdooTicket.Send(this, GetJSONParams(systemInformation, project));
            }

            internal JSONNode GetJSONParams(string systemInformation, string project)
            {
                JSONNode node = new JSONClass();
                node["name"].AsString = $"{lastName} {firstName}";
                node["email"].AsString = email;
                node["team"].AsString = "📘 Support (numérique)";
                // Account-creation tickets use a fixed project and subject and ignore both the
                // project argument and messageTitle.
                if (ticketType == TicketType.accountCreation)
                {
                    node["project"].AsString = "LAUNCH";
                    node["category"].AsString = "Numérique";
                    node["channel"].AsString = "E-Space";
                    node["subject"].AsString = "Création de compte";
                }
                else
                {
                    node["project"].AsString = project;
                    // Only bugReport gets the bug category; contact and other both fall under the
                    // digital category.
                    node["category"].AsString = ticketType == TicketType.bugReport ? "Rapport de Bug" : "Numérique";
                    node["channel"].AsString = "E-Space";
                    node["subject"].AsString = messageTitle;
                }

                // Contact details go into a two-column HTML table appended after the message.
                string table = StartHTMLTable("Contact");
                table = AppendHTMLTableRow(table, "Nom", lastName);
                table = AppendHTMLTableRow(table, "Prénom", firstName);
                table = AppendHTMLTableRow(table, "Email", email);
                table = AppendHTMLTableRow(table, "Adresse", address);
                table = AppendHTMLTableRow(table, "Établissement", school);
                table = EndHTMLTable(table);

                // Line feeds become <br> so line breaks survive in the HTML description; for
                // example "a\nb" becomes "a<br>b".
                string msgContent = messageContent.Replace("\n", "<br>");
                // Three line breaks separate the message, the contact table and the system
                // information.
                msgContent = $"{msgContent}<br><br><br>{table}<br><br><br>{systemInformation}";

                node["description"].AsString = msgContent;

                return node;
            }

            public static string StartHTMLTable(string title)
            {
                // The title cell spans both columns of the rows appended below it.
                return $"<table><thread><tr><th colspan=\"2\">{title}</th></tr></thread><tbody>";
            }

            public static string EndHTMLTable(string table)
            {
                return $"{table}</tbody></table>";
            }

            /// <summary>
            /// Returns a new string rather than changing the table in place, so each caller must
            /// reassign the result and close it with EndHTMLTable.
            /// </summary>
            public static string AppendHTMLTableRow(string table, string col1, string col2)
            {
                return $"{table}<tr><td>{col1}</td><td>{col2}</td></tr>";
            }
        }

        internal static async Task<JSONNode> Send(OdooTicketData ticketData, JSONNode jsonParams)
        {
            JSONNode serverResponse = null;
            if (ticketData.IsDataValid())
            {
                // Each ticket uses a fresh client against the default database with the standard
                // 45-second timeout.
                System.Net.Http.HttpResponseMessage response = await OdooRequests.PostAsync(OdooRequests.GetHttpClient(OdooRequests.TIMEOUT,
                                                                                                                        OdooRequests.DEFAULT_DATABASE),
                                                                                                                        OdooLinks.ticketURL, jsonParams);
                if (response != null)
                {
                    // The reply is parsed whole; a non-success status never reaches this point
                    // because PostAsync throws first.
                    serverResponse = JSON.Parse(response.Content.ReadAsStringAsync().Result);
                }
            }

            return serverResponse;
        }
    }
}
