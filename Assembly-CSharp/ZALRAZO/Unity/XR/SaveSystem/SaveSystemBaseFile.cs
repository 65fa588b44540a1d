/*
 * Pairs a file name, without extension, with the file object to be written under it.
 */
using ZALRAZO.Core.Unity.Serialization;
using ZALRAZO.Core.Utils.JSON;
using DateTime = System.DateTime;

namespace ZALRAZO.Unity.XR.SaveSystem
{
    public class SaveSystemBaseFile
    {
        public string           fileName;
        public IBaseFile        baseFile;
    }
}
