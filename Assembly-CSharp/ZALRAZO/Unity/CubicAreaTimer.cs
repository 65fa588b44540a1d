using System;
using System.Collections.Generic;

namespace ZALRAZO.Unity
{
    using System;
    using System.Collections.Generic;
    using ZALRAZO.Core;
    using UnityEngine;

    /// <summary>
    /// Un CubicAreaTimer permet de calculer un décompte en fonction des entrées et des sorties d'une aire.
    /// </summary>
    public class CubicAreaTimer
    {
        #region Variables

        /// <summary>
        /// L'aire cubique utilisée pour ce CubicAreaTimer.
        /// </summary>
        public CubicArea cubicArea;

        /// <summary>
        /// Le temps laissé avant déclenchement du callback de CubicAreaTimer.
        /// </summary>
        public float timer = 60;
        
        /// <summary>
        /// Le temps actuel accumulé dans l'aire.
        /// </summary>
        public float currentTimer
        {
            get;
            private set;
        }

        /// <summary>
        /// Permet d'indiquer si le CubicAreaTimer est actif (activé au départ).
        /// </summary>
        public bool started
        {
            get;
            private set;
        }

        /// <summary>
        /// Indique si l'utilisateur est toujours dans l'aire.
        /// </summary>
        private bool _isInside;

        /// <summary>
        /// Permet de connaître le dernier moment auquel on est entré dans l'aire.
        /// </summary>
        private float _lastEnterTime = -1.0f;

        /// <summary>
        /// Permet de savoir si les données sont remises à 0 en cas de sortie de l'aire.
        /// </summary>
        public bool resetAfterExit;

        /// <summary>
        /// Callback appelé lorsque le temps est accompli.
        /// </summary>
        public event ObjectEvent OnTimerTriggered;

        #endregion

        /// <summary>
        /// Constructeur initialisant l'aire et le timer avant déclenchement.
        /// </summary>
        /// <param name="cubicArea"></param>
        /// <param name="timer"></param>
        public CubicAreaTimer(CubicArea cubicArea, float timer)
        {
            this.cubicArea = cubicArea;
            this.timer = timer;
        }

        /// <summary>
        /// Commencer le compte.
        /// </summary>
        /// <param name="posToCheck">Position dans la scène où le calcul est fait.</param>
        /// <param name="timer">Le temps avant déclenchement.</param>
        public void Start(Vector3 posToCheck, float timer)
        {
            this.timer = timer;
            started = true;
            if (cubicArea.isInside(posToCheck))
            {
                _isInside = true;
                // A time of 0 counts as "not inside" for UpdateTimer's > 0 test. Entering at
                // exactly Time.time 0 is ignored.
                _lastEnterTime = Time.time;
            }
            else
            {
                _isInside = false;
                _lastEnterTime = -1.0f;
            }
        }

        /// <summary>
        /// Arrêter le CubicAreaTimer.
        /// </summary>
        public void Stop()
        {
            currentTimer = 0.0f;
            _lastEnterTime = -1.0f;
            started = false;
        }

        /// <summary>
        /// Méthode à appeler dans la méthode Update() qui mettra à jour les valeurs du CubicAreaTimer.
        /// </summary>
        /// <returns></returns>
        public bool UpdateTimer()
        {
            bool trigger = false;
            // A negative _lastEnterTime marks "not inside" or "already fired". Time spent outside
            // does not count.
            if (started && _lastEnterTime > 0.0f)
            {
                // Si on a plus de X secondes
                if ((Time.time - _lastEnterTime) + currentTimer >= timer)
                {
                    // Handler exceptions are logged so the timer state still resets below.
                    try
                    {
                        OnTimerTriggered?.Invoke(this);
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }

                    // Clearing the entry time fires the timer once per stay. currentTimer is kept
                    // and is not reset here.
                    _lastEnterTime = -1.0f;
                    trigger = true;
                }
            }
            
            return trigger;
        }

        /// <summary>
        /// Méthode à appeler pour mettre à jour les données du CubicAreaTimer.
        /// </summary>
        /// <param name="areasToCheck">Les aires hors limites.</param>
        /// <returns></returns>
        public bool ProcessEnterEvent(List<CubicArea> areasToCheck)
        {
            // Captured before the loop so that an exit can bank time only when the previous call
            // saw us inside.
            bool alreadyInside = _isInside;
            bool areaFound = false;
            if (started)
            {
                // On va chercher si cette aire est dans la liste.
                for (int i = 0; i < areasToCheck.Count; i++)
                {
                    if (areasToCheck[i] == cubicArea)
                    {
                        areaFound = true;
                        // The entry time is set only when the area is entered. With
                        // resetAfterExit off, the stay is banked only on exit.
                        if (!alreadyInside)
                        {
                            _lastEnterTime = Time.time;
                        }
                        _isInside = true;
                        break;
                    }
                }

                // Si on est sorti dans le calcul précédent
                if (!areaFound)
                {
                    float lastEnterTime = _lastEnterTime;
                    _isInside = false;
                    _lastEnterTime = -1.0f;
                    // S'il ne faut tout effacer dès lors qu'on sort de l'aire.
                    if (resetAfterExit)
                    {
                        // With resetAfterExit, any call where the area is absent wipes the
                        // progress.
                        currentTimer = 0.0f;
                    }
                    else if(alreadyInside && lastEnterTime > 0.0f)
                    {
                        // The elapsed stay is added to the total, so separate visits accumulate
                        // toward the timer.
                        currentTimer += Time.time - lastEnterTime;
                    }
                }
            }

            return areaFound;
        }
    }
}
