using System;
using System.Collections;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.AsyncInit;
using ZALRAZO.Core.Unity.Interfaces;
using ZALRAZO.Core.Unity.Utils;
using DG.Tweening;
using UnityEngine;

namespace ZALRAZO.Unity
{
    /// <summary>
    /// Composant qui permet de reproduire le principe d'un tapis roulant.
    /// </summary>
    [AddComponentMenu("ZALRAZO/Conveyor")]
    public class Conveyor : SimpleAsyncInitable, ISequence
    {
        /// <summary>
        /// La liste des modes d'impact sur le convoyeur.
        /// </summary>
        public enum Mode
        {
            SetPosition,
            SetVelocity,
            AddForce,
            AddForceWithVelocity,
            AddForceWithAcceleration,
            AddRelativeForceWithImpulse
        }

        #region Variables

        /// <summary>
        /// Le mode utilisé sur le convoyeur.
        /// </summary>
        public Mode mode = Mode.SetPosition;

        /// <summary>
        /// Vitesse du convoyeur.
        /// </summary>
        public float speed = 1f;

        // Pour AddForce
        public float forceMultiplier = 10f;

        /// <summary>
        /// Accélération du convoyeur.
        /// </summary>
        public float acceleration = 1f;

        /// <summary>
        /// Type d'accélération.
        /// </summary>
        public Ease accelerationEase = Ease.Linear;

        /// <summary>
        /// Décélération du convoyeur.
        /// </summary>
        public float deceleration = 1f;

        /// <summary>
        /// Type de décélération.
        /// </summary>
        public Ease decelerationEase = Ease.Linear;

        /// <summary>
        /// Sens du convoyeur.
        /// </summary>
        public Vector3 direction;

        /// <summary>
        /// Normale pour le shader du convoyeur.
        /// </summary>
        public Vector3 normal;

        /// <summary>
        /// GameObject contenant le MeshRenderer représentant une bande d'un convoyeur, qui sera défilé.
        /// </summary>
        public GameObject materialObject;

        /// <summary>
        /// Index du matériel dans le renderer associé au GameObject. -1 utilisera le matériel principal.
        /// </summary>
        public int materialIndex;

        /// <summary>
        /// Le vecteur d'offset du matériel pour défiler sur l'axe de la normale et de la perpendiculaire à celle-ci.
        /// </summary>
        public Vector2 materialTextureDirection;

        /// <summary>
        /// Les rigidbodys sur le convoyeur.
        /// </summary>
        public List<Rigidbody> items { get; private set; } = new List<Rigidbody>();

        /// <summary>
        /// La séquence utilisée pour accelerer et décelerer le convoyeur.
        /// </summary>
        private Sequence currentSequence;

        /// <summary>
        /// La vitesse actuelle du convoyeur.
        /// </summary>
        private float currentSpeed;

        #region MultiStateAudioSource

        /// <summary>
        /// Audio source qui permet de jouer un son en boucle.
        /// </summary>
        public MultiStateAudioSource multiStateAudioSource = new MultiStateAudioSource();

        #endregion

        #endregion

        #region Methodes

        /// <summary>
        /// Dès qu'on ajoute le composant à un objet dans un type edit.
        /// </summary>
        void Reset()
        {
            // Defaults are taken from the object's own axes when the component is added in the
            // editor.
            direction = Vector3.forward;
            normal = transform.up.normalized;
            materialObject = gameObject;
        }

        /// <summary>
        /// Retourne la famille d'asyncinit.
        /// </summary>
        public override string asyncInitFamily => ZALRAZOAssetsAsyncInitFamiliesData.GENERAL_BEHAVIOURS;

        /// <summary>
        /// Méthode de démarrage au niveau du composant
        /// </summary>
        /// <returns></returns>
        public override IEnumerator AsyncInit()
        {
            // Met une attente ici
            yield return null;
            
            UpdatePowerState();
            
            asyncInitDone = true;
        }

        /// <summary>
        /// Met à jour l'état d'alimentation du convoyeur à partir de son état actif.
        /// </summary>
        public void UpdatePowerState()
        {
            if (_active)
            {
                PowerOn();
            }
            else
            {
                PowerOff();
            }
        }

        /// <summary>
        /// Démarrer le convoyeur.
        /// </summary>
        public void PowerOn()
        {
            // Réveiller les objets sur le convoyeur
            foreach (Rigidbody item in items)
            {
                // Sleeping bodies would ignore the movement until woken.
                if (item != null) item.WakeUp();
            }
            // Jouer le son de démarrage
            multiStateAudioSource?.PlayStart();

            // The tween starts from the current speed, so powering on in the middle of a
            // deceleration ramps smoothly instead of jumping.
            Tween newTween = DOVirtual.Float(currentSpeed, speed, acceleration, newSpeed => currentSpeed = newSpeed).SetEase(accelerationEase);

            // The previous ramp is completed first. Its completion callbacks clear currentSequence
            // before the new one is assigned.
            Kill(true);
            Sequence newSequence = DOTween.Sequence();
            newSequence.Append(newTween);
            newSequence.OnComplete(() => { currentSequence = null; });
            newSequence.OnKill(() => { currentSequence = null; });
            currentSequence = newSequence;
        }

        /// <summary>
        /// Arrêter le convoyeur.
        /// </summary>
        public void PowerOff()
        {
            // Arrêter les objets sur le convoyeur
            foreach (Rigidbody rb in items)
            {
                if (rb != null)
                {
                    // Bodies are stopped immediately, even though the belt speed eases down to 0.
                    rb.velocity = Vector3.zero;
                }
            }
            // Jouer le son d'arrêt
            multiStateAudioSource?.PlayStop();

            Tween newTween = DOVirtual.Float(currentSpeed, 0.0f, deceleration, newSpeed => currentSpeed = newSpeed).SetEase(decelerationEase);

            // Completing the running ramp first makes the new tween begin from its start value
            // captured above.
            Kill(true);

            Sequence newSequence = DOTween.Sequence();
            newSequence.Append(newTween);
            newSequence.OnComplete(() => { currentSequence = null; });
            newSequence.OnKill(() => { currentSequence = null; });
            currentSequence = newSequence;
        }

        /// <summary>
        /// Collision avec le convoyeur.
        /// </summary>
        /// <param name="collisionInfo"></param>
        void OnCollisionStay(Collision collisionInfo)
        {
            // Bodies are added only after init and only once. The list is rebuilt every physics
            // step because ProcessObjects clears it.
            if (asyncInitDone && collisionInfo.rigidbody && items.IndexOf(collisionInfo.rigidbody) == -1)
            {
                // ajouter à la liste si on a pas.
                items.Add(collisionInfo.rigidbody);
            }
        }

        /// <summary>
        /// Retirer tous les objets du convoyeur.
        /// </summary>
        public void RemoveAllObjects()
        {
            for (int i = 0; i < items.Count; i++)
            {
                // Assumes no entry is destroyed. An already destroyed body throws here.
                Destroy(items[i].gameObject);
            }

            items.Clear();
        }

        /// <summary>
        /// Retirer un objet du convoyeur.
        /// </summary>
        /// <param name="rb"></param>
        public void RemoveObjectFromRigidBodyList(Rigidbody rb)
        {
            if (items.Contains(rb))
            {
                items.Remove(rb);
            }
        }

        /// <summary>
        /// Applique la vélocité dépendant du mode sur le convoyeur.
        /// </summary>
        /// <param name="deltaTime">Le delta temps qui est utilisé.</param>
        private void ProcessObjects(float deltaTime)
        {
            // direction is in local space and converted here, so rotating the conveyor rotates the
            // flow.
            Vector3 flowVelocity = transform.TransformDirection(direction) * currentSpeed;

            for (int i = 0; i < items.Count; i++)
            {
                Rigidbody rb = items[i];

                if (rb != null && rb.gameObject != null)
                {
                    // Angular velocity is cancelled so items slide without tumbling.
                    rb.angularVelocity = Vector3.zero;
                    if (mode == Mode.SetPosition)
                    {
                        rb.MovePosition(rb.position + (flowVelocity * deltaTime));
                    }
                    else if (mode == Mode.SetVelocity)
                    {
                        rb.velocity = flowVelocity;
                    }
                    else if (mode == Mode.AddForce)
                    {
                        rb.AddForce(flowVelocity * forceMultiplier, ForceMode.Force);
                    }
                    else if (mode == Mode.AddForceWithVelocity)
                    {
                        // The divisors /100 and /10 scale each mode's strength. Changing them
                        // changes how fast items move in those modes.
                        rb.AddForce(flowVelocity / 100.0f, ForceMode.VelocityChange);
                    }
                    else if (mode == Mode.AddForceWithAcceleration)
                    {
                        rb.AddForce(flowVelocity, ForceMode.Acceleration);
                    }
                    else if (mode == Mode.AddRelativeForceWithImpulse)
                    {
                        rb.AddRelativeForce(flowVelocity / 10.0f, ForceMode.Impulse);
                    }
                }
            }

            // Only bodies that touched the belt during this step are moved. OnCollisionStay
            // refills the list.
            items.Clear();
        }

        /// <summary>
        /// Processe le matériel de la bande du convoyeur. Déplace la texture du matériel selon la direction demandée du convoyeur.
        /// </summary>
        /// <param name="deltaTime">Le temps à ajouter.</param>
        private void ProcessMaterial(float deltaTime)
        {
            if (materialObject)
            {
                Renderer renderer = materialObject.GetComponent<Renderer>();
                if (renderer)
                {
                    // renderer.material creates a per-renderer material instance on first access.
                    Material material = renderer.material;
                    if (materialIndex >= 0 && materialIndex < renderer.materials.Length)
                    {
                        material = renderer.materials[materialIndex];
                    }

                    if (material)
                    {
                        Vector2 offset = material.mainTextureOffset;
                        offset.x += (currentSpeed * deltaTime * materialTextureDirection.x);
                        offset.y += (currentSpeed * deltaTime * materialTextureDirection.y);
                        // Offsets wrap after passing 1 to keep the values small. Negative
                        // directions are not wrapped and grow unbounded.
                        if (offset.x > 1.0f)
                        {
                            offset.x -= 1.0f;
                        }

                        if (offset.y > 1.0f)
                        {
                            offset.y -= 1.0f;
                        }

                        material.mainTextureOffset = offset;
                    }
                }
            }
        }

        /// <summary>
        /// Méthode de mise à jour de la physique.
        /// </summary>
        void FixedUpdate()
        {
            // When externally controlled, the owner must call DoFixedUpdate itself.
            if (!externallyControlledFixedUpdate)
            {
                DoFixedUpdate();
            }
        }
        #endregion

        /// <summary>
        /// Applique le déplacement des objets et du matériel du convoyeur.
        /// </summary>
        public void DoFixedUpdate()
        {
            // A belt that has fully stopped skips all work, including clearing items.
            if (asyncInitDone && currentSpeed != 0.0f)
            {
                // Déplace les objets sur le convoyeur
                ProcessObjects(Time.fixedDeltaTime);
                // Fait défiler la texture de la bande
                ProcessMaterial(Time.fixedDeltaTime);
            }
        }

        /// <summary>
        /// Tuer la séquence actuelle.
        /// </summary>
        /// <param name="complete">Appeler le callback Complete</param>
        public void Kill(bool complete = false)
        {
            currentSequence?.Kill(complete);
        }

        /// <summary>
        /// Aller à la fin de la séquence.
        /// </summary>
        /// <param name="withCallbacks">Envoyé aux callbacks.</param>
        public void Complete(bool withCallbacks = true)
        {
            currentSequence?.Complete(withCallbacks);
        }

        private bool _active = true;

        /// <summary>
        /// Permet d'activer ou non le convoyeur et son effet.
        /// </summary>
        public override bool active
        {
            get => _active;
            set
            {
                // Power changes only on an actual toggle, so setting the same value again does not
                // restart the ramp or the sounds.
                if (_active != value)
                {
                    _active = value;
                    UpdatePowerState();
                }
            }
        }

        public bool externallyControlledFixedUpdate
        {
            get;
            set;
        } = false;
    }
}
