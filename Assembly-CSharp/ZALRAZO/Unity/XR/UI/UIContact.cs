/*
 * Collects a contact request from a dropdown and six text fields, checks it, and sends it as a
 * plain-text email over SMTP. Each text and dropdown wrapper is found from its serialized
 * transform by AssignComponents, which Awake, Show and OnClickOK all call, so every later step can
 * read the wrappers. Show prepares and opens the window. OnClickOK trims the inputs, validates
 * them, builds the body with FormatMessage and sends it. A failed check only shows a fading French
 * error line through FadeInfoText.
 */
using System.Net.Mail;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using DG.Tweening;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Unity.UI;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Extensions;

namespace ZALRAZO.Unity.XR.UI
{
    /// <summary>
    /// IGameObject is implemented by explicit members at the end of the class that forward to the
    /// MonoBehaviour's own transform, gameObject and enabled.
    /// </summary>
    public class UIContact : MonoBehaviour, IGameObject
    {
        /// <summary>
        /// The same address is used as both sender and recipient.
        /// </summary>
        private const string _ZALRAZO_MAIL = "contact@mailbox.example";

        [SerializeField]
        [Required]
        private Transform _demandTypeTransform;
        /// <summary>
        /// Stays null until AssignComponents resolves it from the transform above; the other
        /// wrapper fields follow the same pattern.
        /// </summary>
        private ITextMeshProDropdown_Wrapper _demandType;

        [SerializeField]
        [Required]
        private Transform _lastNameTransform;
        private ITextMeshProInputField_Wrapper _lastName;

        [SerializeField]
        [Required]
        private Transform _firstNameTransform;
        private ITextMeshProInputField_Wrapper _firstName;

        [SerializeField]
        [Required]
        private Transform _companyTransform;
        private ITextMeshProInputField_Wrapper _company;

        [SerializeField]
        [Required]
        private Transform _mailTransform;
        private ITextMeshProInputField_Wrapper _mail;

        [SerializeField]
        [Required]
        private Transform _phoneTransform;
        private ITextMeshProInputField_Wrapper _phone;

        [SerializeField]
        [Required]
        private Transform _messageTransform;
        private ITextMeshProInputField_Wrapper _message;
        
        [SerializeField]
        [Required]
        private Transform _wrongInfoTextTransform;
        private ITextMeshProUGUI_Wrapper _wrongInfoText;

        void Awake()
        {
            this.AssignComponents();
        }

        /// <summary>
        /// If GetComponent finds no wrapper, the field stays null and the next call tries the
        /// lookup again.
        /// </summary>
        private void AssignComponents()
        {
            // Each wrapper is looked up only while unset, so this can run from Awake, Show and
            // OnClickOK.
            if (_demandType == null)
                this._demandType = this._demandTypeTransform.GetComponent<ITextMeshProDropdown_Wrapper>();

            if (_lastName == null)
                this._lastName = this._lastNameTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            
            if (_firstName == null)
                this._firstName = this._firstNameTransform.GetComponent<ITextMeshProInputField_Wrapper>();

            if (_company == null)
                this._company = this._companyTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            
            if (_mail == null)
                this._mail = this._mailTransform.GetComponent<ITextMeshProInputField_Wrapper>();
                
            if (_phone == null)
                this._phone = this._phoneTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            
            if (_message == null)
                this._message = this._messageTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            
            if (_wrongInfoText == null)
            this._wrongInfoText = this._wrongInfoTextTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
        }

        /// <summary>
        /// Only the message is cleared; the contact details are kept between openings.
        /// </summary>
        private void ClearFields()
        {
            this._message.text = string.Empty;
        }

        private void TrimInputs()
        {
            // Trimming first means input made only of spaces counts as empty during validation.
            this._lastName.text = this._lastName.text.Trim();
            this._firstName.text = this._firstName.text.Trim();
            this._company.text = this._company.text.Trim();
            this._mail.text = this._mail.text.Trim();
            this._phone.text = this._phone.text.Trim();
            this._message.text = this._message.text.Trim();
        }

        private bool ValidateFields()
        {
            // Checks stop at the first failure, so only one error message is shown at a time.
            bool valid = true;
            // This runs after TrimInputs, so a last name of only spaces is already empty here and
            // fails.
            if (string.IsNullOrEmpty(this._lastName.text))
            {
                valid = false;
                this.FadeInfoText("Le champ du nom n'est pas valide");
            }
            if (valid && string.IsNullOrEmpty(this._firstName.text))
            {
                valid = false;
                this.FadeInfoText("Le champ du prénom n'est pas valide");
            }
            if (valid && string.IsNullOrEmpty(this._company.text))
            {
                valid = false;
                this.FadeInfoText("Le champ de l'entreprise/établissement n'est pas valide");
            }
            // The mail check is split in two so that an empty field and a badly formed address get
            // different messages; the format test itself is done by RegexUtils.
            if (valid)
            {
                if (string.IsNullOrEmpty(this._mail.text))
                {
                    valid = false;
                    this.FadeInfoText("Le champ du mail est vide");
                }
                else
                {
                    // valid is overwritten here, but this branch is reached only while valid is
                    // still true, so an earlier failure is never undone.
                    valid = RegexUtils.IsValidEmailAddress(this._mail.text);
                    if (!valid)
                    {
                        this.FadeInfoText("l'adresse mail n'est pas valide");
                    }
                }
            }
            if (valid)
            {
                if (string.IsNullOrEmpty(this._phone.text))
                {
                    valid = false;
                    this.FadeInfoText("Le numéro de téléphone est vide");
                }
                else
                {
                    // Works the same way as the mail branch: empty and malformed phone numbers get
                    // separate messages.
                    valid = RegexUtils.IsValidPhoneNumber(this._phone.text);
                    if (!valid)
                    {
                        this.FadeInfoText("Le numéro de téléphone n'est pas valide");
                    }
                }
            }
            if (valid && string.IsNullOrEmpty(this._message.text))
            {
                valid = false;
                this.FadeInfoText("Le message est vide");
            }
            
            return valid;
        }

        public void Show()
        {
            this.AssignComponents();

            this.ClearFields();
            // The error text starts fully transparent; FadeInfoText fades it in and out again.
            this._wrongInfoText.color = this._wrongInfoText.color.Alpha(0);
            
            // Puts focus on the last name field, so typing starts at the first field the
            // validation checks.
            this._lastName.Select();
            // Needs a UIWindow component on the same GameObject; the window is opened with
            // Show(true).
            this.GetComponent<UIWindow>().Show(true);
        }

        /// <summary>
        /// Declared async void, so callers such as a button event cannot await it. The send runs
        /// after the click handler has returned.
        /// </summary>
        public async void OnClickOK()
        {
            this.AssignComponents();
            this.TrimInputs();
            
            // On failure nothing is sent and the form stays open. The fields keep their trimmed
            // text, because TrimInputs wrote it back.
            if(this.ValidateFields())
            {
                var mailData = this.FormatMessage();
                MailMessage mail = new MailMessage(_ZALRAZO_MAIL, _ZALRAZO_MAIL);
                mail.Subject = "Using the new SMTP client.";
                mail.Body = mailData;

                // The SMTP exchange runs without blocking the calling thread; failures are only
                // logged and nothing is shown to the user.
                SmtpClient smtpServer = new SmtpClient(System.Environment.GetEnvironmentVariable("ZALRAZO_SMTP_HOST") ?? "127.0.0.1");
                // The client uses the process's default credentials on port 587 and does not set a
                // user name or password.
                smtpServer.UseDefaultCredentials = true;
                smtpServer.Port = 587;

                try
                {
                    // Exceptions are caught only around the send; building the message and the
                    // client happens before the try block.
                    await smtpServer.SendMailAsync(mail);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private string FormatMessage()
        {
            // A dropdown without options gives an empty demand type.
            var options = this._demandType.options;
            // The index is checked against the option count before use. For example, value 2 with
            // three options gives options[2].text, while value 0 with no options fails 0 < 0 and
            // gives the empty string.
            string demandType = this._demandType.value < options.Count ? options[this._demandType.value].text : string.Empty;
            // Writes one labelled line per field in form order, then a blank line, then the free
            // message text.
            string result = $"Type de demande : {demandType}\n"
                + $"Nom : {this._lastName.text}\n"
                + $"Prénom : {this._firstName.text}\n"
                + $"Entreprise/établissement : {this._company.text}\n"
                + $"Mail : {this._mail.text}\n"
                + $"Téléphone : {this._phone.text}\n\n"
                + this._message.text;

            return result;
        }
        
        protected Sequence FadeInfoText(string text)
        {
            // The text is replaced at once, even while an earlier fade is still running, so the
            // newest error replaces the old one on screen.
            this._wrongInfoText.text = text;
            
            var sequence = DOTween.Sequence();
            // Fades in over 1 s and out over 2 s; a new call starts a second sequence without
            // stopping the one already running.
            sequence.Append(this._wrongInfoText.DOFade(1f, 1f));
            sequence.Append(this._wrongInfoText.DOFade(0f, 2f));

            // The sequence is returned so a caller could chain or kill it; ValidateFields ignores
            // the return value.
            return sequence;
        }

        #region IGameObject

        /// <summary>
        /// These explicit members expose the component through IGameObject without adding public
        /// members to UIContact.
        /// </summary>
        Transform IGameObject.transform { get { return this.transform; } }
        GameObject IGameObject.gameObject { get { return this.gameObject; } }
        bool IGameObject.enabled { get { return this.enabled; } set { this.enabled = value; } }

        #endregion
    }
}
