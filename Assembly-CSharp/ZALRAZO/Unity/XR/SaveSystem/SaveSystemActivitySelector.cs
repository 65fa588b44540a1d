/*
 * Builds the activity list of the save-system UI: each AddActivity call spawns one entry from a
 * prefab under the content transform, labels it, records its name, folder and ID, and creates the
 * folder if it is missing. Clicking an entry asks for a switch to SaveSystemSaveSelector and
 * passes along that entry's recorded data.
 */
using ZALRAZO.Core.Unity.Utils;
using ZALRAZO.Unity;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Validator = ZALRAZO.Core.Unity.Validator;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemActivitySelector : SaveSystemUIContentBase
    {
        [SerializeField][ZALRAZO.Core.Unity.Validator.Required] private GameObject _activityPrefab;
        [SerializeField][ZALRAZO.Core.Unity.Validator.Required] private Transform _content;
        internal List<ActivityData> activityDatas { get; private set; } = new List<ActivityData>();

        internal class ActivityData
        {
            public string name;
            public string path;
            public int ID;
        }

        internal void AddActivity(string name, string rootPath, int activityID)
        {
            GameObject activity = Instantiate(_activityPrefab, _content);
            activity.GetComponentInChildren<ITextMeshProUGUI_Wrapper>().text = name;
            activityDatas.Add(new ActivityData { name = name, path = rootPath, ID = activityID});
            if (!Directory.Exists(rootPath))
            {
                Directory.CreateDirectory(rootPath);
            }
            // The entry just added is captured in a local, so each button's click handler keeps
            // its own ActivityData instead of reading the list when clicked.
            var activityData = activityDatas[activityDatas.Count - 1];
            activity.GetComponent<Button>().onClick.AddListener(() => OnRequestWindowChange(typeof(SaveSystemSaveSelector), activityData));
        }
    }
}
