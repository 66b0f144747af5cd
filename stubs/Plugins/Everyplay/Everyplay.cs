// Stand-in for the Everyplay video recording plug-in (stubs/Plugins): recording is not supported here, nothing is ever
// recorded; the calls only print.
using UnityEngine;

public static class Everyplay
{
    public static bool IsSupported() { return false; }
    public static bool IsRecordingSupported() { return false; }
    public static bool IsRecording() { return false; }

    public static void StartRecording()
    {
        Debug.Log("Everyplay.StartRecording: recording is not supported here");
    }

    public static void StopRecording()
    {
        Debug.Log("Everyplay.StopRecording");
    }

    public static void SetMetadata(string key, object value)
    {
        Debug.Log("Everyplay.SetMetadata " + key + "=" + value);
    }

    public static void ShowSharingModal()
    {
        Debug.Log("Everyplay.ShowSharingModal: no video to share");
    }
}
