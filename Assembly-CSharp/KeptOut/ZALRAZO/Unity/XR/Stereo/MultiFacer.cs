/*
 * Builds a set of StereoRendering views for a room of display walls and gives each wall one
 * vertical column of a shared output. Awake reads a saved layout type from a JSON file through
 * LoadType, or falls back to CaveCollaborative. Create then turns that type into CaveSettings with
 * Sync, spawns one view per wall, places each wall's pivot around this transform and assigns each
 * view a horizontal slice of the viewport. SaveType writes the chosen type and any custom values
 * back to the same file, and MultifacerConfigurator calls it. A single live instance is published
 * through a static field that Awake sets and OnDestroy clears.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using ZALRAZO.Unity.Validator;

namespace ZALRAZO.Unity.XR.Stereo
{
    using JSON = ZALRAZO.Utils.JSON.JSON;
    using JSONNode = ZALRAZO.Utils.JSON.JSONNode;
    using JSONClass = ZALRAZO.Utils.JSON.JSONClass;
    using JSONFormat = ZALRAZO.Utils.JSON.JSONFormat;

    /// <summary>
    /// Multifacer is a component that manages configurations for multiple display surface projections, such as CAVE-based setups. It lets you
    /// configure display proportions, view angles and camera offsets to create a virtual environment based around the physical display setup.
    /// The configuration is managed through a set of StereoRendering components, each handling a view from a different position in the supported
    /// CAVE configuration.
    /// </summary>
    [AddComponentMenu("ZALRAZO/XR/Stereo/MultiFacer")]
    public class MultiFacer : MonoBehaviour
    {
        /// <summary>
        /// Holds the room dimensions and the column layout: displayCount equal-width columns,
        /// shifted right by offset columns, with collaborativePosition naming a 1-based column kept
        /// for a collaborative screen (0 means none).
        /// </summary>
        [Serializable]
        public class CaveSettings
        {
            public float width = 2.5f;
            public float height = 2f;
            public float depth = 2f;
            /// <summary>
            /// Number of columns every wall is pushed to the right in the viewport; Create adds it
            /// to each wall's column index before scaling.
            /// </summary>
            public int offset = 0;
            public int displayCount = 5;
            /// <summary>
            /// Any value above 0 makes Create build one wall fewer than displayCount, because that
            /// column is left to the collaborative screen.
            /// </summary>
            public int collaborativePosition = 5;
            public float capAngle = 45f; // angle of cap from top
            public float capHeight = 0.5f;

            /// <summary>
            /// Overwrites the fields with the preset for type. Presets other than the two cap types
            /// never touch capAngle and capHeight, so those keep whatever the object held, which is
            /// 45 and 0.5 on a fresh instance.
            /// </summary>
            public void Sync(Type type, CaveSettings custom = null)
            {
                switch (type)
                {
                    case Type.CaveBasic:
                        width = 2.5f;
                        height = 2f;
                        depth = 2f;
                        offset = 0;
                        displayCount = 4;
                        this.collaborativePosition = 0;
                        break;

                    case Type.CaveCollaborative:
                        width = 2.5f;
                        height = 2f;
                        depth = 2f;
                        offset = 1;
                        displayCount = 5;
                        this.collaborativePosition = 1;
                        break;

                    case Type.CaveCollaborativeType0:
                        width = 2.5f;
                        height = 2f;
                        depth = 2f;
                        offset = 0;
                        displayCount = 5;
                        this.collaborativePosition = 5;
                        break;

                    // For both cap presets, custom only supplies capAngle and capHeight and its
                    // other fields are ignored; with custom null the cap stays at 29 and 0.86.
                    case Type.CaveCapCollaborative:
                        width = 2.5f;
                        height = 2.1f;
                        depth = 2f;
                        offset = 1;
                        displayCount = 6;
                        this.collaborativePosition = 1;
                        this.capAngle = 29f;
                        this.capHeight = 0.86f;
                        if (custom != null)
                        {
                            this.capAngle = custom.capAngle;
                            this.capHeight = custom.capHeight;
                        }
                        break;

                    case Type.CaveCapCollaborativeType0:
                        width = 2.5f;
                        height = 2.1f;
                        depth = 2f;
                        offset = 0;
                        displayCount = 6;
                        this.collaborativePosition = 6;
                        this.capAngle = 29f;
                        this.capHeight = 0.86f;
                        if (custom != null)
                        {
                            this.capAngle = custom.capAngle;
                            this.capHeight = custom.capHeight;
                        }
                        break;

                    // Copies all eight fields from custom; with custom null the object keeps its
                    // current values, which on a fresh instance are the initializers above.
                    case Type.CaveCustom:
                        if (custom != null)
                        {
                            this.width = custom.width;
                            this.height = custom.height;
                            this.depth = custom.depth;
                            this.offset = custom.offset;
                            this.displayCount = custom.displayCount;
                            this.collaborativePosition = custom.collaborativePosition;
                            this.capAngle = custom.capAngle;
                            this.capHeight = custom.capHeight;
                        }
                        break;

                    // Reached only by a value cast from outside the declared members, and leaves
                    // every field unchanged.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Set by Create to the same object as caveSettings; it stays null until Create runs, so
        /// ExtractCollaborativeScreenSettings must not be called before Awake.
        /// </summary>
        private CaveSettings _activeSettings;

        /// <summary>
        /// Set in Awake and cleared in OnDestroy, so instance is null before the component wakes
        /// and after it is destroyed.
        /// </summary>
        [NonSerialized]
        private static MultiFacer _instance = null;

        public Material material;

        public GameObject projectionScreenRig;
        public GameObject cameraRig;
        public GameObject prefabs;

        /// <summary>
        /// Default and clamp bounds for the interocular distance in meters; the bounds feed both
        /// the inspector Range and the eyeSeparation setter.
        /// </summary>
        public const float DEFAULT_EYE_SEP = 0.064f;
        private const float MIN_EYE_SEP = 0.055f;
        private const float MAX_EYE_SEP = 0.075f;

        /// <summary>
        /// Filled by CreateView in creation order: Front, then Left, Right, Bottom and Cap when the
        /// layout has them.
        /// </summary>
        [HideInInspector]
        public List<StereoRendering> views = new List<StereoRendering>();

        [NonSerialized]
        public CaveSettings caveSettings;

        public CaveSettings activeSettings => _activeSettings;

        public static MultiFacer instance
        {
            get { return _instance; }
        }

        public bool _stereo = true;

        public bool stereo
        {
            get
            {
                return _stereo;
            }

            set
            {
                // Pushes the flag to every view already in views; views created later are not
                // changed by this setter.
                _stereo = value;
                foreach (StereoRendering view in views) view.stereo = _stereo;
            }
        }

        /// <summary>
        /// Returns the first view, in creation order, whose GameObject name contains name, ignoring
        /// case; for example "bot" finds "Bottom". It returns null when nothing matches.
        /// </summary>
        public StereoRendering GetView(string name)
        {
            StereoRendering stereoRendering = null;
            foreach (var v in views)
            {
                if (v.name.ToLower().Contains(name.ToLower()))
                {
                    stereoRendering = v;
                    break;
                }
            }

            return stereoRendering;
        }

        /// <summary> The eyeseparation in the stereo rendering. Specified in meters.</summary>
        [Range(MIN_EYE_SEP, MAX_EYE_SEP)]
        public float _eyeSeparation = DEFAULT_EYE_SEP;

        /// <summary> The eyeseparation in the stereo rendering. Specified in meters.</summary>
        public float eyeSeparation
        {
            get
            {
                return _eyeSeparation;
            }

            // Clamps into the allowed range, for example 0.08 becomes 0.075 and 0.05 becomes
            // 0.055. Writing _eyeSeparation directly skips this clamp.
            set
            {
                if (value < MIN_EYE_SEP)
                    value = MIN_EYE_SEP;
                else if (value > MAX_EYE_SEP)
                    value = MAX_EYE_SEP;
                _eyeSeparation = value;
            }
        }

        /// <summary>
        /// Unity calls Reset in the editor when the component is added or reset, so the rig
        /// references are filled in at once.
        /// </summary>
        void Reset()
        {
            Prepare();
        }

        /// <summary>
        /// Fills in cameraRig and projectionScreenRig only when they are unassigned, by looking for
        /// direct children with those exact names; a missing child leaves the field empty.
        /// </summary>
        void Prepare()
        {
            if (!cameraRig)
            {
                if (transform.Find("CameraRig"))
                {
                    cameraRig = transform.Find("CameraRig").gameObject;
                }
            }

            if (!projectionScreenRig)
            {
                if (transform.Find("ProjectionScreenRig"))
                {
                    projectionScreenRig = transform.Find("ProjectionScreenRig").gameObject;
                }
            }
        }

        /// <summary> Gets the application data path used to store the multifacer data. </summary>
        public static string GetDataFilePath()
        {
            // Creates the directory on every call if it does not exist, so callers can write to
            // the returned path without further checks.
            string dataPath = XREnvironment.applicationData + "/ZALRAZO/XR";
            System.IO.Directory.CreateDirectory(dataPath);
            return dataPath + "/multifacer.json";
        }

        /// <summary>
        /// Format version written by SaveType; LoadType accepts files up to this value, and
        /// SaveType refuses to overwrite a newer one.
        /// </summary>
        private const int JSON_VERSION = 4;

        /// <summary>
        /// Builds the whole rig from a preset. It syncs a fresh CaveSettings, creates the walls the
        /// section count allows, places their pivots, then assigns viewport columns. Each call adds
        /// new views to views and does not remove earlier ones.
        /// </summary>
        private void Create(Type type, CaveSettings custom = null)
        {
            this.caveSettings = new CaveSettings();
            this.caveSettings.Sync(type, custom);

            _activeSettings = this.caveSettings;

            var settings = this.caveSettings;

            StereoRendering viewFront = null;
            StereoRendering viewBack = null;
            StereoRendering viewLeft = null;
            StereoRendering viewRight = null;
            StereoRendering viewDown = null;
            StereoRendering viewUp = null;
            StereoRendering viewCap = null;

            // sections is the number of walls to build. For example, CaveCollaborative has 5
            // displays with collaborativePosition 1, which gives 4 walls.
            int sections = settings.displayCount;

            if (settings.collaborativePosition > 0) {
                sections -= 1;
            }

            // Front is always created and is created first, so CreateView makes it the main
            // rendering whose camera mainCamera returns.
            viewFront = CreateView("Front", StereoRendering.Type.Front, settings.width, settings.height);

            // Walls appear in this order as sections grows: 1 builds Front only, 2 or 3 add
            // Bottom, 4 add Left and Right, and 5 adds Cap.
            if (sections >= 4) {
                viewLeft = CreateView("Left", StereoRendering.Type.Left, settings.depth, settings.height);
                viewRight = CreateView("Right", StereoRendering.Type.Right, settings.depth, settings.height);
            }
            if (sections >= 2)
            {
                viewDown = CreateView("Bottom", StereoRendering.Type.Bottom, settings.width, settings.depth);
            }
            if (sections >= 5) 
            {
                viewCap = CreateView("Cap", StereoRendering.Type.Cap, settings.width, settings.capHeight);
            }

            if (viewFront)
            {
                // Front faces this transform's forward, sits depth/2 ahead of the pivot origin,
                // and its target is raised to mid-height.
                viewFront.screen.pivot.transform.rotation = Quaternion.LookRotation(this.transform.forward, this.transform.up);
                viewFront.screen.pivot.target.SetLocalPositionY(settings.height / 2f);
                viewFront.screen.pivot.transform.SetLocalPositionZ(settings.depth / 2f);
            }
            if (viewBack)
            {
                viewBack.screen.pivot.transform.rotation = Quaternion.LookRotation(-this.transform.forward, this.transform.up);
            }
            if (viewLeft)
            {
                // Left and Right face sideways at plus or minus width/2 along x, with the target
                // at mid-height like Front.
                viewLeft.screen.pivot.transform.rotation = Quaternion.LookRotation(-this.transform.right, this.transform.up);
                viewLeft.screen.pivot.target.SetLocalPositionY(settings.height / 2f);
                viewLeft.screen.pivot.transform.SetLocalPositionX(-settings.width / 2f);
            }
            if (viewRight)
            {
                viewRight.screen.pivot.transform.rotation = Quaternion.LookRotation(this.transform.right, this.transform.up);
                viewRight.screen.pivot.target.SetLocalPositionY(settings.height / 2f);
                viewRight.screen.pivot.transform.SetLocalPositionX(settings.width / 2f);
            }
            if (viewDown)
            {
                // Bottom looks down with forward as its up vector and is marked invert.
                viewDown.screen.pivot.transform.rotation = Quaternion.LookRotation(-this.transform.up, this.transform.forward);

                viewDown.screen.transform.Translate(0, 0, 0, Space.Self);
                viewDown.invert = true;
            }
            if (viewUp)
            {
                viewUp.screen.pivot.transform.rotation = Quaternion.LookRotation(this.transform.up, this.transform.forward);
            }
            if (viewCap)
            {
                // Cap's pivot sits on top of the front edge (height up, depth/2 forward) and its
                // target is lifted by half the cap's own screen height.
                viewCap.screen.pivot.target.SetLocalPositionY(viewCap.screen.height / 2f);
                viewCap.screen.pivot.transform.SetLocalPositionY(settings.height);
                viewCap.screen.pivot.transform.SetLocalPositionZ(settings.depth / 2f);
                // Rotation about x is 270 plus capAngle degrees; with the cap preset's 29 that
                // gives 299.
                viewCap.screen.pivot.transform.localRotation = Quaternion.Euler(270f + settings.capAngle, 0, 0);
            }


            int index = 0;

            // Every column index defaults to displayCount; the branches below replace the defaults
            // for the walls that each section count builds.
            int left = settings.displayCount;
            int down = settings.displayCount;
            int right = settings.displayCount;
            int front = settings.displayCount;
            int cap = settings.displayCount;

            if (sections == 1)
            {
                front = 1;
            }
            else if (sections == 2 || sections == 3)
            {
                front = 1;
                down = 2;
            }
            else if (sections == 4)
            {
                left = 1;
                front = 2;
                right = 3;
                down = 4;
            }
            else if (sections == 5)
            {
                left = 1;
                front = 2;
                right = 3;
                down = 4;
                cap = 5;
            }

            if (viewLeft)
            {
                index = left;
                Rect rect = viewLeft.rect;
                // Each view's x is (index - 1 + offset) / displayCount and its width is 1 /
                // displayCount. For CaveCollaborative (5 displays, offset 1) this gives Left 0.2,
                // Front 0.4, Right 0.6 and Bottom 0.8, leaving column 1 free for
                // collaborativePosition 1. For CaveCollaborativeType0 (offset 0) it gives 0, 0.2,
                // 0.4 and 0.6, leaving column 5 free.
                rect.x = (((index) - 1) + settings.offset) * (1 / (float)settings.displayCount);
                rect.width = 1 / (float)settings.displayCount;
                rect.height = 1;
                viewLeft.rect = rect;
                // The screen object is hidden once the view is laid out; only the camera's
                // viewport slice depends on rect.
                viewLeft.screen.Hide();
            }

            if (viewFront)
            {
                index = front;
                Rect rect = viewFront.rect;
                rect.x = (((index) - 1) + settings.offset) * (1 / (float)settings.displayCount);
                rect.width = 1 / (float)settings.displayCount;
                rect.height = 1;
                viewFront.rect = rect;
                viewFront.screen.Hide();
            }

            if (viewRight)
            {
                index = right;
                Rect rect = viewRight.rect;
                rect.x = (((index) - 1) + settings.offset) * (1 / (float)settings.displayCount);
                rect.width = 1 / (float)settings.displayCount;
                rect.height = 1;
                viewRight.rect = rect;
                viewRight.screen.Hide();
            }

            if (viewDown)
            {
                index = down;
                Rect rect = viewDown.rect;
                rect.x = (((index) - 1) + settings.offset) * (1 / (float)settings.displayCount);
                rect.width = 1 / (float)settings.displayCount;
                rect.height = 1;
                viewDown.rect = rect;
                viewDown.screen.Hide();
            }

            if (viewCap)
            {
                index = cap;
                Rect rect = viewCap.rect;
                // For the cap presets (6 displays, 5 walls) Cap takes column 5; with offset 1 its
                // x is 5/6 and with offset 0 it is 4/6.
                rect.x = (((index) - 1) + settings.offset) * (1 / (float)settings.displayCount);
                rect.width = 1 / (float)settings.displayCount;
                rect.height = 1;
                viewCap.rect = rect;
                viewCap.screen.Hide();
            }

        }

        /// <summary>
        /// Describes the collaborative screen as one row of displayCount columns with the screen in
        /// column collaborativePosition; active is false when that position is 0.
        /// </summary>
        public void ExtractCollaborativeScreenSettings(out bool active, out int row, out int column, out int rowPosition, out int columnPosition)
        {
            row = 1; rowPosition = 1;
            column = this._activeSettings.displayCount;
            columnPosition = this._activeSettings.collaborativePosition;

            active = this._activeSettings.collaborativePosition != 0;
        }

        /// <summary>
        /// Same result as the instance overload but computed from the given settings, so it works
        /// before any MultiFacer has run Create.
        /// </summary>
        public static void ExtractCollaborativeScreenSettings(CaveSettings caveSettings, out bool active, out int row, out int column, out int rowPosition, out int columnPosition)
        {
            row = 1; rowPosition = 1;
            column = caveSettings.displayCount;
            columnPosition = caveSettings.collaborativePosition;

            active = caveSettings.collaborativePosition != 0;
        }
        
        /// <summary>
        /// Creates a new GameObject holding a StereoRendering, initializes it against this
        /// component with the given screen size, tags its wall type and appends it to views.
        /// </summary>
        private StereoRendering CreateView(string name, StereoRendering.Type type, float screenWidth, float screenHeight) {
            StereoRendering stereoRendering =
                    new GameObject(name).AddComponent<StereoRendering>();
            stereoRendering.Initialize(this, name, screenWidth, screenHeight);
            stereoRendering.type = type;

            // Only the first view created becomes main; later calls keep it.
            if (!_mainStereoRendering) _mainStereoRendering = stereoRendering;

            views.Add(stereoRendering);

            return stereoRendering;
        }

        // Return 'main' camera (first STereoRendering)
        public Camera mainCamera
        {
            // Returns null when no view has been created yet.
            get
            {
                Camera camera = null;
                if (_mainStereoRendering)
                {
                    camera = _mainStereoRendering.camera;
                }
                return camera;
            }
        }

        private StereoRendering _mainStereoRendering;

        /// <summary>
        /// Prepare runs before Create so the rig references are available while the views are
        /// initialized.
        /// </summary>
        void Awake()
        {
            Prepare();

            _instance = this;

            Type type;
            CaveSettings caveSettings;
            // LoadType has already synced the returned settings, and Create syncs a fresh copy
            // from it. That copy takes all fields for CaveCustom and only the cap fields for the
            // cap presets.
            if (LoadType(out type, out caveSettings)) {
                Create(type, caveSettings);
            } else {
                Create(Type.CaveCollaborative);
            }
        }
        void Start()
        {
            // prefabs must be assigned in the inspector before Start runs.
            prefabs.SetActive(false);
        }

        void OnDestroy()
        {
            _instance = null;
        }

        /*
         Saves the type specified as the default
        */
        public static void SaveType(Type type, CaveSettings caveSettings = null)
        {
            // Saves type as the default for later launches. It starts from the existing file so
            // keys it does not write are kept, then sets version, type and the fields that type
            // needs.
            var path = GetDataFilePath();
            JSONNode root = new JSONClass();
            // If the file cannot be read or parsed, the exception is logged and saving carries on
            // from an empty object.
            if (!string.IsNullOrEmpty(path) && System.IO.File.Exists(path))
            {
                try
                {
                    var contents = System.IO.File.ReadAllText(path);
                    var node = JSONNode.Parse(contents);
                    if (node != null)
                    {
                        root = node;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }

            // A file written with a newer format version makes this throw before anything is
            // written, so that file is left untouched.
            if (root["version"].AsInt > JSON_VERSION) {
                throw new JSON.VersionException(JSON_VERSION, root["version"].AsInt);
            }

            root["version"].AsInt = JSON_VERSION;

            // The type is stored by its enum member name, which LoadType parses back with
            // Enum.Parse.
            root["type"] = type.ToString();

            // Cap fields are written only for the two cap presets and only when settings are
            // given; otherwise any earlier capCollaborative values stay in the file.
            if (type == Type.CaveCapCollaborative || type == Type.CaveCapCollaborativeType0)
            {
                if (caveSettings != null)
                {
                    root["capCollaborative"]["capAngle"].AsFloat = caveSettings.capAngle;
                    root["capCollaborative"]["capHeight"].AsFloat = caveSettings.capHeight;
                }
            }

            // All eight custom fields are written for CaveCustom, and LoadType reads them back for
            // format 2 and later.
            if (type == Type.CaveCustom && caveSettings != null)
            {
                root["custom"]["width"].AsFloat = caveSettings.width;
                root["custom"]["height"].AsFloat = caveSettings.height;
                root["custom"]["depth"].AsFloat = caveSettings.depth;
                root["custom"]["offset"].AsInt = caveSettings.offset;
                root["custom"]["displayCount"].AsInt = caveSettings.displayCount;
                root["custom"]["collaborativePosition"].AsInt = caveSettings.collaborativePosition;
                root["custom"]["capAngle"].AsFloat = caveSettings.capAngle;
                root["custom"]["capHeight"].AsFloat = caveSettings.capHeight;
            }

            System.IO.File.WriteAllText(path, root.ToString(JSONFormat.PrettyPrint));

            Debug.LogFormat("Multifacer type saved to File {0}", path);
        }

        /*
         Loads settings if available or provides default settings.

         Returns true if settings were loaded from the file.
         */
        public static bool LoadType(out Type type, out CaveSettings caveSettings)
        {
            // Returns true only when a type name was read from a file whose version is 2 to 4. A
            // missing file, a parse failure, version 1 or a version above 4 all leave CaveBasic
            // with null settings and return false.
            type = Type.CaveBasic;
            caveSettings = null;
            bool custom = false;

            var path = GetDataFilePath();
            if (System.IO.File.Exists(path))
            {
                // version 2: stores all parameters
                //
                // version 3: stores all parameters + cap
                //
                // version 4: stores collaborative cap settings
                //

                CaveSettings customSettings = null;
                JSONNode root = null;
                try
                {
                    var contents = System.IO.File.ReadAllText(path);
                    root = JSONNode.Parse(contents);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                if (root != null)
                {
                    int version = root["version"].AsInt;


                    // A missing or non-numeric version reads as 0 here and is rejected.
                    if (version > 0 && version <= JSON_VERSION)
                    {
                        Type? storedType = null;

                        if (version >= 2 && version <= JSON_VERSION)
                        {
                            // Enum.Parse throws for a name that is not a member of Type, and that
                            // call sits outside the try block.
                            storedType = (Type)System.Enum.Parse(typeof(Type), root["type"]);

                            if (storedType == Type.CaveCustom)
                            {
                                // With a format 2 file, capAngle and capHeight are not read, so
                                // the custom settings keep 45 and 0.5.
                                customSettings = new CaveSettings()
                                {
                                    width = root["custom"]["width"].AsFloat,
                                    height = root["custom"]["height"].AsFloat,
                                    depth = root["custom"]["depth"].AsFloat,
                                    offset = root["custom"]["offset"].AsInt,
                                    displayCount = root["custom"]["displayCount"].AsInt,
                                    collaborativePosition = root["custom"]["collaborativePosition"].AsInt
                                };
                            }
                        }

                        if (version >= 3 && version <= JSON_VERSION)
                        {
                            if (storedType.HasValue)
                            {
                                if (storedType.Value == Type.CaveCustom)
                                {
                                    customSettings.capAngle = root["custom"]["capAngle"].AsFloat;
                                    customSettings.capHeight = root["custom"]["capHeight"].AsFloat;
                                }
                            }
                        }

                        if (version >= 4 && version <= JSON_VERSION)
                        {
                            if (storedType.HasValue)
                            {
                                // For the cap presets, a capCollaborative section supplies only
                                // the two cap values. Without that section customSettings stays
                                // null and Sync uses 29 and 0.86.
                                if (storedType == Type.CaveCapCollaborative || storedType == Type.CaveCapCollaborativeType0)
                                {
                                    if (root.HasChild("capCollaborative"))
                                    {
                                        customSettings = new CaveSettings()
                                        {
                                            capAngle = root["capCollaborative"]["capAngle"].AsFloat,
                                            capHeight = root["capCollaborative"]["capHeight"].AsFloat,
                                        };
                                    }
                                }
                            }
                        }

                        // The returned settings are already synced for the stored type, so callers
                        // receive complete values rather than the partial object read from the
                        // file.
                        if (storedType.HasValue)
                        {
                            type = storedType.Value;
                            caveSettings = new CaveSettings();
                            caveSettings.Sync(type, customSettings);

                            custom = true;
                        }
                    }

                }
            }
            else
            {
                // Only a missing file is logged here as a warning; a parse failure was already
                // logged above.
                Debug.LogWarningFormat("Load error - File {0} not found", path);
                custom = false;
            }

            return custom;

        }

        /// <summary>
        /// The member names are written to the settings file as strings, so renaming a member stops
        /// older files from loading.
        /// </summary>
        public enum Type
        {
            CaveBasic,
            CaveCollaborative,
            CaveCollaborativeType0,
            CaveCapCollaborative,
            CaveCapCollaborativeType0,
            CaveCustom // Json
        }

    }
}
