/*
 * Registers the launcher's user-facing strings in French and English, and attaches the self-update
 * popup's translations as a sub-culture. SetupTranslations runs three groups in turn: the login
 * button, the license status messages and the news loading text. Each group builds one French and
 * one English LanguageValue. Then, for every key, it rewrites their text with UpdateValue and
 * hands both to CultureManagerUtils.TranslateString under a key built with the base GetLangKey.
 */
using ZALRAZO.Core.Unity.Culture;
using ZALRAZO.Launcher.UI;

namespace ZALRAZO.Launcher
{
	public class LauncherCulture : CultureData
	{
        protected override string prefix => "launcher";

        protected override void SetupTranslations()
		{
            SetupButtonTranslations();
			SetupLicenseTranslations();
			SetupLoadingTranslations();
		}

		/// <summary>
		/// Calls the base version first, then adds the self-update popup's own Translations object
		/// to subCultureData.
		/// </summary>
		protected override void CreateSubTranslations()
		{
			base.CreateSubTranslations();

			var selfUpdateSubPersonalisation = new SelfUpdatePopup.Translations();
			subCultureData.Add(selfUpdateSubPersonalisation);
		}

		/// <summary>
		/// The key handed to GetLangKey is built in two steps: GetButtonLangKey("login") gives
		/// "btn_login", which is then passed to GetLangKey.
		/// </summary>
		private void SetupButtonTranslations()
		{
			LanguageValue valueFR, valueEN;
			valueFR = new LanguageValue(Language.FR, string.Empty);
			valueEN = new LanguageValue(Language.EN, string.Empty);

			valueFR.UpdateValue("Se connecter");
			valueEN.UpdateValue("Login");
			CultureManagerUtils.TranslateString(GetLangKey(GetButtonLangKey("login")), new LanguageValue[] { valueFR, valueEN });
		}

		/// <summary>
		/// The same two LanguageValue objects serve all seven keys; each UpdateValue pair
		/// overwrites the previous message just before the next TranslateString call.
		/// </summary>
		private void SetupLicenseTranslations()
		{
			LanguageValue valueFR, valueEN;
			valueFR = new LanguageValue(Language.FR, string.Empty);
			valueEN = new LanguageValue(Language.EN, string.Empty);

			valueFR.UpdateValue("Pas de licence associée à ce compte");
			valueEN.UpdateValue("No license associated with this account");
			CultureManagerUtils.TranslateString(GetLangKey("no_license"), new LanguageValue[] { valueFR, valueEN });

			valueFR.UpdateValue("Activation d'une licence possible");
			valueEN.UpdateValue("License activation available");
			CultureManagerUtils.TranslateString(GetLangKey("activation_possible"), new LanguageValue[] { valueFR, valueEN });
			
			valueFR.UpdateValue("Une licence valide est présente sur ce poste, néanmoins une validation en ligne est nécessaire");
			valueEN.UpdateValue("A license is present on this computer, but an online validation is necessary");
			CultureManagerUtils.TranslateString(GetLangKey("need_revalidation"), new LanguageValue[] { valueFR, valueEN });
			
			valueFR.UpdateValue("Une licence valide est présente sur ce poste, elle est néanmoins expirée");
			valueEN.UpdateValue("A license is present on this computer, but it is expired");
			CultureManagerUtils.TranslateString(GetLangKey("serial_expired"), new LanguageValue[] { valueFR, valueEN });
			
			valueFR.UpdateValue("Activation d'une licence possible, mais toutes les activations ont déjà été effectuées");
			valueEN.UpdateValue("A license activation can be done, but all tokens are already taken");
			CultureManagerUtils.TranslateString(GetLangKey("no_token_free"), new LanguageValue[] { valueFR, valueEN });

			// From here the stored text keeps {0}, and in the next key also {1}, as placeholders,
			// so these entries are format patterns rather than final wording.
			valueFR.UpdateValue("Licence valide (vérification sur internet requise avant le {0})");
			valueEN.UpdateValue("Valid license (online verification needed before {0})");
			CultureManagerUtils.TranslateString(GetLangKey("license_validated"), new LanguageValue[] { valueFR, valueEN });

            valueFR.UpdateValue("Licence valide (vérification sur internet requise avant le {0})\nExpire le {1}");
            valueEN.UpdateValue("Valid license (online verification needed before {0})\nExpires the {1}");
            CultureManagerUtils.TranslateString(GetLangKey("license_validated_expiration"), new LanguageValue[] { valueFR, valueEN });
        }

		/// <summary>
		/// Uses the same two-step key as the buttons: GetLoadingLangKey("news") gives
		/// "loading_news" before GetLangKey is applied.
		/// </summary>
		private void SetupLoadingTranslations()
		{
			LanguageValue valueFR, valueEN;
			valueFR = new LanguageValue(Language.FR, string.Empty);
			valueEN = new LanguageValue(Language.EN, string.Empty);

			valueFR.UpdateValue("Chargement des actualités");
			valueEN.UpdateValue("Loading news");
			CultureManagerUtils.TranslateString(GetLangKey(GetLoadingLangKey("news")), new LanguageValue[] { valueFR, valueEN });
		}

		/// <summary>
		/// Static helper that only prepends "btn_", so callers can build the same key without an
		/// instance; for example "login" becomes "btn_login".
		/// </summary>
		public static string GetButtonLangKey(string langKey)
		{
			return $"btn_{langKey}";
		}

		public static string GetLoadingLangKey(string langKey)
		{
			return $"loading_{langKey}";
		}
	}
}
