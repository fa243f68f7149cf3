using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BaseFrame
{
    /// <summary>
    /// The loading screen: loads the scene, then, once the screen has gone, tells the scene's page.
    /// </summary>
    public class Loading : MonoBehaviour
    {
        public static void Create(string sceneName, float delay = 0f)
        {
            var go = new GameObject("Loading", typeof(RectTransform));
            DontDestroyOnLoad(go);
            var loading = go.AddComponent<Loading>();
            loading.StartCoroutine(loading.Load(sceneName, delay));
        }

        IEnumerator Load(string sceneName, float delay)
        {
            yield return new WaitForSeconds(delay);
            SceneManager.LoadScene(sceneName);
            // The scene is built at the end of this frame; the screen then fades for 0.5 s.
            yield return null;
            yield return new WaitForSeconds(0.5f);
            Destroy(gameObject);
            var page = FindObjectOfType<GamePageManager>();
            if (page)
            {
                page.LoadingRemoved();
            }
        }
    }
}
