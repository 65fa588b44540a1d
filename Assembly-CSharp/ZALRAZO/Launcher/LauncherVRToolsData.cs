/*
 * Holds one launcher VR tool (name, path, linked targets) and converts arrays of tools to and from
 * a flat string, with commas between fields and '#' between tools. ToString writes one record and
 * MultipleToolsToSingleString joins the records, while ParseMultiple and Parse reverse both steps.
 */
using System;

namespace ZALRAZO.Launcher
{
    [Serializable]
    public class LauncherVRToolsData : IEquatable<string>
    {
        public string name { get; set; }
        public string path { get; set; }
        public Target linkedTargets { get; set; }

        private string RemoveSpecialChars(string input)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }

            // Removing both separators keeps a record splittable, so name "A#B" and path "x,y" are
            // written as "AB" and "xy".
            return input.Replace("#", string.Empty).Replace(",", string.Empty);
        }

        public override string ToString()
        {
            // The target is written as its numeric byte value. For example, name "Tool", path
            // "C:\t.exe" and target 3 give "Tool,C:\t.exe,3".
            return $"{RemoveSpecialChars(name)},{RemoveSpecialChars(path)},{(byte)linkedTargets}";
        }

        public static LauncherVRToolsData[] ParseMultiple(string input)
        {
            if (!string.IsNullOrEmpty(input))
            {
                var splittedString = input.Split('#', StringSplitOptions.None);
                var tools = new LauncherVRToolsData[splittedString.Length];

                for (int i = 0; i < splittedString.Length; i++)
                {
                    tools[i] = Parse(splittedString[i]);
                }
                return tools;
            }
            return Array.Empty<LauncherVRToolsData>();
        }

        public static LauncherVRToolsData Parse(string input)
        {
            LauncherVRToolsData data = null;
            var splittedString = input.Split(',', StringSplitOptions.None);
            // A record without exactly three fields gives null, and a non-numeric third field
            // leaves linkedTargets at its default.
            if (splittedString.Length == 3)
            {
                data = new LauncherVRToolsData()
                {
                    name = splittedString[0],
                    path = splittedString[1]
                };

                if(int.TryParse(splittedString[2], out var parsedTarget))
                {
                    data.linkedTargets = (Target)parsedTarget;
                }
            }

            return data;
        }

        public static string MultipleToolsToSingleString(LauncherVRToolsData[] data)
        {
            string result = string.Empty;
            // Every tool except the last is followed by '#', so two tools give "a,p,1#b,q,2". An
            // empty array gives an empty string, which ParseMultiple turns back into an empty
            // array.
            for (int i = 0; i < data.Length - 1; i++)
            {
                result = $"{result}{data[i].ToString()}#";
            }

            if(data.Length > 0)
            {
                result = $"{result}{data[data.Length - 1].ToString()}";
            }

            return result;
        }

        public bool Equals(string other)
        {
            return string.Equals(other, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
