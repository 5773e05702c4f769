/*
 * On Awake, reads the process command-line arguments and the graphics device type.
 */
using UnityEngine;

public class CustomLogger : MonoBehaviour
{
    private void Awake()
    {
        System.Environment.GetCommandLineArgs();

        var gfxDevice = SystemInfo.graphicsDeviceType;
    }
}
