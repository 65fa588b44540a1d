/*
 * Wraps a license row found by fixed child positions: serial text, partner ID text, validated
 * image and the button's loading image. SetActive resets the row. Wait disables the button and
 * shows loading, and ChangeLicenseState ends that with the result.
 */
using ZALRAZO.Unity;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Launcher
{
	internal class UILicenseKey
	{
		public GameObject gameObject { get; private set; }
		public ITextMeshProUGUI_Wrapper serial { get; private set; }
		public ITextMeshProUGUI_Wrapper partnerID { get; private set; }

		public Button button { get; private set; }
		public Image validatedImage { get; private set; }
		public GameObject loadingImage { get; private set; }

		public UILicenseKey(GameObject gameObject)
		{
			this.gameObject = gameObject;
			this.serial = gameObject.transform.GetChild(0).GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
			this.partnerID = gameObject.transform.GetChild(1).GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>();
			this.button = gameObject.GetComponentInChildren<Button>();
			this.loadingImage = this.button.transform.GetChild(1).gameObject;
			this.validatedImage = gameObject.transform.GetChild(1).GetChild(0).GetComponent<Image>();
		}

		//------------------------------------

		public void SetActive(bool state)
		{
			// Colour, validated image and loading image are reset whatever the state, so a
			// re-shown row starts neutral.
			this.serial.color = Color.white;
			this.gameObject.SetActive(state);
			this.button.interactable = state;
			this.validatedImage.enabled = false;
			this.loadingImage.SetActive(false);
		}

		/// <summary>
		/// The button stays disabled either way. Only a successful activation turns the serial
		/// green and shows the validated image.
		/// </summary>
		public void ChangeLicenseState(bool activated)
		{
			if (activated)
			{
				this.serial.color = Color.green;
			}
			else
			{
				this.serial.color = Color.white;
			}

			this.loadingImage.gameObject.SetActive(false);
			this.button.interactable = false;
			this.validatedImage.enabled = activated;
		}

		public void Wait()
		{
			this.button.interactable = false;
			this.loadingImage.SetActive(true);
		}
	}
}
