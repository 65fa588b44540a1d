using System.Collections;
using System.IO;
using System.Threading.Tasks;

namespace ZALRAZO.Core.Unity.Serialization
{
    /// <summary>
    /// Reads a saved BaseFile, by coroutine (Load) or on a task polled through inProcess (LoadAsync).
    /// A missing file leaves result null after the given number of tries.
    /// </summary>
    public class BaseFileAsyncLoader
    {
        public string path { get; }
        public FileType fileType { get; }
        public int tries { get; }
        public bool inProcess { get; private set; }
        public BaseFile result { get; private set; }

        public BaseFileAsyncLoader(string path, FileType fileType, int tries)
        {
            this.path = path;
            this.fileType = fileType;
            this.tries = tries;
        }

        public IEnumerator Load()
        {
            inProcess = true;
            for (int i = 0; i < tries && result == null; i++)
            {
                if (File.Exists(path))
                    result = BaseFile.DeserializeBase(path);
                yield return null;
            }
            inProcess = false;
        }

        public void LoadAsync()
        {
            inProcess = true;
            Task.Run(async () =>
            {
                try
                {
                    for (int i = 0; i < tries && result == null; i++)
                    {
                        if (File.Exists(path))
                            result = await BaseFile.DeserializeBaseAsync(path);
                    }
                }
                finally
                {
                    inProcess = false;
                }
            });
        }
    }

    /// <summary>
    /// Reads a JSON text file by coroutine; resultData stays null when it can't be read.
    /// </summary>
    public class JSONAsyncLoader
    {
        public string path { get; }
        public int tries { get; }
        public string resultData { get; private set; }

        public JSONAsyncLoader(string path, int tries)
        {
            this.path = path;
            this.tries = tries;
        }

        public IEnumerator Load()
        {
            for (int i = 0; i < tries && resultData == null; i++)
            {
                if (File.Exists(path))
                    resultData = File.ReadAllText(path);
                yield return null;
            }
        }
    }
}
