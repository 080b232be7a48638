using UnityEngine;

/// <summary>
/// Holds the gameplay camera and the GUI camera: the ones set on it, else the camera tagged "MainCamera" and the
/// camera on the "GUI" layer found in the scene.
/// </summary>
public class CameraManager : SingletonComponent<CameraManager>
{
    private const string MAIN_CAMERA_TAG = "MainCamera";
    private const string GUI_LAYER_NAME = "GUI";

    [SerializeField] private Camera m_MainCamera;
    [SerializeField] private Camera m_GUICamera;

    public Camera MainCamera
    {
        get
        {
            if (m_MainCamera == null)
            {
                m_MainCamera = FindCamera(false);
            }

            return m_MainCamera;
        }
    }

    public Camera GUICamera
    {
        get
        {
            if (m_GUICamera == null)
            {
                m_GUICamera = FindCamera(true);
            }

            return m_GUICamera;
        }
    }

    private static Camera FindCamera(bool onGUILayer)
    {
        int guiLayer = LayerMask.NameToLayer(GUI_LAYER_NAME);

        foreach (Camera camera in FindObjectsOfType<Camera>())
        {
            bool isMatch = onGUILayer ? camera.gameObject.layer == guiLayer : camera.CompareTag(MAIN_CAMERA_TAG);
            if (isMatch)
            {
                return camera;
            }
        }

        return null;
    }
}
