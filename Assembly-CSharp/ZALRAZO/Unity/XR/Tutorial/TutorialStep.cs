/*
 * Holds one tutorial step's data: display text, an optional sprite, an asset path and typed
 * arguments. A static loader builds an array of steps from a JSON file in a save folder under the
 * application's executable path. That folder is created on demand. The loader decodes any named
 * image file from the same folder into a sprite. Clone returns a shallow copy.
 */
using System;
using System.Collections.Generic;
using ZALRAZO.Core.Unity.Validator;
using ZALRAZO.Core.Utils.IO;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine;
using ZALRAZO.Core.Unity.Utils;

namespace ZALRAZO.Unity.XR.Tutorial
{
    [Serializable]
    public class TutorialStep
    {
        /// <summary>
        /// Stays -1 until a sequence numbers its steps; TutorialViveInputs assigns each step its
        /// index.
        /// </summary>
        public int ID { get; set; } = -1;

        [SerializeField]
        [Required]
        [TextArea]
        private string _uiText;

        public string uiText { get => _uiText; set => _uiText = value; }

        [SerializeField]
        [Required]
        private Sprite _sprite;

        public Sprite sprite { get => _sprite; set => _sprite = value; }

        [SerializeField]
        [Required]
        private string _assetPath;

        public string assetPath { get => _assetPath; set => _assetPath = value; }
        public List<Argument> arguments { get; set; } = new List<Argument>();

        /// <summary>
        /// Filled only by ReadJSONFile, from the "imageName" key.
        /// </summary>
        public string fileName { get; private set; }

        public const string __SAVE_FOLDER = "ZALRAZO/Tutorials/";

        /// <summary>
        /// Creates the folder when it is missing, so every call may touch the file system.
        /// </summary>
        public static string GetSaveFolder()
        {
            string output = PathEx.Normalize(System.IO.Path.Combine(XREnvironment.appExePath, __SAVE_FOLDER));
            if (!System.IO.Directory.Exists(output))
            {
                System.IO.Directory.CreateDirectory(output);
            }
            return output;
        }

        /// <summary>
        /// Read a ".json" file to helps building a tutorial sequence at runtime.
        /// </summary>
        /// <param name="useBuildFolder">If true, the <see cref="file"/> will be prefixed by ZALRAZO folder.</param>
        public static TutorialStep[] ReadJSONFile(string file, bool useBuildFolder)
        {
            // With useBuildFolder, a relative file name is resolved inside the save folder.
            if (useBuildFolder)
            {
                file = PathEx.Normalize(System.IO.Path.Combine(GetSaveFolder(), file));
            }

            // Stays null when the file does not exist or an exception is thrown before allocation.
            // A later exception is logged, and the array is returned with only the earlier steps
            // filled.
            TutorialStep[] output = null;
            try
            {
                if (System.IO.File.Exists(file))
                {
                    var json = JSONNode.Parse(System.IO.File.ReadAllText(file));
                    var steps = json["steps"].AsArray;
                    output = new TutorialStep[steps.count];
                    for (int i = 0; i < steps.count; i++)
                    {
                        var step = steps[i].AsObject;
                        var outputStep = new TutorialStep();
                        output[i] = outputStep;
                        outputStep._uiText = step["text"];
                        outputStep._assetPath = step["assetPath"];
                        outputStep.fileName = step["imageName"];

                        // The image name is resolved against the save folder, not against the JSON
                        // file's own directory.
                        if (!string.IsNullOrEmpty(outputStep.fileName))
                        {
                            // Starts as a 1x1 texture; LoadImage replaces its size with that of
                            // the decoded image.
                            Texture2D texture = new Texture2D(1, 1, TextureFormat.ARGB32, false);
                            string texturePath = System.IO.Path.Combine(GetSaveFolder(), outputStep.fileName);
                            texture.LoadImage(System.IO.File.ReadAllBytes(texturePath));
                            outputStep._sprite = texture.CreateSprite();
                        }

                        var arguments = step["arguments"].AsArray;
                        outputStep.arguments = new List<Argument>(arguments.count);
                        for (int j = 0; j < arguments.count; j++)
                        {
                            var argument = arguments[j].AsObject;
                            outputStep.arguments.Add(new Argument { value = argument["value"] });
                            // The type is parsed by enum name; when parsing fails, the argument
                            // keeps the enum's default value.
                            Enum.TryParse(argument["type"], out outputStep.arguments[j].type);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogException(e);
            }
            return output;
        }

        /// <summary>
        /// MemberwiseClone is shallow, so the clone shares the same arguments list and sprite with
        /// the original.
        /// </summary>
        public TutorialStep Clone()
        {
            return MemberwiseClone() as TutorialStep;
        }
    }

    public class Argument
    {
        public string value;
        public ArgumentType type;
    }
}
