namespace DraveBex
{
    public partial class App
    {
        /// <summary>The design being edited and cut.</summary>
        public static SceneElements.Scene mainscene = new SceneElements.Scene();
    }
}
