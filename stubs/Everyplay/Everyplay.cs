// Stand-in for the Everyplay SDK: screen recording and face cam are not supported here, so the actions do nothing and no event is raised
using System;
using UnityEngine;

public class Everyplay : MonoBehaviour
{
    public static event Action RecordingStarted;
    public static event Action RecordingStopped;
    public static event Action<bool> ReadyForRecording;
    public static event Action<bool> FaceCamRecordingPermission;

    public static bool IsRecordingSupported()
    {
        return false;
    }

    public static void StartRecording()
    {
    }

    public static void StopRecording()
    {
    }

    public static void PlayLastRecording()
    {
    }

    public static void ShowSharingModal()
    {
    }

    public static bool FaceCamIsSessionRunning()
    {
        return false;
    }

    public static void FaceCamStartSession()
    {
    }

    public static void FaceCamStopSession()
    {
    }

    public static void FaceCamRequestRecordingPermission()
    {
    }
}
