/*
 * On a primary press it places a navigation mark prefab at the ray hit point, draws its line, and
 * destroys it when it turns invisible. The mark placed before shrinks to zero over 2 seconds with
 * DOTween and is then deactivated and destroyed. Only the latest mark is kept in _previousMark,
 * and that mark is what SaveToJSON and LoadFromJSON write and restore.
 */
using UnityEngine;
using ZALRAZO.Unity.XR.Highlight;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.JSON;
using ZALRAZO.Core.Unity.Extensions;
using DG.Tweening;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/Devices/Mark (DeviceMark)")]
    public class DeviceMark : DeviceBase<ITargetInteractive>
    {
        protected const int __DEVICE_MARK_SAVE_VERSION = 1;

        public GameObject navigationMarkPrefab;

        NavigationMark _previousMark;

        public override void ReplayUpdate()
        {
            if (targeterReady)
            {
                // A non-positive activeTick lets the activeUser getter return the user
                // immediately.
                activeTick = -1;

                if (!activeUser.IsDestroyed() && !activeUser.locked && input.IsButtonDown(ButtonID.Primary))
                {
                    this.RaycastWith<ITargetInteractive>(null, false, true);

                    var hit = activeHit;
                    if (hit.collider)
                    {
                        var inst = Instantiate(navigationMarkPrefab, hit.point, Quaternion.identity);
                        NavigationMark newMark = inst.GetComponent<NavigationMark>();

                        newMark.DrawLine(inst.transform.position);
                        newMark.OnInvisible += () => { Destroy(newMark.gameObject); };

                        if (_previousMark)
                        {
                            var deleteMark = _previousMark;

                            deleteMark.OnInvisible -= () => { Destroy(deleteMark.gameObject); };

                            // The shrink runs on a local copy, so _previousMark can move to the
                            // new mark right away while the old one finishes its animation.
                            deleteMark.transform.DOScale(Vector3.zero, 2).OnComplete(() =>
                            {
                                deleteMark.active = false;
                                Destroy(deleteMark.gameObject);
                            });
                        }
                        _previousMark = newMark;
                    }
                }
            }
        }


        /// <summary>
        /// Returns null when no mark has been placed. Otherwise it returns a dummy save node with
        /// the mark's own JSON under "navigationMark".
        /// </summary>
        public override JSONNode SaveToJSON()
        {
            JSONNode node = CreateDummySaveNode();
            if (_previousMark != null)
            {
                node["navigationMark"] = _previousMark.SaveToJSON();
            }
            else
            {
                node = null;
            }
            return node;
        }

        public override void LoadFromJSON(JSONNode node)
        {
            base.LoadFromJSON(node);

            // The loaded mark is stored in _previousMark, so the next placement shrinks it.
            var markObject = Instantiate(navigationMarkPrefab);
            _previousMark = markObject.GetComponent<NavigationMark>();
            _previousMark.LoadFromJSON(node["navigationMark"].AsObject);
        }
    }
}
