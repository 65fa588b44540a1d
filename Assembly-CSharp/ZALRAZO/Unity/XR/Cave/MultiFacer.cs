/*
 * Builds the projection views of a multi-wall immersive display and keeps their stereo settings.
 * On Awake it reads a layout type and any stored dimensions from a JSON file. CaveSettings.Sync
 * expands these into wall sizes, a display count and a collaborative slot. Create then spawns one
 * StereoRendering per wall, places each wall's pivot around the room, and gives each view a
 * horizontal slice of the output. SaveType and LoadType are the two ends of that file and must
 * agree on its keys for each format version, while WriteSettings and ReadSettings carry eye
 * separation, stereo and per-view invert through caller-supplied JSON nodes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;
using PathEx = ZALRAZO.Core.Utils.IO.PathEx;
using ZALRAZO.Core.Unity.Validator;

namespace ZALRAZO.Unity.XR.Cave
{
    /// <summary>
    /// Unity callbacks drive it: Awake builds the views, Start hides prefabs and OnDestroy clears
    /// the static instance, so members that read activeSettings or views only work after Awake.
    /// </summary>
    public class MultiFacer : CoreMonoBehaviour, IMultiFacer
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; with several components alive, the last one to
        /// wake is returned, and destroying any of them clears it.
        /// </summary>
        [NonSerialized]
        private static MultiFacer _instance;

        public Material material;

        [SerializeField]
        private bool _stereo = true;

        /// <summary>
        /// The Range attribute bounds only the Inspector slider; the eyeSeparation setter enforces
        /// the same 0.055 to 0.075 bounds for values set from code.
        /// </summary>
        [SerializeField]
        [Range(__MIN_EYE_SEP, __MAX_EYE_SEP)]
        private float _eyeSeparation = IMultiFacer.DEFAULT_EYE_SEP;
        const float __MIN_EYE_SEP = 0.055f;
        const float __MAX_EYE_SEP = 0.075f;

        /// <summary>
        /// Filled by Prepare from a child named ProjectionScreenRig when left empty.
        /// </summary>
        public GameObject projectionScreenRig;

        /// <summary>
        /// Filled by Prepare from a child named CameraRig when unset; farClipPlane and Fade find
        /// views by searching under this object rather than through the views list.
        /// </summary>
        [SerializeField][Required]
        private GameObject _cameraRig;

        /// <summary>
        /// The first view CreateView makes, which is Front because Create builds it first;
        /// mainCamera returns its camera.
        /// </summary>
        private StereoRendering _mainStereoRendering;

        /// <summary>
        /// Every view Create built, in the order Front, Left, Right, Bottom, Cap for those that
        /// exist; GetView searches in this order and the stereo setter writes through it.
        /// </summary>
        [HideInInspector]
        public List<StereoRendering> views = new List<StereoRendering>();

        public GameObject prefabs;

        /// <summary>
        /// Version stamped into the caller's nodes by WriteSettings, and the highest one
        /// ReadSettings accepts.
        /// </summary>
        const int __JSON_SETTINGS_VERSION = 1;
        /// <summary>
        /// Format version of multifacer.json; SaveType refuses to overwrite a file with a higher
        /// version, and LoadType ignores one.
        /// </summary>
        const int __JSON_VERSION = 4;

        /// <summary>
        /// Null until Create runs in Awake; the instance ExtractCollaborativeScreenSettings
        /// overload reads it.
        /// </summary>
        public ICaveSettings activeSettings { get; private set; }

        public static MultiFacer instance
        {
            get { return _instance; }
        }

        public GameObject cameraRig
        {
            get { return _cameraRig; }
        }

        public bool stereo
        {
            get { return _stereo; }
            // Stores the flag, then pushes it to each entry in views so all views switch together.
            set
            {
                _stereo = value;
                foreach (var view in views)
                {
                    view.stereo = _stereo;
                }
            }
        }

        /// <summary>
        /// Returns the first view, in creation order, whose name contains the given text ignoring
        /// case, or null when none does. Because this is a substring test, "front" finds Front, and
        /// a short key such as "t" matches Front before Left or Right.
        /// </summary>
        public IStereoRendering GetView(string name)
        {
            StereoRendering result = null;
            foreach (var view in views)
            {
                if (view.name.ToLower().Contains(name.ToLower()))
                {
                    result = view;
                    break;
                }
            }
            return result;
        }

        public float eyeSeparation
        {
            get
            {
                return _eyeSeparation;
            }
            // Clamps into [0.055, 0.075] before storing: 0.08 becomes 0.075, 0.05 becomes 0.055,
            // and values inside pass unchanged.
            set
            {
                if (value < __MIN_EYE_SEP)
                {
                    value = __MIN_EYE_SEP;
                }
                else if (value > __MAX_EYE_SEP)
                {
                    value = __MAX_EYE_SEP;
                }
                _eyeSeparation = value;
            }
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so the rig
        /// references fill themselves without manual assignment.
        /// </summary>
        private void Reset()
        {
            Prepare();
        }

        /// <summary>
        /// Only fills references that are still empty, so a rig assigned in the Inspector is kept;
        /// a missing child leaves the field empty.
        /// </summary>
        private void Prepare()
        {
            if (!cameraRig && transform.Find("CameraRig")) _cameraRig = transform.Find("CameraRig").gameObject;
            if (!projectionScreenRig && transform.Find("ProjectionScreenRig")) projectionScreenRig = transform.Find("ProjectionScreenRig").gameObject;
        }

        /// <summary>
        /// SaveType, LoadType and GetCapActive all use this, so they address the same file under
        /// XREnvironment.settingsPath.
        /// </summary>
        public static string GetDataFilePath()
        {
            return PathEx.CombineAndNormalize(XREnvironment.settingsPath, "multifacer.json");
        }

        /// <summary>
        /// Called once, from Awake. custom goes to Sync, so presets take only its cap values while
        /// Custom copies it whole.
        /// </summary>
        private void Create(MultiFacerType type, ICaveSettings custom = null)
        {
            // A fresh CaveSettings starts at its property defaults; Sync then overwrites the
            // fields the type defines.
            activeSettings = new CaveSettings();
            activeSettings.Sync(type, custom);

            StereoRendering front = null, left = null, right = null, floor = null, cap = null;

            int count = activeSettings.displayCount;
            // The collaborative screen uses a display slot but gets no view, so it is taken out of
            // the wall count. Standard has displayCount 5 and collaborativePosition 1, so count
            // becomes 4.
            if (activeSettings.collaborativePosition > 0)
            {
                count--;
            }

            // Front is created for every count, even 0.
            front = CreateView("Front", StereoRendering.Type.Front, activeSettings.width, activeSettings.height);

            // Walls are added by count: 1 means front only, 2 adds the floor, 4 or more adds the
            // sides, and 5 adds the top cap. A count of 4 gives front, floor, left and right.
            if (count >= 4)
            {
                // Side walls run along the room's depth, so each is depth wide and height tall.
                left = CreateView("Left", StereoRendering.Type.Left, activeSettings.depth, activeSettings.height);
                right = CreateView("Right", StereoRendering.Type.Right, activeSettings.depth, activeSettings.height);
            }

            if (count >= 2)
            {
                // The floor lies under the room, so it spans width by depth.
                floor = CreateView("Bottom", StereoRendering.Type.Bottom, activeSettings.width, activeSettings.depth);
            }

            if (count >= 5)
            {
                // The cap's height comes from capHeight rather than the room height; it is placed
                // and tilted in the layout step below.
                cap = CreateView("Cap", StereoRendering.Type.Cap, activeSettings.width, activeSettings.capHeight);
            }

            //Layout
            if (front)
            {
                // Front's pivot faces transform.forward and sits depth/2 ahead of the origin; its
                // target is raised by half the wall height, 1 for the 2-high presets.
                front.screen.pivot.transform.rotation = Quaternion.LookRotation(transform.forward, transform.up);
                front.screen.pivot.target.SetLocalPositionY(activeSettings.height / 2);
                front.screen.pivot.transform.SetLocalPositionZ(activeSettings.depth / 2);
            }

            if (left)
            {
                // Left faces -transform.right at x = -width/2, which is -1.25 for the 2.5-wide
                // presets; Right mirrors it at +1.25.
                left.screen.pivot.transform.rotation = Quaternion.LookRotation(-transform.right, transform.up);
                left.screen.pivot.target.SetLocalPositionY(activeSettings.height / 2);
                left.screen.pivot.transform.SetLocalPositionX(-activeSettings.width / 2);
            }

            if (right)
            {
                right.screen.pivot.transform.rotation = Quaternion.LookRotation(transform.right, transform.up);
                right.screen.pivot.target.SetLocalPositionY(activeSettings.height / 2);
                right.screen.pivot.transform.SetLocalPositionX(activeSettings.width / 2);
            }

            if (floor)
            {
                // The floor faces down, with forward as its up vector, and keeps its pivot at the
                // origin; it is the only view whose invert is set here.
                floor.screen.pivot.transform.rotation = Quaternion.LookRotation(-transform.up, transform.forward);
                floor.screen.transform.Translate(0, 0, 0, Space.World);
                floor.invert = true;
            }

            if (cap)
            {
                // The cap is lifted to the top of the walls at z = depth/2 and tilted about X by
                // 270 + capAngle degrees, 299 for the 29 degree presets. Its target is raised by
                // half of its own screen height.
                cap.screen.pivot.target.SetLocalPositionY(cap.screen.height / 2);

                cap.screen.pivot.transform.SetLocalPositionY(activeSettings.height);
                cap.screen.pivot.transform.SetLocalPositionZ(activeSettings.depth / 2);

                cap.screen.pivot.transform.localRotation = Quaternion.Euler(270 + activeSettings.capAngle, 0, 0);
            }

            // Every slot starts at displayCount, the last output slot, and the count cases below
            // overwrite the slots that apply. A count not listed, such as 6, leaves every view on
            // the last slot.
            int frontPosition = activeSettings.displayCount;
            int leftPosition = activeSettings.displayCount;
            int rightPosition = activeSettings.displayCount;
            int floorPosition = activeSettings.displayCount;
            int capPosition = activeSettings.displayCount;

            // Positions are 1-based output slots. For count 3, only front and floor get their own
            // slots.
            if (count == 1)
            {
                frontPosition = 1;
            }
            else if (count == 2 || count == 3)
            {
                frontPosition = 1;
                floorPosition = 2;
            }
            else if (count == 4)
            {
                leftPosition = 1;
                frontPosition = 2;
                rightPosition = 3;
                floorPosition = 4;
            }
            else if (count == 5)
            {
                leftPosition = 1;
                frontPosition = 2;
                rightPosition = 3;
                floorPosition = 4;
                capPosition = 5;
            }

            //Screen
            if (left)
            {
                var position = leftPosition;
                // The rect is read, edited and written back as a whole.
                var rect = left.rect;
                // Each view gets one equal horizontal slice: x = (slot - 1 + offset) /
                // displayCount. With Standard (displayCount 5, offset 1), Left's slot 1 gives x =
                // 0.2 and width 0.2, so slice 0 stays free for the collaborative screen. Front
                // then lands at 0.4, Right at 0.6 and Bottom at 0.8.
                rect.x = (position - 1 + activeSettings.offset) * (1f / activeSettings.displayCount);
                rect.width = (1f / activeSettings.displayCount);
                rect.height = 1f;
                left.rect = rect;
                // Each view's screen object is hidden once its slice is set; the same steps repeat
                // for the other views below.
                left.screen.Hide();
            }

            if (front)
            {
                var position = frontPosition;
                var rect = front.rect;
                rect.x = (position - 1 + activeSettings.offset) * (1f / activeSettings.displayCount);
                rect.width = (1f / activeSettings.displayCount);
                rect.height = 1f;
                front.rect = rect;
                front.screen.Hide();
            }

            if (right)
            {
                var position = rightPosition;
                var rect = right.rect;
                rect.x = (position - 1 + activeSettings.offset) * (1f / activeSettings.displayCount);
                rect.width = (1f / activeSettings.displayCount);
                rect.height = 1f;
                right.rect = rect;
                right.screen.Hide();
            }

            if (floor)
            {
                var position = floorPosition;
                var rect = floor.rect;
                rect.x = (position - 1 + activeSettings.offset) * (1f / activeSettings.displayCount);
                rect.width = (1f / activeSettings.displayCount);
                rect.height = 1f;
                floor.rect = rect;
                floor.screen.Hide();
            }

            if (cap)
            {
                var position = capPosition;
                var rect = cap.rect;
                rect.x = (position - 1 + activeSettings.offset) * (1f / activeSettings.displayCount);
                rect.width = (1f / activeSettings.displayCount);
                rect.height = 1f;
                cap.rect = rect;
                cap.screen.Hide();
            }
        }

        /// <summary>
        /// Describes the collaborative screen as cell (1, collaborativePosition) of a one-row grid
        /// with displayCount columns; active is false when the position is 0. For NpWBottom this
        /// gives column 5 of 5. It reads activeSettings, so it needs Create to have run.
        /// </summary>
        public void ExtractCollaborativeScreenSettings(out bool active, out int row, out int column, out int rowPosition, out int columnPosition)
        {
            row = 1;
            rowPosition = 1;
            column = activeSettings.displayCount;
            columnPosition = activeSettings.collaborativePosition;
            active = (activeSettings.collaborativePosition != 0);
        }

        /// <summary>
        /// Fournis les information concernant les écran collaboratif.
        /// </summary>
        public static void ExtractCollaborativeScreenSettings(CaveSettings caveSettings, out bool active, out int row, out int column, out int rowPosition, out int columnPosition)
        {
            // Same mapping as the instance overload, but taken from a given settings object, so it
            // works before any MultiFacer has woken.
            row = 1;
            rowPosition = 1;
            column = caveSettings.displayCount;
            columnPosition = caveSettings.collaborativePosition;
            active = (caveSettings.collaborativePosition != 0);
        }

        private StereoRendering CreateView(string name, StereoRendering.Type type, float screenWidth, float screenHeight)
        {
            StereoRendering screen = new GameObject(name).AddComponent<StereoRendering>();
            screen.Initialize(this, name, screenWidth, screenHeight);
            screen.type = type;
            // Only the first view created becomes the main one, and mainCamera returns its camera.
            if (!_mainStereoRendering)
            {
                _mainStereoRendering = screen;
            }
            views.Add(screen);
            return screen;
        }

        /// <summary>
        /// Reads the saved file again rather than activeSettings, so it reports the stored type
        /// even when that was saved after this component woke. It returns true for DMNpWFront and
        /// DMNpWBottom, and for Custom only when displayCount is exactly 6. It returns false when
        /// the file is missing, unreadable or of version 1.
        /// </summary>
        public bool GetCapActive()
        {
            bool result = false;

            MultiFacerType type;
            CaveSettings caveSettings;
            if (LoadType(out type, out caveSettings))
            {
                if (type == MultiFacerType.DMNpWFront || type == MultiFacerType.DMNpWBottom)
                {
                    result = true;
                }
                else if (type == MultiFacerType.Custom)
                {
                    result = caveSettings.displayCount == 6;
                }
            }

            return result;
        }

        public Camera mainCamera
        {
            get
            {
                // Null until Create has made a view.
                Camera result = null;
                if (_mainStereoRendering)
                {
                    result = _mainStereoRendering.camera;
                }
                return result;
            }
        }

        public float farClipPlane
        {
            set
            {
                // Changes only StereoRendering components found inside the cameraRig hierarchy.
                // With Unity's default for this call, components on inactive objects are skipped.
                var multifacerScreens = cameraRig.GetComponentsInChildren<StereoRendering>();
                foreach (var screen in multifacerScreens)
                {
                    screen.camera.farClipPlane = value;
                }
            }
        }

        private void Awake()
        {
            // Prepare fills the rigs and instance is set before Create builds the views. When no
            // valid file exists, the Standard preset is built, not the Default type LoadType
            // reports on failure.
            Prepare();
            _instance = this;
            MultiFacerType type;
            CaveSettings caveSettings;
            if (LoadType(out type, out caveSettings))
            {
                Create(type, caveSettings);
            }
            else
            {
                Create(MultiFacerType.Standard);
            }
        }

        private void Start()
        {
            // Runs after every Awake, so the prefabs object stays active through view creation and
            // is hidden before the first frame.
            prefabs.SetActive(false);
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        public void Fade(float duration, Color color)
        {
            // Only direct children of cameraRig are visited. Each child with a StereoRendering
            // gets a Fade component on its camera's object, added on first use and reused after,
            // and Execute starts it with duration.
            foreach (Transform screen in cameraRig.transform)
            {
                if (screen.TryGetComponent<StereoRendering>(out StereoRendering comp))
                {
                    comp.camera.gameObject.GetComponentOrAdd<Fade>().Execute(duration);
                }
            }
        }

        public void WriteSettings(JSONNode settingsNode, JSONNode appNode)
        {
            // Writes the current state into settingsNode, with one invert flag per view, then
            // stamps appNode. The version check comes after the settings writes. So when appNode
            // carries a newer version, the exception is logged, settingsNode keeps the new values
            // and appNode stays unstamped.
            try
            {
                settingsNode["multifacerVersion"].AsInt = __JSON_SETTINGS_VERSION;
                settingsNode["eyeSeparation"].AsFloat = eyeSeparation;
                settingsNode["stereo"].AsBool = stereo;

                foreach (StereoRendering screen in views)
                {
                    // Keys are the full view names such as Front or Bottom, which ReadSettings
                    // matches back through GetView.
                    settingsNode["views"][screen.name]["invert"].AsBool = screen.invert;
                }

                if (appNode["version"].AsInt > __JSON_SETTINGS_VERSION)
                {
                    throw new JSON.VersionException(__JSON_SETTINGS_VERSION, appNode["version"].AsInt);
                }

                appNode["multifacerVersion"].AsInt = __JSON_SETTINGS_VERSION;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ReadSettings(JSONNode settingsNode, JSONNode appNode)
        {
            try
            {
                // A missing version falls back to the current one. Only versions 1 to
                // __JSON_SETTINGS_VERSION are read, and anything else leaves the state untouched.
                // Values go through the properties, so eye separation is clamped and stereo
                // reaches every view.
                int jsonVersion = settingsNode["multifacerVersion"].GetInt(__JSON_SETTINGS_VERSION);
                if (jsonVersion > 0 && jsonVersion <= __JSON_SETTINGS_VERSION)
                {
                    eyeSeparation = settingsNode["eyeSeparation"].AsFloat;
                    stereo = settingsNode["stereo"].AsBool;

                    foreach (var elem in settingsNode["views"] as JSONClass)
                    {
                        // GetView matches by substring, so a key applies to the first view whose
                        // name contains it; a key with no match is skipped.
                        IStereoRendering screen = GetView(elem.Key);
                        if (screen != null)
                        {
                            screen.invert = elem.Value["invert"].AsBool;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SaveMultiFacerType(MultiFacerType type, float? capAngle=null, float? capHeight = null)
        {
            // Starts from the CaveSettings defaults (capAngle 45, capHeight 0.5) and overrides
            // only the cap values given. For the capped types SaveType stores just those cap
            // values, while for Custom it also writes the default width, height, depth and counts.
            CaveSettings caveSettings = new CaveSettings();
            caveSettings.capAngle = capAngle ?? caveSettings.capAngle;
            caveSettings.capHeight = capHeight ?? caveSettings.capHeight;

            SaveType(type, caveSettings);
        }

        public static void SaveType(MultiFacerType type, ICaveSettings caveSettings = null)
        {
            // Rewrites multifacer.json while keeping any keys already in it: the existing file is
            // parsed and updated in place, and an unreadable file is logged and replaced by a new
            // object. Custom writes the full custom block, the four capped types write only cap
            // values, and other types store just version and type.
            string path = GetDataFilePath();

            JSONNode jsonData = new JSONClass();

            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                try
                {
                    JSONNode jsonNode = JSONNode.Parse(System.IO.File.ReadAllText(path));
                    if (jsonNode != null)
                    {
                        jsonData = jsonNode;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // A file from a newer format is not downgraded: the exception is not caught here, so
            // nothing is written.
            if (jsonData["version"].AsInt > __JSON_VERSION)
            {
                throw new JSON.VersionException(__JSON_VERSION, jsonData["version"].AsInt);
            }

            jsonData["version"].AsInt = __JSON_VERSION;
            // Stored as the enum name, which LoadType turns back into the enum with Enum.Parse.
            jsonData["type"] = type.ToString();

            if (type == MultiFacerType.Custom && caveSettings != null)
            {
                jsonData["custom"]["width"].AsFloat = caveSettings.width;
                jsonData["custom"]["height"].AsFloat = caveSettings.height;
                jsonData["custom"]["depth"].AsFloat = caveSettings.depth;
                jsonData["custom"]["offset"].AsInt = caveSettings.offset;
                jsonData["custom"]["displayCount"].AsInt = caveSettings.displayCount;
                jsonData["custom"]["collaborativePosition"].AsInt = caveSettings.collaborativePosition;
                jsonData["custom"]["capAngle"].AsFloat = caveSettings.capAngle;
                jsonData["custom"]["capHeight"].AsFloat = caveSettings.capHeight;
            }
            else if ((type == MultiFacerType.DMNpWBottom || type == MultiFacerType.DMNpWFront || type == MultiFacerType.CappedCollaborative || type == MultiFacerType.CappedCollaborativeType0) && caveSettings != null)
            {
                jsonData["capCollaborative"]["capAngle"].AsFloat = caveSettings.capAngle;
                jsonData["capCollaborative"]["capHeight"].AsFloat = caveSettings.capHeight;
            }

            System.IO.File.WriteAllText(path, jsonData.ToString(JSONFormat.prettyPrint));

            Debug.LogFormat("Multifacer type saved to File {0}", path);
        }

        public static bool LoadType(out MultiFacerType type, out CaveSettings caveSettings)
        {
            // Fails with type Default and null settings when the file is missing or unparsable,
            // when its version is outside 1 to 4, or when it is version 1, which holds no type. On
            // success caveSettings is the preset for type, with any stored custom or cap values
            // applied by Sync.
            type = MultiFacerType.Default;
            caveSettings = null;

            bool result = false;

            string path = GetDataFilePath();
            if (System.IO.File.Exists(path))
            {
                CaveSettings custom = null;
                JSONNode jsonData = null;
                try
                {
                    jsonData = JSONNode.Parse(System.IO.File.ReadAllText(path));
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (jsonData != null)
                {
                    int version = jsonData["version"].AsInt;
                    if (version > 0 && version <= __JSON_VERSION)
                    {
                        MultiFacerType? savedType = null;
                        if (version >= 2 && version <= 4)
                        {
                            // Enum.Parse throws on a name the enum does not define, and that
                            // exception is not caught here.
                            savedType = (MultiFacerType) System.Enum.Parse(typeof(MultiFacerType), jsonData["type"]);
                            if (savedType == MultiFacerType.Custom)
                            {
                                // Cap values stay at their defaults (45, 0.5) until version 3 adds
                                // them below.
                                custom = new CaveSettings()
                                {
                                    width = jsonData["custom"]["width"].AsFloat,
                                    height = jsonData["custom"]["height"].AsFloat,
                                    depth = jsonData["custom"]["depth"].AsFloat,
                                    offset = jsonData["custom"]["offset"].AsInt,
                                    displayCount = jsonData["custom"]["displayCount"].AsInt,
                                    collaborativePosition = jsonData["custom"]["collaborativePosition"].AsInt
                                };
                            }
                        }
                        if (version >= 3 && version <= 4 && savedType.HasValue)
                        {
                            // custom is always set here for Custom, since the block above made it
                            // for the same type.
                            if (savedType == MultiFacerType.Custom)
                            {
                                custom.capAngle = jsonData["custom"]["capAngle"].AsFloat;
                                custom.capHeight = jsonData["custom"]["capHeight"].AsFloat;
                            }
                        }
                        if (version >= 4 && savedType.HasValue)
                        {
                            if (savedType == MultiFacerType.DMNpWFront ||
                                savedType == MultiFacerType.DMNpWBottom ||
                                savedType == MultiFacerType.CappedCollaborative ||
                                savedType == MultiFacerType.CappedCollaborativeType0)
                            {
                                // Files without the capCollaborative block keep custom null, so
                                // Sync leaves the cap values of the preset or of the property
                                // defaults.
                                if (jsonData.HasChild("capCollaborative"))
                                {
                                    // Only the cap values matter here, because Sync reads nothing
                                    // else from custom for these types.
                                    custom = new CaveSettings()
                                    {
                                        capAngle = jsonData["capCollaborative"]["capAngle"].AsFloat,
                                        capHeight = jsonData["capCollaborative"]["capHeight"].AsFloat,
                                    };
                                }
                            }
                        }

                        if (savedType.HasValue)
                        {
                            type = savedType.Value;
                            // A new object is built rather than returning custom, so the preset
                            // fills every field the type defines.
                            caveSettings = new CaveSettings();
                            caveSettings.Sync(type, custom);
                            result = true;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarningFormat("Load error - File {0} not found", path);
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Holds the room's width, height and depth, the number of output displays, the
        /// collaborative slot (0 for none), a slot offset, and the cap's tilt and height. Any field
        /// Sync leaves untouched keeps its initializer value.
        /// </summary>
        [Serializable]
        public class CaveSettings : ICaveSettings
        {
            public int offset { get; set; } = 0;

            public void Sync(MultiFacerType type, ICaveSettings custom = null)
            {
                // Presets overwrite dimensions and counts. DMNpWFront, DMNpWBottom and the two
                // capped types read only cap values from custom, while Custom copies every field.
                // The capped types call no preset, so their dimensions stay at what the object
                // already holds. Custom with a null custom changes nothing.
                switch (type)
                {
                    case MultiFacerType.Default:
                        SetCave1();
                        break;
                    case MultiFacerType.Standard:
                        SetCave2();
                        break;
                    // Preset numbers do not follow the case order: NpWBottom uses SetCave4 and
                    // DMNpWFront uses SetCave3.
                    case MultiFacerType.NpWBottom:
                        SetCave4();
                        break;
                    case MultiFacerType.DMNpWFront:
                        SetCave3();
                        if (custom != null)
                        {
                            capAngle = custom.capAngle;
                            capHeight = custom.capHeight;
                        }
                        break;
                    case MultiFacerType.DMNpWBottom:
                        SetCave5();
                        if (custom != null)
                        {
                            capAngle = custom.capAngle;
                            capHeight = custom.capHeight;
                        }
                        break;
                    case MultiFacerType.CappedCollaborative:
                    case MultiFacerType.CappedCollaborativeType0:
                        if (custom != null)
                        {
                            capAngle = custom.capAngle;
                            capHeight = custom.capHeight;
                        }
                        break;
                    case MultiFacerType.Custom:
                        if (custom != null)
                        {
                            width = custom.width;
                            height = custom.height;
                            depth = custom.depth;
                            offset = custom.offset;
                            displayCount = custom.displayCount;
                            collaborativePosition = custom.collaborativePosition;
                            capAngle = custom.capAngle;
                            capHeight = custom.capHeight;
                        }
                        break;
                }
            }

            /// <summary>
            /// Four displays, none collaborative, so Create puts left, front, right and floor at x
            /// = 0, 0.25, 0.5 and 0.75.
            /// </summary>
            private void SetCave1()
            {
                width = 2.5f;
                height = 2f;
                depth = 2f;
                offset = 0;
                displayCount = 4;
                collaborativePosition = 0; // pas de collaboratif
            }

            /// <summary>
            /// Five displays with the collaborative screen first; offset 1 moves the four walls one
            /// slice right, into slices 2 to 5.
            /// </summary>
            private void SetCave2()
            {
                width = 2.5f;
                height = 2f;
                depth = 2f;
                offset = 1;
                displayCount = 5;
                collaborativePosition = 1; // écran numéro 1
            }

            /// <summary>
            /// Five displays with the collaborative screen last; offset 0 keeps the four walls in
            /// slices 1 to 4 and leaves x = 0.8 for it.
            /// </summary>
            private void SetCave4()
            {
                width = 2.5f;
                height = 2f;
                depth = 2f;
                offset = 0;
                displayCount = 5;
                collaborativePosition = 5; // écran numéro 5
            }

            /// <summary>
            /// Six displays, collaborative first. count becomes 5, so a cap is built too, and
            /// offset 1 puts left at 1/6 and the cap at 5/6.
            /// </summary>
            private void SetCave3()
            {
                width = 2.5f;
                height = 2.1f;
                depth = 2f;
                offset = 1;
                displayCount = 6;
                collaborativePosition = 1; // écran numéro 1
                capAngle = 29f;
                capHeight = 0.86f;
            }

            /// <summary>
            /// Same room and cap as SetCave3 but collaborative last, so the five walls fill slices
            /// 1 to 5 starting at x = 0.
            /// </summary>
            private void SetCave5()
            {
                width = 2.5f;
                height = 2.1f;
                depth = 2f;
                offset = 0;
                displayCount = 6;
                collaborativePosition = 6; // écran numéro 6
                capAngle = 29f;
                capHeight = 0.86f;
            }

            /// <summary>
            /// These defaults equal the SetCave4 dimensions and counts with offset 0, but with cap
            /// values 45 and 0.5.
            /// </summary>
            public float width { get; set; } = 2.5f;
            public float height { get; set; } = 2f;
            public float depth { get; set; } = 2f;
            public int displayCount { get; set; } = 5;
            public int collaborativePosition { get; set; } = 5;
            public float capAngle { get; set; } = 45f;
            public float capHeight { get; set; } = 0.5f;
        }
    }

}
