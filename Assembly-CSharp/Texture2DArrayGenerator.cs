using System.Collections.Generic;

public static class Texture2DArrayGenerator
{
    /// <summary>
    /// Generate a Texture2DArray from an array of Texture2D
    /// all textures must have the same width, height and format.
    /// </summary>
    /// <param name="textures">The array of Texture2D</param>
    /// <returns>A Texture2DArray with all textures merged in</returns>
    public static UnityEngine.Texture2DArray Generate(IList<UnityEngine.Texture2D> textures)
    {
        // Allocate the destination texture array
        UnityEngine.Texture2DArray texture2DArray = new UnityEngine.Texture2DArray(textures[0].width, textures[0].height, textures.Count, textures[0].format, false);
        // Copy all the origin texture2D text into the destination array
        for (var i = 0; i < textures.Count; ++i)
        {
            // Mip level count is false, so each slice only receives level 0 pixels; index i makes
            // the output slice order match the input list order.
            texture2DArray.SetPixels32(textures[i].GetPixels32(), i);
        }
        // Pixels set by SetPixels32 reach the GPU only after Apply; without this call the array
        // samples as uninitialised.
        texture2DArray.Apply();

        return texture2DArray;
    }
}
