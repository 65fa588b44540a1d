/*
 * Place registers a HUD direction indicator and chains a 0.2 s grow tween, a wait of _lifetime and
 * a 0.2 s shrink into one sequence. The end of that sequence removes the indicator and destroys
 * the object. Outside the tweens, Update eases the scale toward a distance-based factor, and the
 * _creating and _destroying flags keep it from fighting the tweens. Kill and Complete act on that
 * sequence and do nothing before Place.
 */
using System.Linq;

using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Events;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Unity.UI;
using ZALRAZO.Core.Utils.JSON;

using DG.Tweening;

using UnityEngine;

namespace ZALRAZO.Unity.XR
{
  /// <summary>
  /// Temporary 3D marker that grows in, stays for its lifetime, then shrinks and destroys itself.
  /// </summary>
  public class Helper : CoreMonoBehaviour, ISequence
  {
    [SerializeField]
    private float _lifetime = 10f;
    [SerializeField]
    private Sprite _picto = null;
    [SerializeField]
    private Color _color = Color.white;

    private Sequence _currentSequence = null;

    private float scaleFactor {
      get
      {
        float factor = 1;
        var activeUser = NotifyManager.instance.activeUser;
        if (activeUser != null)
        {
          var distance = Vector3.Distance(transform.position, activeUser.transform.position);
          if (distance <= 0)
          {
            distance = 0.0001f;
          }
          // Scale stays 1 up to 10 units from the active user and grows with log10 beyond that, so
          // 100 units gives 2.
          factor = Mathf.Max(Mathf.Log10(distance), 1);
        }
        return factor;
      }
    }
    
    private bool _destroying = false;
    private bool _creating = false;
    private void Update()
    {
      //  Smoothly scale the tooltip when we move away for readability.
      if (!_creating && !_destroying)
      {
        // Using Time.deltaTime as the lerp factor closes a fraction of the gap each frame rather
        // than reaching the target at a fixed time.
        transform.localScale = Vector3.Lerp(transform.localScale, Vector3.one * scaleFactor, Time.deltaTime);
      }
    }

    public void Place()
    {
      UserHUD.instance.GetHUDPanel<DirectionIndicators>().SetupIndicator(transform, _color, _picto);
      transform.localScale = Vector3.zero;

      var growSequence = transform.DOScale(Vector3.one * scaleFactor, 0.2f).OnStart(() => _creating = true).OnComplete(() => _creating = false);

      var shrinkSequence = transform.DOScale(Vector3.zero, 0.2f).SetDelay(_lifetime).OnStart(() => _destroying = true);
      shrinkSequence.OnComplete(() => {
        UserHUD.instance.GetHUDPanel<DirectionIndicators>().DisableIndicator(transform);
        Destroy(gameObject);
      });

      _currentSequence = DOTweenUIUtils.CreateUnscaledSequence().Append(growSequence).Append(shrinkSequence);
    }

    public void Kill(bool complete = false)
    {
      _currentSequence?.Kill(complete);
    }

    public void Complete(bool withCallbacks = true)
    {
      _currentSequence?.Complete(withCallbacks);
    }
  }
}
