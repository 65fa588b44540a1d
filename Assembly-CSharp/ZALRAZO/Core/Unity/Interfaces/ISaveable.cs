using ZALRAZO.Core.Utils.JSON;

namespace ZALRAZO.Core.Unity.Interfaces
{

    /// <summary>
    /// Interface ISaveable
    /// Saveable interface declares the ability of a game element being read/written from/to JSON format.-
    /// </summary>
    public interface ISaveable
    {

        /// <summary>
        /// Save the game element to the JSON format.
        /// </summary>
        /// <returns>JSONNode</returns>
        JSONNode SaveToJSON();

        /// <summary>
        /// Receives a JSONNode as an argument and loads the active game element properties.
        /// </summary>
        /// <param name="node"></param>
        void LoadFromJSON(JSONNode node);
    }

}
