/*
 * Declares a serializable class with no fields or methods, so an instance carries no state and
 * offers nothing beyond what every object has; nothing in this file reads the imported namespaces.
 */
using System;
using System.Net.Http;
using UnityEngine;
using UnityEngine.UI;
using ZALRAZO.Core;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity.License;
using ZALRAZO.Unity;

using IOException = System.IO.IOException;
using Directory = System.IO.Directory;
using File = System.IO.File;
using Path = System.IO.Path;
using CancellationToken = System.Threading.CancellationToken;
using CancellationTokenSource = System.Threading.CancellationTokenSource;
using OperationCanceledException = System.OperationCanceledException;
using HttpRequestMessage = System.Net.Http.HttpRequestMessage;

namespace ZALRAZO.Unity.License
{
    [System.Serializable]
    public class UILicenseActivationKeyView
    {
    }
}
