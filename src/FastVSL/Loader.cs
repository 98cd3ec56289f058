using JetBrains.Annotations;

namespace FastVSL
{
    /// <summary>
    /// Loads a scene by name through the persistent <see cref="SceneController"/>, which clears the
    /// undo history and the storage caches and shows the activity indicator while the scene loads.
    /// </summary>
    public sealed class Loader
    {
        [NotNull]
        public static Loader Instance { get; } = new Loader();

        public void LoadScene([NotNull] string sceneName)
        {
            SceneController.Instance.StartLoadScene(sceneName);
        }
    }
}
