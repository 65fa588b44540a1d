using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ZALRAZO.Core.Events;

namespace ZALRAZO.Core.Utils.IO {
    using Log;

    public static class PathEx {
        private static string _allUsersRootPath = null;
        public static string allUsersRootPath {
            get {
                // Resolved on first use and cached; a null or empty cache is recomputed on the
                // next read.
                if (string.IsNullOrEmpty(_allUsersRootPath)) {
                    _allUsersRootPath = CombineAndNormalize(
                        Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
                        "ZALRAZO"
                        );
                }
                return _allUsersRootPath;
            }
        }


        public static void Open(string path) {
            Process.Start(path);
        }
      

        /// <summary>
        /// 	Add quotes around a path, if they are missing.
        /// </summary>
        /// <param name = "path">The path to operate with.</param>
        /// <returns>The same path, quoted.</returns>
        public static string Shellify( string path ) {
            // Rooted paths are expanded to their full form before quoting; relative paths are
            // quoted as given. Quotes are added even if the path already carries them.
            if ( !Path.IsPathRooted( path ) ) {
                return string.Format( "\"{0}\"", path );
            } else
                return string.Format( "\"{0}\"", Path.GetFullPath( path ) );
        }

        /// <summary>
        /// 	Uses the appropriate platform-dependent directory separator to show directory seperations in a path.
        /// </summary>
        /// <param name = "path">Path to normalize.</param>
        /// <returns>Normalized path.</returns>
        public static string Normalize( string path ) {
            return string.IsNullOrEmpty( path ) ? path : path.Replace( '\\', Path.DirectorySeparatorChar ).Replace( Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar );
        }

        /// <summary>
        /// 	Combines multiple paths and normalize the directory separators.
        /// </summary>
        /// <param name = "paths">Paths to combine.</param>
        /// <returns>Combined, normalized path.</returns>
        public static string CombineAndNormalize(params string[] paths) {
            return Normalize(Path.Combine(paths));
        }

        /// <summary>
        /// 	Ensures a trailing separator at the end of the specified path.
        /// </summary>
        /// <param name = "path">The path to check.</param>
        /// <returns>The path, with a trailing seperator at the end.</returns>
        public static string EnsureTrailingSeparator( string path ) {
            var seperator = Path.DirectorySeparatorChar.ToString();
            var altSeperator = Path.AltDirectorySeparatorChar.ToString();
            // Trailing whitespace is dropped first, so "dir\ " is treated as already ending in a
            // separator.
            path = path.TrimEnd();
            if ( path.EndsWith( seperator ) || path.EndsWith( altSeperator ) )
                return path;
            // A path already using the alternate separator keeps that style for the added
            // separator.
            return path.Contains( altSeperator ) ? path + altSeperator : path + seperator;
        }

        /// <summary>
        /// 	Combines multiple paths.
        /// </summary>
        /// <param name = "paths">Paths to combine.</param>
        /// <returns>A combination of the specified paths.</returns>
        public static string CombinePaths( params string[] paths ) {
            if ( paths == null )
                throw new ArgumentNullException( "paths" );

            return paths.Aggregate( Path.Combine );
        }

        /// <summary>
        /// 	Makes a path relative to another path.
        /// </summary>
        /// <param name = "root">The point of reference.</param>
        /// <param name = "sourcePath">The path that should be relative.</param>
        /// <returns>Relativised path.</returns>
        public static string MakeRelative( string root, string sourcePath ) {
            var rootFull = EnsureTrailingSeparator( Normalize( root ) );
            // Plain substring replace, not a prefix strip: the root with its trailing separator is
            // removed wherever it occurs, and a source outside the root comes back unchanged apart
            // from its separators.
            return Normalize( sourcePath ).Replace( rootFull, string.Empty );
        }

        /// <summary>
        /// 	Adds the path to environment path.
        /// </summary>
        /// <param name = "path">Path to be added.</param>
        /// <param name="root">Root path</param>
        /// <returns> True if the environment path was changed. </returns>
        public static bool AddtoEnvPath( string path, string root = null) {
            var needReboot = false;
            var envPath = Environment.GetEnvironmentVariable( "PATH" );
            // The combined path is normalized only when a root is given; a bare path is appended
            // as passed.
            if ( root != null && !string.IsNullOrEmpty(root) ) {
                path = Path.Combine( root, path );
                path = Normalize( path );
            }
            // The membership test is a substring match on the whole PATH string, so a path that is
            // a prefix of an entry already present counts as present and is not appended.
            if ( envPath != null && !envPath.Contains( path ) ) {
                // Changes only this process's environment; child processes started afterwards
                // inherit it.
                Environment.SetEnvironmentVariable( "PATH", envPath + Path.PathSeparator + path );
                needReboot = true;
            }
            Environment.GetEnvironmentVariable( "PATH" );

            return needReboot;
        }


        /// <summary>
        /// 	Determine if a path contains a given directory name.
        /// </summary>
        /// <param name = "path">Path to check.</param>
        /// <param name = "dirName">Directory to look for.</param>
        /// <returns>True, if the directory name is contained in the path.</returns>
        public static bool ContainsDirName( string path, string dirName ) {
            if ( string.IsNullOrEmpty( path ) )
                return false;
            // Recurses toward the root one parent at a time; each step touches the file system
            // through IsDirectory, so a level that does not exist throws instead of returning
            // false.
            return IsDirectory( path ) && Path.GetFileName( path ) == dirName || ContainsDirName( Path.GetDirectoryName( path ), dirName );
        }

        public static bool IsDirectory( string path ) {
            path = Path.GetFullPath( path );
            // Throws for a path that does not exist, so IsFile is not a plain negation for missing
            // paths; it throws too.
            var attributes = File.GetAttributes( path );
            return (attributes & FileAttributes.Directory) == FileAttributes.Directory;
        }

        public static bool IsFile( string path ) {
            return !IsDirectory( path );
        }

        /// <summary>
        /// 	Shrink a path so it fits the required length, but hide middle parts.
        /// </summary>
        /// <param name = "absolutePath">Absolute path to shrink down.</param>
        /// <param name = "limit">Length the path is allowed to be.</param>
        /// <param name = "delimiter">The delimiter used to show the path has been shortened.</param>
        /// <returns>A shortened absolute path.</returns>
        public static string ShrinkPath( string absolutePath, int limit, string delimiter = "…" ) {
            if ( string.IsNullOrEmpty( absolutePath ) )
                return "";

            var fileName = Path.GetFileName( absolutePath );
            var filesLength = fileName.Length;
            var absoluteLength = absolutePath.Length;
            var absolutePathWoFile = absolutePath.Substring( 0, absoluteLength - filesLength );
            var delimeterLength = delimiter.Length;
            var forUseLength = filesLength + delimeterLength;
            // The separator written after the delimiter follows the input's style: any forward
            // slash picks "/", otherwise "\".
            var pathDelimiter = absolutePath.IndexOf( "/" ) > -1 ? "/" : "\\";
            // Smallest usable limit is two delimiters plus one character; below that the result is
            // empty rather than a malformed fragment.
            if ( limit < 2 * delimeterLength + 1 )
                return "";
            if ( limit >= absoluteLength )
                return absolutePath;
            // Fewer characters than file name plus delimiter: the name is cut and wrapped in
            // delimiters on both sides, so the result is exactly limit long.
            if ( limit < forUseLength )
                return delimiter + fileName.Substring( 0, limit - ( 2 * delimeterLength ) ) + delimiter;
            // When the limit exceeds file name plus delimiter, the head of the directory part
            // fills the rest. Example: limit 12, "…" and "a.txt" give forUseLength 6, so 5 leading
            // characters are kept, then "…", the separator, "a.txt": 5+1+1+5 = 12.
            return limit == forUseLength
                       ? delimiter + fileName
                       : absolutePathWoFile.Substring( 0, limit - ( forUseLength + 1 ) ) + delimiter + pathDelimiter + fileName;
        }

        public static string GetRootPath( string path ) {
            while ( true ) {
                try {
                    string parent = Path.GetDirectoryName( path );
                    if ( string.IsNullOrEmpty( parent ) )
                        break;
                    path = parent;
                } catch ( Exception ) {
                    break;
                }
            }
            return path;
        }

        /// <summary>
        /// 	rename file to newName with existing extension
        /// </summary>
        /// <param name = "file">Full path to existing file</param>
        /// <param name = "newName">A new name</param>
        /// <returns>Return a path with new file name</returns>
        public static string RenameFile( string file, string newName ) {
            string newPath = Path.Combine( Normalize( Path.GetDirectoryName( file ) ), newName );

            try {
                // On any failure the original path is returned, so callers compare the result with
                // the input to tell whether the move happened. newName should carry the extension,
                // since none is copied from the old name.
                File.Move( file, newPath );
            } catch ( Exception ) {
                newPath = file;
            }
            return newPath;
        }


        public static event Delegates.EmptyStringEvent OnGetTempJSONFileName;

        /// <summary>
        /// Generate temporary path with extension .JSON
        /// </summary>
        /// <returns></returns>
        public static string GetTempJSONFileName() {
            string fileName = string.Empty;
            if( OnGetTempJSONFileName != null ) {
                    // A handler returning null or empty falls through to the default name below.
                    fileName = OnGetTempJSONFileName?.Invoke();
            }

            if( string.IsNullOrEmpty( fileName ) ) {
                // GetTempFileName creates an empty ".tmp" file on disk; the returned name adds
                // ".json" to it, so that file itself is not the one named.
                fileName = Path.GetTempFileName( ) + ".json";
            } 

            return fileName;
        }

        /// <summary>
        /// Get extension from file or url
        /// </summary>
        /// <param name="path"></param>
        /// <returns>Extension from path string starting with dot(.). If path String == null or is empty, will return an empty string. In case of some errors, an empty string will be returned as well</returns>
        public static string GetExtension(string path) {
            var extension = string.Empty;
            if (!string.IsNullOrEmpty(path)) {
                try {
                    // check if it`s url
                    if (path.StartsWith("http://") || path.StartsWith("https://") || path.StartsWith("www.")) {
                        extension = Path.GetExtension(path).ToLower();
                    } else {
                        // Directories yield an empty extension even when their name contains a
                        // dot.
                        var attr = File.GetAttributes(path);
                        if (!attr.HasFlag(FileAttributes.Directory)) {
                            extension = Path.GetExtension(path).ToLower();
                        }
                    }
                } catch {
                }
            }
            return extension;
        }



        /// <summary>
        /// Check whether the application has permission to directory write/read data.
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool HasWritePermissionOnDir(string path) {
            var permission = 0;
            var readOnly = false;

            return permission != 0 && !readOnly;
        }

        public static bool IsScene(string pathString) {
            // Substring test, not an extension test: ".unity" anywhere in the path, even inside a
            // folder name, counts.
            return pathString.Contains(SCENE_EXTENSION);
        }

        public static bool IsPrefab( string pathString ) {
            return pathString.Contains( PREFAB_EXTENSION );
        }

        public const string SCENE_EXTENSION = ".unity";
        public const string PREFAB_EXTENSION = ".prefab";

        /// <summary>
        /// Check if directory contains file
        /// </summary>
        /// <param name="folder"></param>
        /// <param name="fileName">full name with extension</param>
        /// <param name="searchPattern"> use this format: "*.xx" to look up for the exactly file extension</param>
        /// <returns></returns>
        public static bool ContainsFile(out string fileFullPath, string folder, string fileName, string searchPattern = "*.exe") {
            bool status = false;
            fileFullPath = string.Empty;
            // Walks the whole tree below folder before matching; the first hit in enumeration
            // order wins. Throws if folder does not exist.
            var files = Directory.GetFiles(folder, searchPattern, SearchOption.AllDirectories);
            for (var index = 0; index < files.Length; index++) {
                // Names are compared case-insensitively and must include the extension.
                if (string.Equals(new FileInfo(files[index]).Name, fileName,
                    StringComparison.OrdinalIgnoreCase)) {
                    fileFullPath = files[index];
                    status = true;
                    break;
                }
            }

            return status;
        }

        #region LOGGING

        private static ILogger _logger = null;
        public static ILogger logger {
            get {
                // Only a non-null result is cached, so the lookup repeats on every read until an
                // ILogging implementation is registered.
                if( _logger == null ) {
                    ILogging logging = Implementator.Get<ILogging>();
                    if( logging!=null ) {
                        _logger = logging.Get( "UnityLogger", "UTILS" );
                    }
                }
                return _logger;
            }
        }

        /// <summary>
        /// Calls to these methods are removed at compile time unless DEBUG_UTILS is defined by the
        /// calling code.
        /// </summary>
        [Conditional("DEBUG_UTILS")]
        public static void Log(string format, params object[] paramList) {
            // logger can still be null here when no ILogging was found.
            logger.Info( format, paramList );
        }

        [Conditional("DEBUG_UTILS")]
        public static void LogWarning(string format, params object[] paramList ) {
            logger.Warn( format, paramList );
        }

        [Conditional("DEBUG_UTILS")]
        public static void LogError( string format, params object[] paramList ) {
            logger.Error( format, paramList );
        }

        [Conditional("DEBUG_UTILS")]
        public static void LogException(Exception exception, string format, params object[] paramList ) {
            logger.Exception( exception, format, paramList );
        }

        #endregion
    }
}
