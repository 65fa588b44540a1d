namespace ZALRAZO.Unity.PostProcessing
{
    /// <summary>
    /// Interface of a post-processing profile that allows access to post-processing effects.
    /// </summary>
    public interface IPostProcessProfile_Wrapper
    {
        /// <summary>
        /// Tries to access a certain post-processing effect.
        /// DOES add the effect if not present in the profile.
        /// Settings of the effect enabled.
        /// </summary>
        /// <typeparam name="T"> Post-processing effect type. </typeparam>
        /// <param name="outSetting"> Instance of the access post-processing effect. </param>
        /// <returns> True if postp-processing effect has been added or successfully retrieved. </returns>
        bool TryGetSettings<T>(out T outSetting) where T : IPostProcessEffect_Wrapper;
    }
}
