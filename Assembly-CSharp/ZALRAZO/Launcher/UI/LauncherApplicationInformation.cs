/*
 * Shows a popup that describes an application's license status and offers license activation,
 * download, launch or website actions. Show stores the entry, target and download flag, and
 * ShowInternal then picks one of three layouts by license state: no license, a license that exists
 * but is not activated, or any other state. It fills the titles and one key row per eligible
 * serial, reusing a pool of row instances that grows only on demand. Each row's button calls
 * OnClickActivateSerial with a serial index and a row index; that method awaits activation, then
 * refreshes the rows and the main UI's license state or shows an error that DoUpdate hides ten
 * seconds later. Download and launch clicks hide the popup and post request messages that carry
 * the stored entry and target.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using ZALRAZO.Core;
using ZALRAZO.Core.Encryption;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.UI;
using ZALRAZO.Unity.XR;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Launcher.UI
{
	public class LauncherApplicationInformation : PopupBase
	{
		#region Inspector fields

		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _mainTitleText;
		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _headerTitleText;
		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _description;
		[SerializeField] [Required] private Transform _descriptionLabelTransform;
		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _existsDisclaimerMessage;
		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _licenseActivationError;
		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _contactText;
		
		[SerializeField] [Required] private GameObject _contentNoLicense;
		[SerializeField] [Required] private GameObject _contentLicenseActivation;
		
		[SerializeField] [Required] private Transform _licenseHeaderTitleTransform;
		[SerializeField] [Required] [Interface(typeof(ITextMeshProUGUI_Wrapper))] private UnityEngine.Object _licenseHeaderTitleText;
		[SerializeField] [Required] private GameObject _licenseKeyPrefab;
		[SerializeField] [Required] private Transform _licenseKeysParent;

		[Header("Buttons")]
		[SerializeField] [Required] private Button _webButton;
		[SerializeField] [Required] private Button _downloadButton;
		[SerializeField] [Required] private Button _launchButton;
		[SerializeField] [Required] private Button[] _closeButtons;

		#endregion
		#region Properties

		public override string asyncInitFamily => LauncherAsyncInitFamiliesData.LAUNCHER_UI_APPS;

		#endregion
		#region Variables

		/// <summary>
		/// Time at which the activation error was shown; -1 means no error timer is running.
		/// DoUpdate only counts values above zero.
		/// </summary>
		private float _lastErrorShow = -1;
		/// <summary>
		/// Set while an activation request is awaited, so clicks on any key row are ignored until
		/// it finishes.
		/// </summary>
		private bool _pendingActivation = false;
		/// <summary>
		/// Key rows indexed by display position (buttonIndex), not by serial index. Rows are hidden
		/// and reused across Show calls, and a row is only instantiated when more rows are needed
		/// than exist.
		/// </summary>
		private readonly List<UILicenseKey> _cachedLienceKeys = new List<UILicenseKey>();
		/// <summary>
		/// Kept so that a later successful activation knows whether to reveal the download button
		/// or the launch button.
		/// </summary>
		private bool _requestDownload = false;
		
		private ApplicationCustomData.Entry _applicationCustomDataEntry = null;
		private Target _target = default;

		#endregion
		#region Asynchronous initialization

		/// <summary>
		/// Wires every button once. All close buttons share the same Hide(true) call, and the error
		/// panel starts hidden.
		/// </summary>
		protected override IEnumerator InternalInit()
		{
			_launchButton.onClick.AddListener(OnClickLaunch);
			_downloadButton.onClick.AddListener(OnClickDownload);
			_webButton.onClick.AddListener(OnClickWebsite);
			for (int c = 0; c < _closeButtons.Length; c++)
			{
				_closeButtons[c].onClick.AddListener(()=>Hide(true));
			}

			_licenseActivationError.As<ITextMeshProUGUI_Wrapper>().transform.parent.gameObject.SetActive(false);
			yield return null;
		}

		#endregion
		#region UIBase

		/// <summary>
		/// Hides the activation error ten seconds after it appeared. For example, an error shown at
		/// 12.0 s is hidden on the first frame past 22.0 s. Resetting the time to -1 stops the
		/// check from running again.
		/// </summary>
		public override void DoUpdate()
		{
			base.DoUpdate();

			if (_lastErrorShow > 0 && Time.time > _lastErrorShow + 10)
			{
				_lastErrorShow = -1;
				_licenseActivationError.As<ITextMeshProUGUI_Wrapper>().transform.parent.gameObject.SetActive(false);
				RebuildLayout();
			}
		}

		#endregion
		#region Public methods

		public void Show(ApplicationCustomData.Entry applicationCustomDataEntry, Target target,
			ApplicationLicenseState licenseState, bool requestDownload, bool isInstalled = false)
		{
			ShowInternal(applicationCustomDataEntry, target, licenseState, requestDownload, isInstalled);
		}

		#endregion
		#region Private methods

		/// <summary>
		/// Titles are collected in locals and written together at the end, so a branch that leaves
		/// one empty also clears the text from the previous call.
		/// </summary>
		private void ShowInternal(ApplicationCustomData.Entry applicationCustomDataEntry, Target target, ApplicationLicenseState licenseState, bool requestDownload, bool isInstalled)
		{
			string mainTitle = string.Empty;
			string headerTitle = string.Empty;
			string description = string.Empty;
			string modalTitle = string.Empty;

			// The disclaimer is hidden on every call and is shown again only in the "exists"
			// branch when no serial matched.
			_existsDisclaimerMessage.As<ITextMeshProUGUI_Wrapper>().gameObject.SetActive(false);
			_requestDownload = requestDownload;
			_applicationCustomDataEntry = applicationCustomDataEntry;
			_target = target;

			// The contact text is replaced only when both contact keys are present; otherwise the
			// earlier text stays.
			if (PartnershipManager.ContainsElements(new string[] { "contactMail", "contactPhone" }))
			{
				_contactText.As<ITextMeshProUGUI_Wrapper>().text = string.Format("Pour plus d'informations, contactez {2} :\n\t - Mail : {0}\n\t - Téléphone : {1}", PartnershipManager.GetTextData("contactMail"),  PartnershipManager.GetTextData("contactPhone"), LauncherOptionsSettings.partner);
			}

			// Exactly one of the two content groups is visible.
			_contentNoLicense.SetActive(licenseState == ApplicationLicenseState.noLicense);
			_contentLicenseActivation.SetActive(licenseState != ApplicationLicenseState.noLicense);
			
			if (licenseState == ApplicationLicenseState.noLicense)
			{
				mainTitle = "Pas de licence disponible";
				if (applicationCustomDataEntry.isSoon)
				{
					headerTitle = string.Format("L'application \"<b>{0}</b>\" n'est pas encore disponible pour le moment.", _applicationCustomDataEntry.name);
					description = _applicationCustomDataEntry.applicationDescription;
				}
				else
				{
					headerTitle = string.Format("L'application \"<b>{0}</b>\" n'est pas encore activée sur cet ordinateur. Si vous avez acheté cette application et qu'elle n'est pas activée, vérifiez que votre ordinateur est bien connecté à internet.", _applicationCustomDataEntry.name);
					description = _applicationCustomDataEntry.applicationDescription;
				}

				// The description label and the description text are hidden together when the
				// entry has no description.
				_descriptionLabelTransform.gameObject.SetActive(!string.IsNullOrEmpty(_applicationCustomDataEntry.applicationDescription));
				_description.As<ITextMeshProUGUI_Wrapper>().gameObject.SetActive(!string.IsNullOrEmpty(_applicationCustomDataEntry.applicationDescription));
				
				// The website button is shown and enabled only when a URL is set and the global
				// internet flag is true.
				_webButton.interactable = !string.IsNullOrEmpty(_applicationCustomDataEntry.applicationWebsite) && LauncherStatic.globalInternetState;
				_webButton.gameObject.SetActive(!string.IsNullOrEmpty(_applicationCustomDataEntry.applicationWebsite) && LauncherStatic.globalInternetState);
			}
			else
			{
				// In both license branches the header stays empty, and the message goes into
				// modalTitle instead.
				headerTitle = string.Empty;
				
				if (licenseState == ApplicationLicenseState.exists)
				{
					mainTitle = "Licence non activée";
					modalTitle = string.Format("L'application <b>{0}</b> n'est pas encore activée sur cet ordinateur. Vous pouvez activer la licence sur cet écran.", _applicationCustomDataEntry.name);

					// Download is visible but disabled until a serial is activated. Launch is
					// enabled only when the application is installed.
					_downloadButton.gameObject.SetActive(requestDownload);
					_downloadButton.interactable = false;
					_launchButton.gameObject.SetActive(!requestDownload);
					_launchButton.interactable = isInstalled;
					
					// Hides every pooled row first, so rows beyond the ones reassigned below stay
					// hidden.
					for (int c = 0; c < _cachedLienceKeys.Count; c++)
					{
						_cachedLienceKeys[c].SetActive(false);
					}
					
					LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);

					if (licenseData != null)
					{
						int buttonIndex = 0;
						
						// A serial gets a row only if it has remaining activations and one of its
						// system names matches the target. Because buttonIndex counts only the
						// rows filled, the serial index and the row index can differ. For example,
						// if serial 0 has no activations left and serial 1 matches, row 0 is bound
						// to serial 1.
						for (int c = 0; c < licenseData.serials.Count; c++)
						{
							if (licenseData.serials[c].remainingActivations > 0)
							{
								bool canContinue = false;
								
								for (int d = 0; d < licenseData.serials[c].systems.Count; d++)
								{
									// System names are parsed case-insensitively, and names that
									// fail to parse are skipped. For the OpenXR target, serials
									// for OpenXR, Vive or Rift qualify; every other target needs
									// an exact match.
									if (Enum.TryParse(licenseData.serials[c].systems[d], true, out Target t))
									{
										if (target == Target.OpenXR)
										{
											if (t == Target.OpenXR || t == Target.Vive || t == Target.Rift)
											{
												canContinue = true;
												break;
											}
										}
										else if (t == target)
										{
											canContinue = true;
											break;
										}
									}
								}

								if (canContinue)
								{
									if (buttonIndex >= _cachedLienceKeys.Count)
									{
										GameObject instance = Instantiate(_licenseKeyPrefab, _licenseKeysParent);
										_cachedLienceKeys.Add(new UILicenseKey(instance));
									}

									// Copies the indices so that each listener keeps this
									// iteration's values rather than the loop variables.
									int localIndex = c;
									int localLocalIndex = buttonIndex;
									// Clearing old listeners stops a reused row from also
									// activating the serial it was bound to before.
									_cachedLienceKeys[buttonIndex].button.onClick.RemoveAllListeners();
									_cachedLienceKeys[buttonIndex].button.onClick.AddListener(()=>OnClickActivateSerial(localIndex, localLocalIndex));
									
									// A row whose serial is already activated is hidden, but it
									// still takes a pool slot and advances buttonIndex.
									_cachedLienceKeys[buttonIndex].SetActive(licenseData.serials[c].licenseState != ApplicationLicenseState.activated);
									// Every row is disabled while the license file needs
									// revalidation, and the error panel below explains why.
									_cachedLienceKeys[buttonIndex].button.interactable = !licenseData.needRevalidation;
									_cachedLienceKeys[buttonIndex].UpdateSerialText(licenseData.serials[c]);
									_cachedLienceKeys[buttonIndex].partnerID.gameObject.SetActive(!string.IsNullOrEmpty(licenseData.partnerID) && licenseData.partnerID != UserOdooLogin.instance.currentUser.partnerDisplayName);
									_cachedLienceKeys[buttonIndex].partnerID.text = licenseData.partnerID;
									
									buttonIndex++;
								}
							}
						}
						
						_licenseActivationError.As<ITextMeshProUGUI_Wrapper>().transform.parent.gameObject.SetActive(licenseData.needRevalidation);
						
						if (licenseData.needRevalidation)
						{
							mainTitle = "Validation de la licence nécessaire";
							_licenseActivationError.As<ITextMeshProUGUI_Wrapper>().text = "Impossible de valider des licences, le fichier présent sur votre poste a besoin d'une nouvelle validation en ligne.";
						}
						
						// No row was filled for this target, so the disclaimer explains that.
						if (buttonIndex == 0)
						{
							_existsDisclaimerMessage.As<ITextMeshProUGUI_Wrapper>().gameObject.SetActive(true);
						}
					}
					else
					{
						UnityEngine.Debug.LogErrorFormat("The license is null for the application {0}", _applicationCustomDataEntry.applicationID);
					}
				}
				else
				{
					// In offline mode downloading is impossible, and launch is offered only if the
					// application is installed.
					if (LauncherStatic.skipInternetCheckWhenLoading)
					{
						mainTitle = "Téléchargement impossible en mode hors ligne";
						modalTitle = "Vous êtes actuellement en mode hors ligne. Il n'est pas possible de télécharger une application";

						_downloadButton.gameObject.SetActive(false);
						_launchButton.gameObject.SetActive(isInstalled);
						_launchButton.interactable = isInstalled;
					}
					else
					{
						// An application that needs no licence has no licence data.
						LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);
						// A link counts only if a release exists for this target and its download
						// URL is non-empty.
						bool hasLink = _applicationCustomDataEntry.latestVersions.TryGetValue(target, out Release release) && !string.IsNullOrEmpty(release.downloadURL);
						
						mainTitle = hasLink ? _applicationCustomDataEntry.name : "Pas de lien de téléchargement";
						modalTitle = hasLink ? string.Empty : string.Format("L'application <b>{0}</b> est activée, mais ne possède pas de lien de téléchargement. Vérifiez votre connexion internet.", _applicationCustomDataEntry.name);
						
						_downloadButton.gameObject.SetActive(hasLink && requestDownload);
						_downloadButton.interactable = hasLink && requestDownload;
						_launchButton.gameObject.SetActive(isInstalled);
						_launchButton.interactable = isInstalled;
						
						// Unlike the "exists" branch, rows here are not filtered by target, and
						// their state is set with ChangeLicenseState rather than SetActive.
						if (licenseData != null && licenseData.serials.Count > 0)
						{
							int buttonIndex = 0;

							for (int c = 0; c < licenseData.serials.Count; c++)
							{
								if (licenseData.serials[c].remainingActivations > 0)
								{
									if (buttonIndex >= _cachedLienceKeys.Count)
									{
										GameObject instance = Instantiate(_licenseKeyPrefab, _licenseKeysParent);
										_cachedLienceKeys.Add(new UILicenseKey(instance));
									}

									int localIndex = c;
									int localLocalIndex = buttonIndex;
									_cachedLienceKeys[buttonIndex].button.onClick.RemoveAllListeners();
									_cachedLienceKeys[buttonIndex].button.onClick.AddListener(()=>OnClickActivateSerial(localIndex, localLocalIndex));
									
									_cachedLienceKeys[buttonIndex].ChangeLicenseState(licenseData.serials[c].licenseState != ApplicationLicenseState.activated);
									_cachedLienceKeys[buttonIndex].UpdateSerialText(licenseData.serials[c]);
									_cachedLienceKeys[buttonIndex].partnerID.gameObject.SetActive(!string.IsNullOrEmpty(licenseData.partnerID) && licenseData.partnerID != UserOdooLogin.instance.currentUser.partnerDisplayName);
									_cachedLienceKeys[buttonIndex].partnerID.text = licenseData.partnerID;
									
									buttonIndex++;
								}
							}
						}
					}
				}
			}
			
			// Written after all branches run, so each call overwrites all four texts.
			_mainTitleText.As<ITextMeshProUGUI_Wrapper>().text = mainTitle;
			_headerTitleText.As<ITextMeshProUGUI_Wrapper>().text = headerTitle;
			_description.As<ITextMeshProUGUI_Wrapper>().text = description;
			_licenseHeaderTitleText.As<ITextMeshProUGUI_Wrapper>().text = modalTitle;
			
			Show(true);
		}

		private void OnClickWebsite()
		{
			UnityEngine.Application.OpenURL(_applicationCustomDataEntry.applicationWebsite);
		}

		private void OnClickDownload()
		{
			Hide(true);
			NotifyManager.SendMessage(this, "REQUEST_DOWNLOAD_APP", _applicationCustomDataEntry, _target);
		}

		private void OnClickLaunch()
		{
			Hide(true);
			NotifyManager.SendMessage(this, "REQUEST_START_APP", _applicationCustomDataEntry, _target);
		}

		/// <summary>
		/// index selects the entry in licenseData.serials, and buttonIndex selects the row in
		/// _cachedLienceKeys. An exception from ActivateSerial is logged and treated as a failed
		/// activation.
		/// </summary>
		private async void OnClickActivateSerial(int index, int buttonIndex)
		{
			if (!_pendingActivation)
			{
				_licenseActivationError.As<ITextMeshProUGUI_Wrapper>().transform.parent.gameObject.SetActive(false);
				_pendingActivation = true;
				
				// Every row is put into its waiting state while the request runs.
				for (int c = 0; c < _cachedLienceKeys.Count; c++)
				{
					_cachedLienceKeys[c].Wait();
				}

				bool result = false;
				
				try
				{
					result = await LicensesActivation.ActivateSerial(UserOdooLogin.client, _applicationCustomDataEntry.applicationID, index);
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
				}

				if (result)
				{
					// The target name is upper-cased for the check; for example, Target.OpenXR
					// becomes "OPENXR".
					bool activated = LicensesActivation.CheckLicenseActivated(_applicationCustomDataEntry.applicationID, _target.ToString().ToUpper());
					
					LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);
					
					// The clicked row takes the checked activation state, and every other row is
					// set to not activated.
					for (int c = 0; c < _cachedLienceKeys.Count; c++)
					{
						if (c == buttonIndex)
						{
							_cachedLienceKeys[c].ChangeLicenseState(activated);
							if (licenseData != null)
							{
								_cachedLienceKeys[c].UpdateSerialText(licenseData.serials[index]);	
							}
						}
						else
						{
							_cachedLienceKeys[c].ChangeLicenseState(false);
						}
					}

					_downloadButton.gameObject.SetActive(_requestDownload);
					_launchButton.gameObject.SetActive(!_requestDownload);
						
					
					RebuildLayout();
					
					// For a pack serial, every application that shares the serial is marked
					// activated in the main UI, not only this one.
					if (licenseData.serials[licenseData.currentSerialIndex] != null && licenseData.serials[licenseData.currentSerialIndex].isPack)
					{
						LicenseData[] datas = LicensesActivation.GetAllLicenseDatasWithSameSerial(licenseData.serials[licenseData.currentSerialIndex].serial);

						for (int c = 0; c < datas.Length; c++)
						{
							LauncherRoot.instance.mainUI.UpdateAppLicense(datas[c].applicationID, _target, ApplicationLicenseState.activated);	
						}
					}
					else
					{
						LauncherRoot.instance.mainUI.UpdateAppLicense(_applicationCustomDataEntry.applicationID, _target, ApplicationLicenseState.activated);	
					}

					// Download or launch becomes usable only if the activation check passed, and
					// the choice between them follows the stored request flag.
					_downloadButton.interactable = activated && _requestDownload;
					_launchButton.interactable = activated && !_requestDownload;					
				}
				else
				{
					// On failure, the application's license state in the main UI is passed as
					// null.
					LauncherRoot.instance.mainUI.UpdateAppLicense(_applicationCustomDataEntry.applicationID, _target, null);

					LicenseData licenseData = LicensesActivation.GetApplicationLicenseData(_applicationCustomDataEntry.applicationID);
					
					if (licenseData != null)
					{
						// Shows rows up to the smaller of the serial count and the pool size,
						// addressing rows by serial position.
						for (int c = 0; c < licenseData.serials.Count && c < _cachedLienceKeys.Count; c++)
						{
							_cachedLienceKeys[c].SetActive(true);
						}
						
						// The error appears only if the serial is still not activated. It includes
						// the server's last HTTP message and starts the ten-second timer that
						// DoUpdate checks.
						if (licenseData.serials[index].licenseState != ApplicationLicenseState.activated)
						{
							_licenseActivationError.As<ITextMeshProUGUI_Wrapper>().transform.parent.gameObject.SetActive(true);
							_licenseActivationError.As<ITextMeshProUGUI_Wrapper>().text = string.Format("Impossible d'activer la licence {0} sur ce poste.\r\nLe message d'erreur suivant a été retourné par le serveur \"{1}\".", licenseData.serials[index].serial, licenseData.lastHttpMessage);
							
							_lastErrorShow = Time.time;
							RebuildLayout();
						}
					}
				}

				// Reached after both outcomes, including a caught exception, so the next click is
				// accepted.
				_pendingActivation = false;
			}
		}

		#endregion
	}
}
