/*
 * Sets a 60 fps target and makes sure the configured gameplay scene is loaded alongside the
 * current one; the static instance points to whichever copy ran Awake last.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalveVio.Core.SceneManagement
{
    public class TonicSceneManager : MonoBehaviour
    {
        public static TonicSceneManager instance;
        [SerializeField]
        string gameplayScene;
        [SerializeField]
        string debugScene;

        private void Awake()
        {
            instance = this;
            Application.targetFrameRate = 60;
            bool gamePlayLoaded = false;
            if (SceneManager.sceneCount > 0)
            {
                // Checks every loaded scene by name so the gameplay scene is not loaded twice.
                for (int i = 0; i < SceneManager.sceneCount; i++)
                {
                    if (SceneManager.GetSceneAt(i).name == gameplayScene)
                    {
                        gamePlayLoaded = true;
                        break;
                    }
                }
            }
            if (!gamePlayLoaded)
            {
                SceneManager.LoadScene(gameplayScene, LoadSceneMode.Additive);
            }
        }

        public void SetGameplaySceneToActiveScene()
        {
            // An additive LoadScene call completes on a later frame, and before then
            // GetSceneByName finds no valid scene.
            SceneManager.SetActiveScene(SceneManager.GetSceneByName(gameplayScene));
        }
    }
}
