/*
 * Drives one license key row, whose serial text, partner label, activation button, loading
 * indicator and validation image are all found by fixed child positions. Wait shows the loading
 * indicator and locks the button. ChangeLicenseState ends loading and shows the result, and
 * SetActive resets the row to its idle look.
 */
using UnityEngine;
using UnityEngine.UI;

using ZALRAZO.Odoo.License;
using ZALRAZO.Unity;

namespace ZALRAZO.Launcher
{
    class UILicenseKey
    {
        private ITextMeshProUGUI_Wrapper _serial;

        public GameObject gameObject { get; private set; }
        public ITextMeshProUGUI_Wrapper partnerID { get; private set; }
        public Button button { get; private set; }
        public Image validatedImage { get; private set; }
        public GameObject loadingImage { get; private set; }

        /// <summary>
        /// Expects the serial text at child 0/0, the partner label at child 1/2, the validation
        /// image at child 1/0, and the loading indicator at the button's child 1.
        /// </summary>
        public UILicenseKey(GameObject gameObject)
        {
            this.gameObject = gameObject;
            this._serial = gameObject.transform.GetChild(0).GetChild(0).GetComponent<ITextMeshProUGUI_Wrapper>();
            this.partnerID = gameObject.transform.GetChild(1).GetChild(2).GetComponent<ITextMeshProUGUI_Wrapper>();

            this.button = gameObject.GetComponentInChildren<Button>();

            this.loadingImage = this.button.transform.GetChild(1).gameObject;

            validatedImage = gameObject.transform.GetChild(1).GetChild(0).GetComponent<Image>();
        }

        /// <summary>
        /// Every call resets the colour, validation mark and loading indicator whatever state is
        /// passed, and the button is clickable only when the row is shown.
        /// </summary>
        public void SetActive(bool state)
        {
            this._serial.color = UnityEngine.Color.white;
            this.gameObject.SetActive(state);
            this.button.interactable = state;
            this.validatedImage.enabled = false;
            this.loadingImage.SetActive(false);
        }

        /// <summary>
        /// After a result, activated or not, the button stays disabled, and only SetActive(true)
        /// makes it clickable again; a success turns the serial text green and shows the validation
        /// image.
        /// </summary>
        public void ChangeLicenseState(bool activated)
        {
            if (activated)
            {
                this._serial.color = UnityEngine.Color.green;
            }
            else
            {
                this._serial.color = UnityEngine.Color.white;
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

        /// <summary>
        /// A pack shows its pack id and a plain license its serial, each followed by the remaining
        /// activations, for example License "X" (x3).
        /// </summary>
        public void UpdateSerialText(SerialData serialData)
        {
            if (serialData.isPack)
            {
                this._serial.text = $"Pass \"{serialData.packID}\" (x{serialData.remainingActivations})";
            }
            else
            {
                this._serial.text = $"License \"{serialData.serial}\" (x{serialData.remainingActivations})";
            }
            
        }
    }
}
