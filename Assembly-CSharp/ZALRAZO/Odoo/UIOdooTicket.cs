#region libs

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using System.Collections;

using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Odoo;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;

#endregion

namespace ZALRAZO.Odoo
{
	public class UIOdooTicket : UIWindow
	{
        public static UIOdooTicket instance
        {
            get;
            private set;
        }

        #region fields & properties

        public string currentAppVersion
        {
            get;
            set;
        }

        public string remoteAppVersion
        {
            get;
            set;
        }

        private OdooTicket.OdooTicketData.TicketType _ticketType;

        [SerializeField]
        [Required]
        private Transform _ticketTypeTransform;

        private ITextMeshProDropdown_Wrapper _ticketTypeDropdown;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProInputField_Wrapper))]
        private Object _lastName;

        [SerializeField]
        [Required]
        [Interface(typeof(ITextMeshProInputField_Wrapper))]
        private Object _firstName;

        [SerializeField]
        [Required]
        private Transform _emailTransform;

        private ITextMeshProInputField_Wrapper _email;

        [SerializeField]
        [Required]
        private Transform _messageTitleTransform;

        private ITextMeshProInputField_Wrapper _messageTitle;

        [SerializeField]
        [Required]
        private Transform _messageContentTransform;

        private ITextMeshProInputField_Wrapper _messageContent;

        [SerializeField]
        [Required]
        private Transform _addressTransform;

        private ITextMeshProInputField_Wrapper _address;

        [SerializeField]
        [Required]
        private Transform _schoolTransform;

        private ITextMeshProInputField_Wrapper _school;

        [SerializeField]
        [Required]
        private Transform _resultTransform;

        private ITextMeshProUGUI_Wrapper _result;

        [SerializeField]
        [Required]
        private Transform _errorTransform;

        private ITextMeshProUGUI_Wrapper _error;

        [SerializeField]
        [Required]
        private Button _sendButton;

        [SerializeField]
        [Required]
        private Button _closeButton;

        [SerializeField]
        [Required]
        private GameObject _loadingScreen;

        [SerializeField]
        [Optional]
        private string _overridenProjectTag;

		public virtual OdooTicket.OdooTicketData.TicketType ticketType
		{
			get { return _ticketType; }
		}

        #region warning

        [SerializeField]
        [Optional]
        private GameObject _versionWarningPopup;

        [SerializeField]
        [Optional]
        private Transform _versionWarningTransform;

        private ITextMeshProUGUI_Wrapper _versionWarning;


        #endregion

        #endregion

        #region init

		public override string asyncInitFamily 
		{
			get { return ZALRAZOAssetsAsyncInitFamiliesData.UI_SCREENS; }
		}

        public override void Awake()
		{
            //Singletonish behaviour because the ui prefab is in persistant scenes
            if (instance.IsDestroyed())
            {
                instance = this;
                base.Awake();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public override void OnDestroy()
        {
            if(instance == this)
            {
                instance = null;
            }
            base.OnDestroy();
        }

        public override IEnumerator AsyncInit()
		{
            yield return null;

			//Do not add wrapper for the close button for now.
			_closeButton.onClick.AddListener(()=>
				{
					Hide(true);
				});

            //Init the UI object
            _loadingScreen.SetActive(false);

            if (_versionWarningPopup != null)
            {
                _versionWarning = _versionWarningTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            }

            _ticketTypeDropdown = _ticketTypeTransform.GetComponent<ITextMeshProDropdown_Wrapper>();
            _ticketTypeDropdown.onValueChanged.AddListener(DropdownValueChanged);
            (_lastName as ITextMeshProInputField_Wrapper).onValueChanged.AddListener(InputValueChanged);
            (_firstName as ITextMeshProInputField_Wrapper).onValueChanged.AddListener(InputValueChanged);

            _email = _emailTransform.GetComponent<ITextMeshProInputField_Wrapper>();
			_email.onValueChanged.AddListener(InputValueChanged);
			
            _messageTitle = _messageTitleTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _messageTitle.onValueChanged.AddListener(InputValueChanged);

            _messageContent = _messageContentTransform.GetComponent<ITextMeshProInputField_Wrapper>();
            _messageContent.onValueChanged.AddListener(InputValueChanged);

			_address = _addressTransform.GetComponent<ITextMeshProInputField_Wrapper>();
			_school = _schoolTransform.GetComponent<ITextMeshProInputField_Wrapper>();


            _error = _errorTransform.GetComponent<ITextMeshProUGUI_Wrapper>();
            _result = _resultTransform.GetComponent<ITextMeshProUGUI_Wrapper>();

            _error.gameObject.SetActive(false);
            _result.gameObject.SetActive(false);

            yield return base.AsyncInit();
		}

        #endregion

        #region public methods

        public void ShowWindow(OdooTicket.OdooTicketData.TicketType ticketType)
        {
            InternalShow(ticketType);
        }

        public void ShowWindow(int ticketType)
        {
            InternalShow((OdooTicket.OdooTicketData.TicketType)ticketType);
        }

		private void InternalShow(OdooTicket.OdooTicketData.TicketType ticketType)
		{
			SetLockState(false);
			_sendButton.interactable = false;
			ResetView(true, true);

			_ticketType = ticketType;

            if (_versionWarningPopup != null)
            {
                _versionWarningPopup.SetActive(false);
            }


			switch(_ticketType)
			{
				//Bug
				case OdooTicket.OdooTicketData.TicketType.bugReport:
					ShowWarning();

					_ticketTypeDropdown.gameObject.SetActive(true);
					_ticketTypeDropdown.value = (int)_ticketType;
					break;


				//Improvement
				case OdooTicket.OdooTicketData.TicketType.contact:
				//Support
				case OdooTicket.OdooTicketData.TicketType.other:
					_ticketTypeDropdown.gameObject.SetActive(true);
					_ticketTypeDropdown.value = (int)_ticketType;
				break;
				
				//Account request
				case OdooTicket.OdooTicketData.TicketType.accountCreation:
					_ticketTypeDropdown.gameObject.SetActive(false);
					(_lastName as ITextMeshProInputField_Wrapper).Select();

					_messageTitle.text = "Demande de création de compte ZALRAZO";
					_messageContent.text = "Bonjour,\nJe souhaite créer un compte pour le portail de licences ZALRAZO.";

				break;
			}

            transform.SetAsLastSibling();
			Show();
		}

        private void ShowWarning()
		{
            if (_versionWarningPopup != null)
            {
                string remoteAppVersionWarning = string.Empty;

                if (!string.IsNullOrEmpty(currentAppVersion) && !string.IsNullOrEmpty(remoteAppVersion) && remoteAppVersion != currentAppVersion)
                {
                    int remoteAppVersionValue, appVersionValue;

                    if (int.TryParse(remoteAppVersion.Replace(".", string.Empty), out remoteAppVersionValue) &&
                        int.TryParse(currentAppVersion.Replace(".", string.Empty), out appVersionValue) &&
                        remoteAppVersionValue > appVersionValue)
                    {
                        remoteAppVersionWarning = string.Format("Attention, vous utilisez la version <b><color=#FFEF6B>{0}</color></b> de l'e-space ZALRAZO alors que la version <b><color=#FFEF6B>{1}</color></b> est disponible, assurez-vous de toujours avoir la dernière version avant de soumettre un ticket de bug.\n\n", currentAppVersion, remoteAppVersion);
                    }

                    if (string.IsNullOrEmpty(remoteAppVersionWarning))
                    {
                        remoteAppVersionWarning = string.Format("Attention, vous utilisez la version <b><color=#FFEF6B>{0}</color></b> alors que la version <b><color=#FFEF6B>{1}</color></b> est présente sur les serveurs ZALRAZO. Si vous utilisez une version \"alpha\", il se peut que vous rencontriez quelques aléas.\n\n", currentAppVersion, remoteAppVersion);
                    }
                }

                remoteAppVersionWarning = string.Format("{0}Pour des questions à propos du matériel, consultez la <b>FAQ depuis l'e-space ZALRAZO</b>. Vous pouvez également accéder à des <b>tutoriels vidéo</b> depuis l'e-space ZALRAZO.",remoteAppVersionWarning);

                _versionWarning.text = remoteAppVersionWarning;
                _versionWarningPopup.SetActive(true);
            }
        }

        public async void Send()
        {
            OdooTicket.OdooTicketData ticketData = new OdooTicket.OdooTicketData(_email.text, (_lastName as ITextMeshProInputField_Wrapper).text, (_firstName as ITextMeshProInputField_Wrapper).text, _messageTitle.text, _messageContent.text, _address.text, _ticketType, _school.text);

            if(ticketData.IsDataValid())
            {
                _sendButton.interactable = false;
                SetLockState(true);

                try
                {
                    JSONNode answer = await ticketData.Send(OdooTicketMetaData.GetSystemInformation(), OdooTicketMetaData.GetProjectTag(_overridenProjectTag, _ticketType));

                    if(answer != null)
                    {
                        JSONNode err = answer["error"].AsObject;

                        //Error, display!
                        if(err != null && err.count > 0)
                        {
                            _result.gameObject.SetActive(true);
                            _result.text = "Impossible d'envoyer la requête";

                            _errorTransform.gameObject.SetActive(true);
                            JSONNode data = err["data"].AsObject;
                            _error.text = string.Format("<b>Erreur :</b>\n<indent=10%>Code=<b><color=#FFEF6B>{0}</color></b></indent>\n<indent=10%>Message=<b><color=#FFEF6B>{1}</color></b></indent>\n<indent=10%>Exception=<color=#FFEF6B>{2}</color></indent>\n<indent=10%>Exception message=<color=#FFEF6B>{3}</color></indent>", err["code"].value, err["message"].value, data["name"].value, data["message"].value);
                            SetLockState(false);
                        }
                        else
                        {
                            _errorTransform.gameObject.SetActive(false);

                            JSONNode res = answer["result"].AsObject;
                            _result.gameObject.SetActive(true);
                            _result.text = string.Format("Votre ticket <b>{0}</b> a bien été envoyé.", res["ticket"].value);

                            _loadingScreen.SetActive(false);

                            ResetView(true, false);
                        }
                    }
                    else
                    {
                        SetLockState(false);
                        _sendButton.interactable = true;
                    }
                }
                catch (System.Exception e)
                {
                    _errorTransform.gameObject.SetActive(true);
                    _error.text = e.Message;
                    SetLockState(false);

                    Debug.LogException(e);

                    _sendButton.interactable = true;
                }
            }
            else
            {
                _errorTransform.gameObject.SetActive(true);
                _error.text = string.Empty;

                _error.text = ticketData.isEmailValid == false ? "Votre addesse mail n'est pas valide\n" : string.Format("{0}Un des champs du formulaire est vide", _error.text);
                SetLockState(false);
            }

            RebuildLayout();
        }

		private void ResetView(bool resetError = true, bool resetResult = true)
		{
			_messageContent.text = string.Empty;
			_messageTitle.text = string.Empty;
			_email.text = string.Empty;
			(_lastName as ITextMeshProInputField_Wrapper).text = string.Empty;
            (_firstName as ITextMeshProInputField_Wrapper).text = string.Empty;
			
			if(resetError)
			{
				_error.text = string.Empty;
				_error.gameObject.SetActive(false);
			}

			if(resetResult)
			{
				_result.text = string.Empty;
				_result.gameObject.SetActive(false);
			}
		}

		private void SetLockState(bool state)
		{
			_loadingScreen.SetActive(state);
            (_lastName as ITextMeshProInputField_Wrapper).interactable = !state;
            (_firstName as ITextMeshProInputField_Wrapper).interactable = !state;
            _email.interactable = !state;
            _ticketTypeDropdown.interactable = !state;
            _address.interactable = !state;
			_school.interactable = !state;
            _messageTitle.interactable = !state;
            _messageContent.interactable = !state;
		}

		private void DropdownValueChanged(int newVal)
		{
			_ticketType = (OdooTicket.OdooTicketData.TicketType)newVal;

			if(_ticketType == OdooTicket.OdooTicketData.TicketType.bugReport)
			{
				ShowWarning();
			}
		}

		private void InputValueChanged(string newVal)
		{
			bool lastNameValid = !string.IsNullOrEmpty((_lastName as ITextMeshProInputField_Wrapper).text);
            bool firstNameValid = !string.IsNullOrEmpty((_firstName as ITextMeshProInputField_Wrapper).text);
            bool emailValid = ZALRAZO.Core.Utils.RegexUtils.IsValidEmailAddress(_email.text);
			bool messageTitleValid = !string.IsNullOrEmpty(_messageTitle.text);
			bool messageContentValid = !string.IsNullOrEmpty(_messageContent.text);

			_sendButton.interactable = lastNameValid && firstNameValid && emailValid && messageTitleValid && messageContentValid ;
		}

        public void OpenFAQ()
        {
            UnityEngine.Application.OpenURL(OdooLinks.faq);
            if (_versionWarningPopup != null)
            {
                _versionWarningPopup.SetActive(false);
            }
        }
        #endregion
    }
}
