/*
 * Describes one launchable application as a manifest and moves it between a Unity component and a
 * versioned JSON file. The component holds a serializable Data object whose fields are edited in
 * the inspector or filled by Load. asJSON turns those fields back into the JSON layout, and Save
 * writes it to the given path or to the last path Load was called with. CreateFile writes a
 * default manifest under XREnvironment.manifestPath and reads only authorCompany, type and
 * userType from the instance. Load accepts versions up to 5 and fills fields added in later
 * versions with defaults for older files. Failures are logged through Debug and reported as a
 * false return rather than thrown.
 */
using System;
using System.Text;
using ZALRAZO.Core.Utils.JSON;
using UnityEngine.Serialization;
using System.Runtime.InteropServices.ComTypes;
using ZALRAZO.Core.Unity;
using ZALRAZO.Core.Utils.Log;
using ZALRAZO.Unity.XR;

using ZALRAZO.Unity;
using ZALRAZO.Core.Unity.Extensions;
using ZALRAZO.Core.Utils;
using ZALRAZO.Core.Utils.Network;

using UnityEngine;
using Debug = UnityEngine.Debug;
using ILogger = ZALRAZO.Core.Utils.Log.ILogger;

namespace ZALRAZO.Unity.XR
{
    [AddComponentMenu("ZALRAZO/XR/Manifest")]
    public class Manifest : MonoBehaviour
    {
        /// <summary>
        /// Plain serializable state of one manifest; the file methods CreateFile, Save and Load all
        /// live here, and the component only holds an instance.
        /// </summary>
        [System.Serializable]
        public class Data
        {
              /// <summary>
              /// Stored in JSON by member name: type.ToString() on write and Enum.Parse on read.
              /// Renaming a member therefore makes files using the old name fail to parse. Unity's
              /// own serialization of the type field stores the numeric value, so reordering
              /// members changes what existing scenes hold.
              /// </summary>
              public enum Type
              {
                  Application,
                  Tool,
                  Hidden,
                  Resource,
                  Video,
                  Content,
                  Switch,
                  Web,
                  Software,
                  InShow,
                  IBL,
              }

              /// <summary>
              /// Set by Load before it checks that the file exists, so it holds the last path asked
              /// for even when loading failed; Save falls back to it when called with null.
              /// </summary>
              [HideInInspector]
              /// <summary>
              /// Contain the last file that was loaded
              /// </summary>
              public string manifestFile = null;
              
              /// <summary>
              /// The JSON version read from the manifest file
              /// </summary>
              public int manifestVersion { get; private set; } = 5;
              
              /// <summary>
              /// Filled only by Load from the file; asJSON ignores it and stamps the current local
              /// date and time, so saving always refreshes both date and time.
              /// </summary>
              [ReadOnly]
              public string date;
              
              [ReadOnly]
              public string time;
              
              public string authorCompany = "ZALRAZO";
              public string applicationName = "My application";
              [TextArea(2,6)] 
              public string applicationDescription = "My short description here. Rich text is possible";
              public string applicationVersion = "0.0.0";
              /// <summary>
              /// productName and ToString derive from this value, so it must not be null when
              /// either is used.
              /// </summary>
              public string applicationPath = "APPRUNTIMV1.exe";
              public string applicationParams = string.Empty;
              public string applicationWebsite = ZALRAZOPaths.zalrazoWebsite; 
              public Type type = Type.Application;
              public string mainWindowName = string.Empty;
              /// <summary>
              /// Load reads this for every accepted file version, not only for the newer ones.
              /// </summary>
              public int userType = 0;
              public int windowX = -1;
              public int windowY = -1;
              public int windowWidth = 0;
              public int windowHeight = 0;
              public string executeBefore;
              public string executeAfter;
              [Tooltip("The launcher will wait for the application to terminate")]
              public bool wait = true;
              public string imagePath = "manifest.png";
              public string outPath;
              public string guid;
              /// <summary>
              /// asJSON writes this as plain text; Load decodes it from Base64 only for version 4
              /// files and reads it as plain text for version 5.
              /// </summary>
              public string applicationID = string.Empty;
              /// <summary>
              /// Filled by Load only from version 4 and 5 files; older files leave it as an empty
              /// array.
              /// </summary>
              public URLData[] downloadURLs;

              /// <summary>
              /// The version stamped by asJSON and CreateEmptyJSON, and the highest version Load
              /// accepts; files with a larger number are rejected with an error.
              /// </summary>
              private const int __JSON_VERSION = 5;

              /// <summary>
              /// Returns the JSON representation of the manifest
              /// </summary>
              public JSONNode asJSON
              {
                  get
                  {
                      // Each read builds a fresh tree from the current field values. The keys
                      // mirror the ones Load reads, so a saved file loads back as version 5.
                      var fields = new JSONClass();
                      fields["version"].AsInt = __JSON_VERSION;
                      // Uses the current local time rather than the loaded date and time fields.
                      fields["date"] = DateTime.Now.ToString("yyyy/MM/dd");
                      fields["time"] = DateTime.Now.ToString("HH:mm");

                      // author
                      fields["author"]["company"] = authorCompany;

                      // manifest
                      fields["manifest"]["type"] = type.ToString();
                      fields["manifest"]["application"]["name"] = applicationName;
                      fields["manifest"]["application"]["description"] = applicationDescription;
                      fields["manifest"]["application"]["version"] = applicationVersion;
                      fields["manifest"]["application"]["path"] = applicationPath;
                      fields["manifest"]["application"]["params"] = applicationParams;
                      fields["manifest"]["application"]["id"] = applicationID;
                      fields["manifest"]["application"]["website"] = applicationWebsite;
                      fields["manifest"]["application"]["userType"].AsInt = userType;
                      fields["manifest"]["window"]["name"] = mainWindowName;
                      fields["manifest"]["window"]["x"].AsInt = windowX;
                      fields["manifest"]["window"]["y"].AsInt = windowY;
                      fields["manifest"]["window"]["width"].AsInt = windowWidth;
                      fields["manifest"]["window"]["height"].AsInt = windowHeight;
                      fields["manifest"]["execute"]["before"] = executeBefore;
                      fields["manifest"]["execute"]["after"] = executeAfter;
                      fields["manifest"]["image"] = imagePath;
                      fields["manifest"]["wait"].AsBool = wait;

                      // A null downloadURLs, as on a fresh Data until Load or the inspector fills
                      // the array, is written as an empty array.
                      var cachedNode = fields["manifest"]["downloadURLs"].AsArray;
                      for (int i = 0; downloadURLs != null && i < downloadURLs.Length; i++)
                      {
                          // Each entry Base64-encodes its URL after ConvertToRemoteURL, so the
                          // stored text differs from the downloadURL string.
                          cachedNode[i] = downloadURLs[i].asJSON;
                      }

                      return fields;
                  }
              }

              public string productName
              {
                  get
                  {
                      // Upper-cases the path, then drops folders and extension: "Tools/MyApp.exe"
                      // gives "MYAPP".
                      return System.IO.Path.GetFileNameWithoutExtension(applicationPath.ToUpper());
                  }
              }

              /// <summary>
              /// Create an empty JSON manifest file using the passed application name
              /// </summary>
              /// <param name="applicationName"></param>
              /// <returns></returns>
              public JSONNode CreateEmptyJSON(string applicationName)
              {
                  // Unlike asJSON, only authorCompany, type and userType come from this instance.
                  // The rest are fixed defaults plus the passed name, so for "Demo" the path is
                  // "Demo.exe" and the image is "Demo.png".
                  var file = new JSONClass();
                  file["version"].AsInt = __JSON_VERSION;
                  file["date"] = DateTime.Now.ToString("yyyy/MM/dd");
                  file["time"] = DateTime.Now.ToString("HH:mm");
                  
                  // author
                  file["author"]["company"] = authorCompany;
                  
                  // manifest
                  file["manifest"]["type"] = type.ToString();
                  file["manifest"]["application"]["name"] = "My application";
                  file["manifest"]["application"]["description"] = "My short description here. Rich text is possible";
                  file["manifest"]["application"]["version"] = "0.0.0";
                  file["manifest"]["application"]["path"] = applicationName + ".exe";
                  file["manifest"]["application"]["params"] = string.Empty;
                  file["manifest"]["application"]["id"] = string.Empty;
                  file["manifest"]["application"]["website"] = string.Empty;
                  file["manifest"]["application"]["userType"].AsInt = userType;
                  file["manifest"]["window"]["name"] = string.Empty;
                  file["manifest"]["window"]["x"].AsInt = -1;
                  file["manifest"]["window"]["y"].AsInt = -1;
                  file["manifest"]["window"]["width"].AsInt = 0;
                  file["manifest"]["window"]["height"].AsInt = 0;
                  file["manifest"]["execute"]["before"] = string.Empty;
                  file["manifest"]["execute"]["after"] = string.Empty;
                  file["manifest"]["image"] = applicationName + ".png";
                  file["manifest"]["wait"].AsBool = true;
                  
                  // Touches downloadURLs the same way asJSON does when its array is null.
                  var cachedNode = file["manifest"]["downloadURLs"].AsArray;

                  return file;
              }

              /// <summary>
              /// Create an empty manifest file
              /// </summary>
              /// <param name="fileName"></param>
              /// <returns></returns>
              public bool CreateFile(string fileName = null)
              {
                  // Stays false unless a new file was written; an empty name, an existing file or
                  // an exception each leave it false and log an error.
                  bool retValue = false;
                  try
                  {
                      if (!string.IsNullOrEmpty(fileName))
                      {
                          // The cleaned name is used both for the file name and, through
                          // CreateEmptyJSON, for the path and image entries, so they match the
                          // file.
                          fileName = fileName.RemoveSpecialCharacters();
                          
                          var outPath = System.IO.Path.Combine(XREnvironment.manifestPath, fileName + ".json");
                          // Never overwrites: an existing manifest with the same cleaned name is
                          // kept and reported.
                          if (!System.IO.File.Exists(outPath))
                          {
                              // Creates the manifest folder on first use; CreateDirectory does
                              // nothing when the folder already exists.
                              System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(outPath));
                              System.IO.File.WriteAllText(outPath, CreateEmptyJSON(fileName).ToString(JSONFormat.prettyPrint));
                              retValue = true;
                          }
                          else
                          {
                              Debug.LogError("File already exists");
                          }
                      }
                      else
                      {
                          Debug.LogError("File name null or empty");
                      }
                  }
                  catch (Exception e)
                  {
                      Debug.LogException(e);
                  }
                  
                  return retValue;
              }

              /// <summary>
              /// Save the JSON manifest to the specified file
              /// </summary>
              /// <param name="file">The file to save to</param>
              /// <returns></returns>
              public bool Save(string file = null)
              {
                  var retValue = false;
                  try
                  {
                      // Only a null argument falls back to manifestFile; an empty string is not
                      // replaced, so the method returns false without writing.
                      if (file == null)
                      {
                          file = manifestFile;
                      }
                      
                      if (!string.IsNullOrEmpty(file))
                      {
                          System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(file));
                          // Writes asJSON, so the file gets version 5 and the current time
                          // whatever version was loaded.
                          System.IO.File.WriteAllText(file, asJSON.ToString(JSONFormat.prettyPrint));
                          retValue = true;
                      }

                  }
                  catch (Exception e)
                  {
                      Debug.LogException(e);
                  }
                    
                  return retValue;
              }

              /// <summary>
              /// Load a JSON manifest file
              /// </summary>
              /// <param name="file">Path to the json manifest file</param>
              /// <returns>TRUE if the manifest was correctly read</returns>
              public bool Load(string file)
              {
                  // Becomes true only when the version is 1 to 5 and the application name is
                  // non-empty. The version-dependent steps further down still change fields on
                  // files that return false.
                  bool retValue = false;

                  try
                  {
                      // Stored before the existence check, so a failed Load still redirects a
                      // later Save(null) to this path.
                      manifestFile = file;
                      if (System.IO.File.Exists(file))
                      {
                          var jsonData = JSONNode.Parse(System.IO.File.ReadAllText(file));
                          if (jsonData != null)
                          {
                              // A missing version falls back to 0. That skips the name block
                              // below, but the version-dependent reads after it still run.
                              manifestVersion = jsonData["version"].GetInt(0);
                              if (manifestVersion <= __JSON_VERSION)
                              {
                                  if (manifestVersion > 0)
                                  {
                                      date = jsonData["date"];
                                      time = jsonData["time"];
                                      applicationName = jsonData["manifest"]["application"]["name"];

                                      if (!string.IsNullOrEmpty(applicationName))
                                      {   
                                          retValue = true;
                                          
                                          // author
                                          authorCompany = jsonData["author"]["company"];

                                          // manifest
                                          applicationPath = jsonData["manifest"]["application"]["path"];
                                          applicationParams = jsonData["manifest"]["application"]["params"];
                                          mainWindowName = jsonData["manifest"]["window"]["name"];
                                          windowX = jsonData["manifest"]["window"]["x"].AsInt;
                                          windowY = jsonData["manifest"]["window"]["y"].AsInt;
                                          windowWidth = jsonData["manifest"]["window"]["width"].AsInt;
                                          windowHeight = jsonData["manifest"]["window"]["height"].AsInt;
                                          executeBefore = jsonData["manifest"]["execute"]["before"];
                                          executeAfter = jsonData["manifest"]["execute"]["after"];
                                          imagePath = jsonData["manifest"]["image"];
                                          wait = jsonData["manifest"]["wait"].AsBool;
                                      }
                                      else
                                      {
                                          // An empty name sets the version to -1, so the steps
                                          // after this block take the oldest paths. For example,
                                          // type becomes Application, the description becomes the
                                          // fixed fallback, the ID becomes empty, the version
                                          // becomes 0.0.0 and there are no download URLs.
                                          manifestVersion = -1;
                                      }
                                  }

                                  // Version 1 files have no type and are treated as Application.
                                  // From version 2, the stored name must match a member of Type,
                                  // or Enum.Parse throws and the catch below logs it.
                                  type = manifestVersion >= 2 ? (Data.Type)Enum.Parse(typeof(Data.Type), jsonData["manifest"]["type"]) : Data.Type.Application;
                                  // Description exists from version 3, and older files get the
                                  // fixed fallback text. A carriage return followed by a space is
                                  // collapsed to a single space.
                                  applicationDescription = manifestVersion >= 3 ? jsonData["manifest"]["application"]["description"].value.Replace("\r ", " ") : "Pas de description.";

                                  userType = jsonData["manifest"]["application"]["userType"].GetInt(-1);

                                  if (manifestVersion >= 4)
                                  {
                                      applicationWebsite = jsonData["manifest"]["application"]["website"];
                                      if (string.IsNullOrEmpty(applicationWebsite))
                                      {
                                          applicationWebsite = string.Empty;
                                      }
                                      
                                      // Version 4 stored the ID in Base64, and version 5 stores it
                                      // as plain text, which is also what asJSON writes. An empty
                                      // or missing ID stays empty.
                                      applicationID = !string.IsNullOrEmpty(jsonData["manifest"]["application"]["id"]) ?
                                          manifestVersion > 4 ? jsonData["manifest"]["application"]["id"] : 
                                            Encoding.UTF8.GetString(Convert.FromBase64String(jsonData["manifest"]["application"]["id"]))
                                          : string.Empty;
                                  
                                      applicationVersion = jsonData["manifest"]["application"]["version"];
                                      if (string.IsNullOrEmpty(applicationVersion))
                                      {
                                          applicationVersion = "0.0.0";
                                      }

                                      // The array is rebuilt from scratch, so entries from an
                                      // earlier Load are dropped.
                                      var nodes = jsonData["manifest"]["downloadURLs"].AsArray;
                                      downloadURLs = new URLData[nodes.count];
                                      for (int i = 0; i < nodes.count; i++)
                                      {
                                          downloadURLs[i] = URLData.FromJSON(nodes[i].AsObject);
                                      }
                                  }
                                  else
                                  {
                                      // Files older than version 4 reset these fields instead of
                                      // keeping values from an earlier Load.
                                      applicationID = string.Empty;
                                      applicationVersion = "0.0.0";
                                      downloadURLs = Array.Empty<URLData>();
                                  }

                              }
                              else
                              {
                                  // For a version above 5, nothing past the version field is
                                  // applied and the result stays false.
                                  Debug.LogError("Wrong manifest json version");
                              }
                          }
                      }
                      else
                      {
                          Debug.LogErrorFormat("Cannot find the file {0}", file);
                      }
                  }
                  catch (Exception e)
                  {
                      Debug.LogException(e);
                  }

                  return retValue;
              }
          
          /// <summary>
          /// Keeps reference equality from object, so two Data instances with identical fields are
          /// not equal.
          /// </summary>
          public override bool Equals(object obj)
          {
              return base.Equals(obj);
          }
          
          public override int GetHashCode()
          {
              return base.GetHashCode();
          }

          public override string ToString()
          {
              // With the default fields this gives "My application => APPRUNTIMV1".
              return $"{applicationName} => {productName}";
          }
      }

      /// <summary>
      /// One download location for a given user type. In JSON, userType is stored as a number and
      /// the URL as Base64 of its UTF-8 bytes.
      /// </summary>
      [System.Serializable]
      public class URLData
      {
          public XRUser userType;
          public string downloadURL;

          internal JSONNode asJSON
          {
              get
              {
                  var fields = new JSONClass();
                  fields["userType"].AsInt = (int)userType;
                  // The URL passes through ConvertToRemoteURL before encoding, so FromJSON returns
                  // the converted form, not necessarily the original downloadURL.
                  fields["url"] = System.Convert.ToBase64String(Encoding.UTF8.GetBytes(downloadURL.ConvertToRemoteURL()));
                  return fields;
              }
          }

          internal static URLData FromJSON(JSONNode urlNode)
          {
              // userType is cast from the stored number without a range check, so numbers outside
              // XRUser pass through as unnamed enum values.
              var retValue =new URLData
              {
                  userType = (XRUser) urlNode["userType"].AsInt,
                  downloadURL = string.Empty,
              };
              
              // With no url, downloadURL stays empty.
              if (!string.IsNullOrEmpty(urlNode["url"]))
              {
                  retValue.downloadURL = Encoding.UTF8.GetString(System.Convert.FromBase64String(urlNode["url"]));
                  // Backslashes become forward slashes, so a decoded "a\b" becomes "a/b".
                  if (retValue.downloadURL.Contains(@"\"))
                  {
                      retValue.downloadURL = retValue.downloadURL.Replace('\\', '/');
                  }
              }

              return retValue;
          }
      }

      public Data data;
      
      public bool showImage;
      
      public bool advancedSettings;
      
      public delegate void ManifestDataEvent(Data manifest);
      
      static ILogger _logger;
      /// <summary>
      /// Looked up lazily and cached only once a logging service is found; while none is
      /// registered, it returns null and retries on the next access.
      /// </summary>
      public static ILogger logger
      {
          get {
              if (_logger == null)
              {
                  var logging = Implementator.Get<ILogging>();
                  if (logging != null)
                  {
                      _logger = logging.Get("UnityLogger", "DEBUG_USER");
                  }
              }
              return _logger;
          }
      }

      /// <summary>
      /// Calls to this method are compiled away unless DEBUG_USER is defined where the call is
      /// compiled.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG_USER")]
      public static void Log(string format, params object[] paramList)
      {
          logger.Info(format, paramList);
      }
      
      /// <summary>
      /// Also conditional on DEBUG_USER, so the exception is only passed to the logger in builds
      /// that define that symbol.
      /// </summary>
      [System.Diagnostics.Conditional("DEBUG_USER")]
      public static void LogException(System.Exception exception, string format, params object[] paramList)
      {
          logger.Exception(exception, format, paramList);
      }

      [SerializeField] 
      private string _loadedManifestFile = string.Empty;
    }
}
