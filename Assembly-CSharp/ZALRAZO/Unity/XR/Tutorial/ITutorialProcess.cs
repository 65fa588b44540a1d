/*
 * Contract for a tutorial process: an ID, a JSON file, ordered steps and the current step index.
 * It can start at a given step, move to the next or previous step, refresh, and close.
 */
using ZALRAZO.Unity.XR.Tutorial;
using UnityEngine;
using UnityEngine.SceneManagement;
using ZALRAZO.Core.Unity.Interfaces;

namespace ZALRAZO.Unity.XR.Tutorial
{
    public interface ITutorialProcess : ZALRAZO.Core.Unity.Interfaces.IGameObject
    {
        string ID { get; }
        string jsonFile { get; }
        TutorialStep[] steps { get; }

        int currentStepID { get; }
        TutorialStep StartStep(int id);
        TutorialStep NextStep();
        TutorialStep PreviousStep();
        void RefreshTutorial();


        void CloseTutorial();
    }
}
