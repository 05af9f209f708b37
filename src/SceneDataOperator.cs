using UnityEngine;
using UnityEngine.SceneManagement;

namespace EntityCreator
{
    /// <summary>
    /// Controller of a scene that opens with data of type T. The data is kept in DataManager, so a
    /// scene loaded without OpenScene is initialized with default.
    /// </summary>
    public abstract class SceneDataOperator<T> : MonoBehaviour
    {
        public abstract void Initialize(T data);

        public static void OpenScene(T data, string sceneName, LoadSceneMode mode)
        {
            DataManager.SetData(data);
            SceneManager.LoadScene(sceneName, mode);
        }

        protected virtual void Start()
        {
            Initialize(DataManager.GetData<T>());
        }
    }
}
