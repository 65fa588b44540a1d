/*
 * A login view bound to a single licence. Init stores the licence, forwards its text feedback to
 * the state line, then runs the base setup. After an error-free login, activation validates only
 * that licence. Destroy removes the feedback subscription.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using DOTween = DG.Tweening.DOTween;
using DG.Tweening;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Odoo;
using ZALRAZO.Odoo.License;
using ZALRAZO.Unity;
using ZALRAZO.Unity.License;

namespace ZALRAZO.Unity.License
{
    [System.Serializable]
    public class UILicenseLoginView : OdooLoginUIViewBase
    {
        private LicenseBase _license;

        internal void Init(LicenseBase license, HttpClient client, EmptyEvent RebuildEvent)
        {
            _license = license;
            if (_license != null)
            {
                _license.OnUpdateTextFeedback += UpdateStateText;
            }
            base.Init(client, RebuildEvent);
        }

        /// <summary>
        /// Without a licence this returns false, so the base login shows the licence activation
        /// error and reports LoginDone(false).
        /// </summary>
        protected override async Task<bool> RunNetworkActivation()
        {
            bool res = false;
            if (_license != null)
            {
                UpdateStateText("Validation de la licence");
                res = await _license.RunNetworkPassOrLicenseActivation();
            }
            return res;
        }

        /// <summary>
        /// The owner must call this; otherwise the licence keeps a handler that points at this
        /// view.
        /// </summary>
        internal override void Destroy()
        {
            if (_license != null)
            {
                _license.OnUpdateTextFeedback -= UpdateStateText;
            }
            base.Destroy();
        }
    }
}
