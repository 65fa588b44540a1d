/*
 * Lists save activities in the UI: each AddActivity call instantiates one prefab entry under
 * _content and labels it with the activity name. It records an ActivityData, makes sure the
 * activity's folder exists on disk, and wires the entry's button. A click asks the base class,
 * through OnRequestWindowChange, to move to SaveSystemSaveSelector and passes that activity's data
 * along.
 */
using System.Collections.Generic;
using System.IO;
using ZALRAZO.Unity.Validator;
using UnityEngine;
using UnityEngine.UI;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemActivitySelector : SaveSystemUIContentBase
    {

        #region Inspector Only Variables

        [SerializeField, Required]
        private GameObject _activityPrefab;

        [SerializeField, Required]
        private Transform _content;

        #endregion

        #region Public Data Members

        /// <summary>
        /// Entries are appended in AddActivity call order, so index i matches the i-th prefab
        /// instance created.
        /// </summary>
        internal List<ActivityData> activityDatas { get; private set; } = new List<ActivityData>();

        internal class ActivityData
        {
            public string name;
            public string path;
            public int ID;
        }

        #endregion

        #region Public Methods
        internal void AddActivity(string name, string rootPath, int activityID)
        {
            var instance = Object.Instantiate(_activityPrefab, _content);
            var text = instance.GetComponentInChildren<ITextMeshProUGUI_Wrapper>();
            text.text = name;
            activityDatas.Add(new ActivityData() { name = name, path = rootPath , ID = activityID});

            if (!Directory.Exists(rootPath))
            {
                // CreateDirectory also creates any missing parent folders of rootPath.
                Directory.CreateDirectory(rootPath);
            }
            // Each call captures its own entry in a local variable, so every button's click
            // handler passes the activity it was created for.
            ActivityData data = activityDatas[activityDatas.Count - 1];
            instance.GetComponent<Button>().onClick.AddListener(() =>
            {
                OnRequestWindowChange(typeof(SaveSystemSaveSelector), new object[] { data });
            });
        }
        #endregion
    }
}
