/*
 * Loads the favorites JSON file into LauncherStatic.favorites as a coroutine and groups the
 * entries by their target. It starts the base class's file read, waits frame by frame until that
 * read reports completion, then parses the "favorites" array. When the file is missing, nothing is
 * loaded and no step message is sent.
 */
using ZALRAZO.Core.Utils.JSON;

using System.Collections;
using System.Collections.Generic;
using System.IO;

using UnityEngine;

namespace ZALRAZO.Launcher
{
    public class FavoritesManager : JSONManagerFileBase
    {
        public FavoritesManager(ZALRAZO.Core.StringEvent loadingStepEvent) : base(loadingStepEvent)
        {
        }

        internal override IEnumerator Init()
        {
            var filePath = LauncherStatic.favoritesFile;

            if (File.Exists(filePath))
            {
                InvokeStepEvent("Chargement des favoris");

                ReadFile(filePath);

                // ReadFile is not awaited. The coroutine instead polls _fileReadOver, which
                // ReadFile clears before its first await and sets once either the text or an empty
                // string has been stored.
                yield return new WaitUntil(() => _fileReadOver);

                InvokeStepEvent("Initialisation des favoris");

                if (!string.IsNullOrEmpty(_lastFileContent))
                {
                    // The dictionary is cleared only when text was read, so an empty or unreadable
                    // file leaves the previous favorites in place.
                    LauncherStatic.favorites.Clear();

                    var rootNode = JSONNode.Parse(_lastFileContent);

                    yield return null;
                    var favoritesArray = rootNode["favorites"].AsArray;

                    for (int i = 0; i < favoritesArray.count; i++)
                    {
                        var favoriteItem = new FavoriteItem(favoritesArray[i].AsObject);

                        if (!string.IsNullOrEmpty(favoriteItem.productName))
                        {
                            if (LauncherStatic.favorites.ContainsKey(favoriteItem.target))
                            {
                                LauncherStatic.favorites[favoriteItem.target].Add(favoriteItem);
                            }
                            else
                            {
                                LauncherStatic.favorites.Add(favoriteItem.target, new List<FavoriteItem>() { favoriteItem });
                            }
                        }
                    }
                }

                _lastFileContent = null;
            }
        }
    }
}
