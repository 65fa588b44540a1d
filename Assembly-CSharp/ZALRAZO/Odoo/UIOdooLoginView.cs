/*
 * A concrete login view whose post-login activation runs network activation for all licences
 * through LicensesActivation, using the shared HttpClient and routing its progress messages to the
 * view's state text.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Net.Http;
using DOTween = DG.Tweening.DOTween;
using DG.Tweening;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity;
using System.Threading.Tasks;

namespace ZALRAZO.Odoo
{
    [System.Serializable]
    public class UIOdooLoginView : OdooLoginUIViewBase
    {
        protected override async Task<bool> RunNetworkActivation()
        {
            return await License.LicensesActivation.RunNetworkActivationForAllLicenses(_client, UpdateStateText);
        }
    }
}
