/*
 * Base for managers that read a whole text file asynchronously and hand it to a coroutine Init
 * through shared fields. ReadFile stores the text in _lastFileContent and then sets _fileReadOver,
 * and subclasses poll that flag.
 */
using ZALRAZO.Core;
using System.Collections;
using System.Threading.Tasks;
using UnityEngine;

namespace ZALRAZO.Launcher
{
    public abstract class JSONManagerFileBase
    {
        protected event StringEvent  _loadingStepEvent;
        protected bool               _fileReadOver;
        protected string             _lastFileContent  =  string.Empty;

        public JSONManagerFileBase(StringEvent loadingStepEvent)
        {
            _loadingStepEvent += loadingStepEvent;
        }

        internal abstract IEnumerator Init();

        protected async Task ReadFile(string fileToRead)
        {
            _fileReadOver = false;
            try
            {
                _lastFileContent = await System.IO.File.ReadAllTextAsync(fileToRead);
            }
            catch(System.Exception)
            {
                // Any read error gives empty content, which subclasses treat as nothing to load.
                _lastFileContent = string.Empty;
            }
            _fileReadOver = true;
        }

        protected void InvokeStepEvent(string message) => _loadingStepEvent.Invoke(message);
    }
}
