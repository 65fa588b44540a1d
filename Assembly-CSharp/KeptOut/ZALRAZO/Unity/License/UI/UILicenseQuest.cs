/*
 * Drives a license-entry panel that takes a serial of four blocks of five uppercase letters or
 * digits joined by '-', shows a short SHA-256 check of its first fifteen characters, and reflects
 * a LicenseBase's activation progress in a message and an animated status image. Keystrokes pass
 * through OnValidateInput, which uppercases and filters them, then OnValueChanged, which inserts
 * or removes separators, refreshes the checksum and submits once twenty valid characters are
 * present. Submission reformats the text, passes it to the OnValidateUserInput delegate and raises
 * OnUserInputValidated with the result. UpdateView picks message and sprite from license state and
 * keeps a failure count across calls.
 */
using System.Text;
using System.Diagnostics;
using System.Security.Cryptography;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using ZALRAZO.License;
using ZALRAZO.Unity.XR.UI;
using ZALRAZO.Unity.Validator;
using ZALRAZO.Unity.Events;
using ZALRAZO.Unity.HID;
using ZALRAZO.Utils.Log;
using ILogger = ZALRAZO.Utils.Log.ILogger;

namespace ZALRAZO.Unity.License.UI
{
	public class UILicenseQuest : MonoBehaviour, IUILicense, IGameObject
	{
		const bool autoSeparator = true;
		/// <summary>
		/// Layout is BLOCK_COUNT blocks of BLOCK_SIZE characters joined by SEPARATOR: 20 key
		/// characters plus 3 separators, 23 in all.
		/// </summary>
		const char SEPARATOR = '-';
		const int BLOCK_SIZE = 5;
		const int BLOCK_COUNT = 4;

		/// <summary>
		/// External check of a formatted serial; while it is null every validation result is false.
		/// </summary>
		public OnValidateDelegate OnValidateUserInput { get; set; }
		/// <summary>
		/// Raised after every validation attempt, including the false result of a read-only field.
		/// </summary>
		public BoolEvent OnUserInputValidated;

		[Header("UI Elements")]
		[SerializeField, Required]
		Transform _uiMenuRoot = null;
		[SerializeField, Required]
		Transform appIDTransform = null;
		[SerializeField, Required]
		Transform hardwareIDTransform = null;
		public ITextMeshProUGUI_Wrapper hardwareID;

		[SerializeField, Required]
		Transform inputTransform = null;
		[SerializeField, Required]
		Transform checksumTransform = null;
		public ITextMeshProUGUI_Wrapper checksum;

		public Image image;

		[SerializeField, Required]
		Transform messageTransform = null;
		ITextMeshProUGUI_Wrapper _message;
		[SerializeField, Required]
		Transform messageDebugTransform = null;
		public ITextMeshProUGUI_Wrapper _messageDebug;

		[SerializeField, Required]
		Transform legalTransform = null;
		ITextMeshProUGUI_Wrapper legal;

		[SerializeField, Required]
		Transform titleTransform = null;

		[Header("Sprites")]
		public Sprite Ok;
		public Sprite Fail;
		public Sprite Wait;
		public Sprite Query;
		public Sprite Wrong;
		public Sprite Web;
		public Sprite WebError;

		public ITextMeshProUGUI_Wrapper appID { get; private set; }
		public ITextMeshProInputField_Wrapper input { get; private set; }
		/// <summary>
		/// Each text setter re-stretches the menu root so the layout fits the new text.
		/// </summary>
		public string messageText { get { return _message.text; } set { _message.text = value; _uiMenuRoot.GetComponent<IUIStretch>()?.Stretch(); } }
		public string messageDebugText { get { return _messageDebug.text; } set { _messageDebug.text = value; _uiMenuRoot.GetComponent<IUIStretch>()?.Stretch(); } }
		public string legalText { get { return legal.text; } set { legal.text = value; _uiMenuRoot.GetComponent<IUIStretch>()?.Stretch(); } }
		public ITextMeshProUGUI_Wrapper title { get; private set; }

		/// <summary>
		/// Target of the sprite animation; the getter returns it so checks such as sprite == Wait
		/// see the target before the swap finishes.
		/// </summary>
		Sprite futureSprite;
		Sequence _spriteSequence;
		/// <summary>
		/// A new sprite kills any running tween, shrinks the image to zero over 0.2 s, swaps it
		/// when shrunk, then grows it back over 0.2 s; null or the already pending sprite is
		/// ignored, so assigning null keeps the current one.
		/// </summary>
		Sprite sprite
		{
			get
			{
				if(futureSprite != null)
				{
					return futureSprite;
				}
				return image.sprite;
			}

			set
			{
				if(value != null && futureSprite != value)
				{
					futureSprite = value;
					if(_spriteSequence != null)
					{
						_spriteSequence.Kill();
					}
					Sequence r = DOTween.Sequence();
					r.Append(image.rectTransform.DOScale(0f, 0.2f).SetEase(Ease.InBack).OnComplete(() =>
					{
						image.sprite = futureSprite;
					}));
					r.Append(image.rectTransform.DOScale(1f, 0.2f).SetEase(Ease.OutBack));
					_spriteSequence = r;
				}
			}
		}

		protected void Start()
		{
			Init();
		}

		/// <summary>
		/// Stops the sprite tween so it no longer drives the image once this object is destroyed.
		/// </summary>
		protected void OnDestroy()
		{
			if(_spriteSequence != null)
			{
				_spriteSequence.Kill();
			}
		}

		/// <summary>
		/// True only while OnValueChanged appends a separator, letting OnValidateInput pass
		/// characters unfiltered.
		/// </summary>
		bool ignoreValidate;
		/// <summary>
		/// Asks Update to move the caret to the end on the next frame after a separator was added
		/// by code.
		/// </summary>
		bool hookIncreaseCaretPosition;
		/// <summary>
		/// Set once a typed character is accepted; HideAndDestroy then waits 1.5 s instead of 0.5
		/// s.
		/// </summary>
		bool edited;

		void Update()
		{
			// A positive value is a pending focus time in unscaled seconds, unaffected by
			// Time.timeScale; 0 means none pending.
			if(activateInputFieldAtTime > 0f)
			{
				if(Time.unscaledTime > activateInputFieldAtTime)
				{
					if(!input.readOnly)
						input.ActivateInputField();
					activateInputFieldAtTime = 0f;
				}
			}
			if(hookIncreaseCaretPosition)
			{
				hookIncreaseCaretPosition = false;
				input.caretPosition = input.text.Length;
			}
		}

		bool _initDone = false;
		/// <summary>
		/// Runs once; Start calls it and later calls return at once.
		/// </summary>
		public void Init()
		{
			if(!_initDone)
			{
				_initDone = true;
				CheckAssignComponents();

				// Seeds the pending sprite with the current one so assigning that same sprite does
				// not animate.
				futureSprite = image.sprite;

				input.onValidateInput = OnValidateInput;
				input.onValueChanged.AddListener(OnValueChanged);
				input.onEndEdit.AddListener(OnEndEdit);
				input.onSubmit.AddListener(OnSubmit);
				// 5 * 4 + 3 = 23 characters.
				input.characterLimit = (BLOCK_SIZE * BLOCK_COUNT) + (BLOCK_COUNT - 1);

				activateInputFieldAtTime = Time.unscaledTime + 0.2f;

				_uiMenuRoot.GetComponent<IUIStretch>()?.Stretch();
				transform.position = Vector3.one * 500f;
			}
		}

		float activateInputFieldAtTime;

		public void OnEndEdit(string text)
		{
		}

		public void OnSubmit(string text)
		{
			SubmitUserInputWithFeedback(text);
		}

		public void OnQuitClick()
		{
			PlayMode.Quit();
		}

		/// <summary>
		/// The written-back text also becomes textCache, so OnValueChanged's deletion check
		/// compares against what the field shows; a passing serial shows the Query sprite.
		/// </summary>
		public bool SubmitUserInputWithFeedback(string text)
		{
			CheckAssignComponents();

			textCache = FormatWithSeparator(text, input.characterLimit, SEPARATOR);
			input.SetTextWithoutNotify(textCache);

			bool valid = ValidateUserInput(textCache);
			if(valid)
			{
				sprite = Query;
			}
			return valid;
		}

		/// <summary>
		/// The caller regains control at the await while the placeholder is shown; the identifier
		/// replaces it when it arrives.
		/// </summary>
		public async void UpdateHardwareID(LicenseBase licenseBase)
		{
			hardwareID.text = "Récupération de l'identifiant matériel en cours...";
			hardwareID.text = await licenseBase.GetHardwareIdentifierAsync();
		}

		public event EmptyEvent RefreshHardwareID;

		/// <summary>
		/// Builds one comment string in order from activation state, command, last HTTP message,
		/// invalid reason and failure count, each step appending or adjusting the sprite.
		/// </summary>
		public void UpdateView(LicenseBase licenseBase)
		{
			CheckAssignComponents();

			UpdateChecksum(input.text);

			string comment = string.Empty;

			switch(licenseBase.activationState)
			{
				case ActivationState.Execute:
					comment = "Début de {0}";
					sprite = Web;
					break;

				case ActivationState.WaitForUserInput:
					// Both checks can apply; the second replaces the first when typing has left
					// the Wait sprite.
					if(input.text.Length == 0)
					{
						comment = "Merci de SAISIR la licence";
					}
					if(sprite == Wait)
					{
						comment = "Appuyer sur <b>ENTRÉE</b> pour valider";
					}
					sprite = null;
					break;

				case ActivationState.Pending:
					comment = "Merci de PATIENTER pendant {0}";
					sprite = Query;
					break;

				case ActivationState.Error:
					comment = "<color=red>Impossible de contacter le serveur pour {0} via Internet.</color>";
					comment += "\n<color=yellow>Vérifiez que votre pare-feu (firewall) autorise cette application et que l'accès au domaine (et sous-domaines) <color=white>vendor.example</color> est autorisé sur votre réseau.</color>";
					sprite = WebError;
					break;

				case ActivationState.None: break;
			}

			// The {0} placeholder gets the command name, e.g. Activate turns "Début de {0}" into
			// "Début de l'activation"; text without {0} comes back unchanged.
			if(comment != string.Empty)
			{
				switch(licenseBase.activationCommand)
				{
					case LicenseCommand.Activate: comment = string.Format(comment, "l'activation"); break;
					case LicenseCommand.Deactivate: comment = string.Format(comment, "la désactivation"); break;
					case LicenseCommand.Validate: comment = string.Format(comment, "la validation"); break;
				}
			}

			// An invalid license with no state message reopens a read-only field and focuses it
			// 0.5 s later.
			if(comment == string.Empty && licenseBase.licenseState == LicenseState.Invalid)
			{
				sprite = Wrong;

				if(input.readOnly)
				{
					activateInputFieldAtTime = Time.unscaledTime + 0.5f;
					input.readOnly = false;
				}
			}

			// Separates the HTTP message from any state text; with an empty comment the message
			// starts with a blank line.
			if(licenseBase.licenseData.lastHttpMessageID != SoftwareLicenseApi.HttpMessageID.NONE)
			{
				comment += "\n";
			}

			switch(licenseBase.licenseData.lastHttpMessageID)
			{
				// This case and the invalid-reason case below raise failCounter on every call that
				// sees them; the three success messages reset it to 0.
				case SoftwareLicenseApi.HttpMessageID.LICENSE_NOT_FOUND:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Wrong;
					failCounter++;
					break;

				case SoftwareLicenseApi.HttpMessageID.SERIAL_ALREADY_ACTIVATED_ON_HARDWARE:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Wrong;
					break;

				case SoftwareLicenseApi.HttpMessageID.SERIAL_EXPIRED:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Wrong;
					break;

				case SoftwareLicenseApi.HttpMessageID.SERIAL_TOO_MANY_ACTIVATION:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Wrong;
					break;

				case SoftwareLicenseApi.HttpMessageID.SERIAL_NOT_ACTIVATED_ON_HARDWARE:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Wrong;
					break;

				case SoftwareLicenseApi.HttpMessageID.SERIAL_ACTIVATED_ON_HARDWARE:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Ok;
					failCounter = 0;
					break;

				case SoftwareLicenseApi.HttpMessageID.SERIAL_DEACTIVATED_ON_HARDWARE:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Ok;
					failCounter = 0;
					break;

				case SoftwareLicenseApi.HttpMessageID.SERIAL_UPDATED_ON_HARDWARE:
					comment += Locale.Translate(licenseBase.licenseData.lastHttpMessageID);
					sprite = Ok;
					failCounter = 0;
					break;
			}

			if(licenseBase.licenseState == LicenseState.Invalid)
				if(licenseBase.licenseInvalidReason != InvalidReason.NONE)
				{
					comment += "\n" + Locale.Translate(licenseBase.licenseInvalidReason);
					sprite = Wrong;
					failCounter++;
				}

			// From the third counted failure on, a help line is appended.
			if(failCounter > 2)
			{
				comment += "\nVous pouvez nous contacter au <color=orange>01.23.45.67.89</color> pour obtenir de l'aide";
			}

			if(comment != messageText)
			{
				messageText = comment;
			}

			// Once appended, messageText differs from any later comment, so each later call
			// rewrites the message and adds this line once more.
			if(licenseBase.GetApplicationID() == ushort.MaxValue)
			{
				messageText += "\n<color=red>65535 n'est pas un ID d'application utilisable en production</color>";
			}
		}

		/// <summary>
		/// Sets the text without firing OnValueChanged, so no separator handling or auto-submit
		/// runs.
		/// </summary>
		public void UpdateViewWithSerialProposal(string text)
		{
			input.SetTextWithoutNotify(text);
			input.MoveTextEnd(false);
			UpdateChecksum(text);
			sprite = Wait;
		}

		/// <summary>
		/// Splits valid characters into the first 15 and the rest; the check shown is the first
		/// five hex digits of SHA-256 over those 15 in UTF-8. Example: ABCDE-FGHIJ-KLMNO-PQRST
		/// gives ABCDEFGHIJKLMNO and PQRST, green only if PQRST equals the shown digits.
		/// </summary>
		public void UpdateChecksum(string str)
		{
			string username = string.Empty;
			string prefChecksum = string.Empty;

			foreach(char c in str)
			{
				if(ValidChar(c))
				{
					if(username.Length < 15)
					{
						username += c;
					}
					else
					{
						prefChecksum += c;
					}
				}
			}

			using(SHA256 sha256 = SHA256.Create())
			{
				byte[] sha256Hash = sha256.ComputeHash(Encoding.UTF8.GetBytes(username));
				StringBuilder builder = new StringBuilder();
				for(int i = 0; i < sha256Hash.Length; i++)
				{
					// Uppercase hex, matching the uppercase-only characters ValidChar accepts, so
					// a typed check block can match.
					builder.Append(sha256Hash[i].ToString("X2"));
				}
				string hash = builder.ToString();
				checksum.text = hash.Substring(0, 5);
			}

			// Gray placeholder when empty, yellow under 15 characters, green when the rest equals
			// the check, white otherwise.
			if(username == string.Empty)
			{
				checksum.text = "XXXXX";
				checksum.color = Color.gray;
			}
			else if(username.Length < 15)
			{
				checksum.color = Color.yellow;
			}
			else if(prefChecksum == checksum.text)
			{
				checksum.color = Color.green;
			}
			else
			{
				checksum.color = Color.white;
			}
		}

		/// <summary>
		/// Disabling stops Update; the CanvasGroup fades out over 0.5 s after the delay, then the
		/// GameObject is destroyed.
		/// </summary>
		public void HideAndDestroy()
		{
			enabled = false;

			float delay = 1.5f;
			if(!edited)
			{
				delay = 0.5f;
			}

			Sequence s = DOTween.Sequence();
			s.Append(GetComponentInChildren<CanvasGroup>().DOFade(0f, 0.5f));
			s.SetDelay(delay);
			s.OnComplete(() =>
			{
				Destroy(gameObject);
			});
		}

		/// <summary>
		/// Fills each null reference from a child of its assigned Transform; references already set
		/// are kept.
		/// </summary>
		void CheckAssignComponents()
		{
			if(appID == null)
			{
				appID = appIDTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}
			if(hardwareID == null)
			{
				hardwareID = hardwareIDTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}
			if(input == null)
			{
				input = inputTransform.GetComponentInChildren<ITextMeshProInputField_Wrapper>();
			}
			if(checksum == null)
			{
				checksum = checksumTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}
			if(_message == null)
			{
				_message = messageTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}
			if(_messageDebug == null)
			{
				_messageDebug = messageDebugTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}
			if(legal == null)
			{
				legal = legalTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}
			if(title == null)
			{
				title = titleTransform.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
			}
		}

		/// <summary>
		/// Keeps only valid characters and adds the separator after each full block while under
		/// characterLimit. With limit 23, ABCDEFGHIJKLMNOPQRST becomes ABCDE-FGHIJ-KLMNO-PQRST; at
		/// length 23 no trailing separator is added.
		/// </summary>
		string FormatWithSeparator(string text, int characterLimit, char separator = SEPARATOR)
		{
			string formatted = string.Empty;

			if(!string.IsNullOrEmpty(text))
			{
				for(int i = 0; i < text.Length; ++i)
				{
					if(ValidChar(text[i]))
					{
						formatted += text[i];

						// Lengths 5, 11 and 17 make (length + 1) divisible by 6, the points where
						// a block is full.
						if(i > 0 && (formatted.Length + 1) % (BLOCK_SIZE + 1) == 0 && formatted.Length < characterLimit)
						{
							formatted += separator;
							hookIncreaseCaretPosition = true;
						}
					}
				}
			}

			return formatted;
		}

		/// <summary>
		/// A read-only field or a missing delegate yields false.
		/// </summary>
		bool ValidateUserInput(string text)
		{
			bool ok = false;

			if(!input.readOnly)
			{
				if(OnValidateUserInput != null)
				{
					ok = OnValidateUserInput(text);
				}
			}

			OnUserInputValidated?.Invoke(ok);

			return ok;
		}

		void OnValueChanged(string text)
		{
			// True when exactly one character was removed since the last change, as with a
			// backspace.
			bool suppression = (text.Length == textCache.Length - 1);

			sprite = Wait;

			// Reached at lengths 5, 11, 17 or 23, just after a block ends.
			if((text.Length + 1) % (BLOCK_SIZE + 1) == 0)
			{
				if(suppression)
				{
					// Deleting a separator also drops the character before it: ABCDE- becomes
					// ABCDE, then ABCD.
					if(textCache[textCache.Length - 1] == SEPARATOR)
					{
						input.text = input.text.Remove(input.text.Length - 1);
					}
				}
				else
				{
					if(autoSeparator)
					{
						bool separator = false;
						// Checks positions 5, 11, 17; any non-separator there means the layout is
						// off, so no separator is added.
						for(int i = 5; i < text.Length; i += 6)
						{
							if(text[i] != SEPARATOR)
								separator = true;
						}

						if(!separator)
						{
							// Skipped while Ctrl+V is held, so a paste gets no separator from this
							// path.
							if(!InputHelper.IsControlModifierPressed() || !Input.GetKey(KeyCode.V))
							{
								// add separator => make new patch
								ignoreValidate = true;
								if(input.text.Length < input.characterLimit)
								{
									input.SetTextWithoutNotify(input.text + SEPARATOR);
									hookIncreaseCaretPosition = true;
								}
								ignoreValidate = false;
							}
						}
					}
				}
			}

			// Twenty valid characters complete the key and submit it without Enter.
			if(CountValidChar(text) == (BLOCK_SIZE * BLOCK_COUNT))
			{
				SubmitUserInputWithFeedback(text);
			}

			// Read back from the field so separators changed above are part of the cache.
			textCache = input.text;
			UpdateChecksum(textCache);
		}

		bool ValidChar(char c)
		{
			if(c >= 'A' && c <= 'Z' || c >= '0' && c <= '9')
			{
				return true;
			}
			return false;
		}

		int CountValidChar(string text)
		{
			int nbchar = 0;
			foreach(char c in text)
			{
				if(ValidChar(c))
				{
					nbchar++;
				}
			}
			return nbchar;
		}

		/// <summary>
		/// Uppercases each typed character and returns (char)0 to drop it when it is not A-Z or
		/// 0-9, or twenty valid characters already exist; hand-typed separators are dropped too.
		/// </summary>
		char OnValidateInput(string text, int charIndex, char addedChar)
		{
			if(!ignoreValidate)
			{
				addedChar = char.ToUpperInvariant(addedChar);

				if(!ValidChar(addedChar))
				{
					addedChar = (char)0;
				}
				else if(CountValidChar(text) == (BLOCK_SIZE * BLOCK_COUNT))
				{
					addedChar = (char)0;
				}
			}

			if(addedChar != 0)
			{
				edited = true;
			}

			return addedChar;
		}

		string textCache = string.Empty;
		/// <summary>
		/// Counts failures across UpdateView calls; only a success message resets it.
		/// </summary>
		int failCounter;

		static ILogger _logger;
		static public ILogger logger
		{
			get
			{
				if(_logger == null)
				{
					var logging = Utils.Implementator.Get<ILogging>();
					if(logging != null)
					{
						_logger = logging.Get("UnityLogger", "UI");
					}
				}
				return _logger;
			}
		}

		/// <summary>
		/// Calls are compiled out, arguments included, unless DEBUG_UI is defined.
		/// </summary>
		[Conditional("DEBUG_UI")]
		static public void Log(string format, params object[] paramList)
		{
			logger.Info(format, paramList);
		}

		[Conditional("DEBUG_UI")]
		static public void LogWarning(string format, params object[] paramList)
		{
			logger.Warn(format, paramList);
		}

		[Conditional("DEBUG_UI")]
		static public void LogError(string format, params object[] paramList)
		{
			logger.Error(format, paramList);
		}

		/// <summary>
		/// Explicit IGameObject members forward to the MonoBehaviour's own.
		/// </summary>
		GameObject IGameObject.gameObject
		{
			get
			{
				return gameObject;
			}
		}

		bool IGameObject.enabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		Transform IGameObject.transform
		{
			get
			{
				return transform;
			}
		}
	}
}
