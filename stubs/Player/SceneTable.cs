// The scene table: which root objects each of the game's scenes holds, as the Unity scenes did. Scene 0 is "Boot".
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Player
{
    public static class SceneTable
    {
        public static void Register()
        {
            SceneManager.RegisterScene("Boot", () =>
            {
                new GameObject("BootManager").AddComponent<Boot.BootManager>();
                new GameObject("EPSUnitySocialHelper").AddComponent<EPSUnitySocialHelper>();
            });
        }
    }
}
