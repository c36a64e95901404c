using UnityEngine;
using UnityEngine.SceneManagement;

public class TestSceneToBoot : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        // "Boot" must be in the build's scene list to load.
        SceneManager.LoadScene("Boot");
    }
}
