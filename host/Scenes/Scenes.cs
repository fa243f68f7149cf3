using UnityEngine;

namespace Host
{
    /// <summary>
    /// Registers one scene builder per scene with the engine.
    /// </summary>
    static class Scenes
    {
        public static void RegisterAll()
        {
            EngineLoop.RegisterScene("Level1", Level1Scene.Build);
            EngineLoop.RegisterScene("Level2", Level2Scene.Build);
            EngineLoop.RegisterScene("Level3", Level3Scene.Build);
            EngineLoop.RegisterScene("Level4", Level4Scene.Build);
            EngineLoop.RegisterScene("Level5", Level5Scene.Build);
        }
    }
}
