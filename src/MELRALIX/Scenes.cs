/*
 * Serializable set of scene references for the main menu, intro, game room and demo.
 */
using Dalmelix.Setup;

namespace MELRALIX
{
    [System.Serializable]
    public class Scenes
    {
        public SceneReference MainMenu;
        public SceneReference Intro;
        public SceneReference GameRoom;
        public SceneReference Demo;
    }
}
