// Stand-in for the Everyplay video recording plug-in (stubs/Plugins): it keeps whether a recording runs, records no
// video, and prints the calls.
using UnityEngine;

public static class Everyplay
{
    static bool s_recording;

    public static bool IsSupported() { return true; }
    public static bool IsRecordingSupported() { return true; }
    public static bool IsRecording() { return s_recording; }

    public static void StartRecording()
    {
        s_recording = true;
        Debug.Log("Everyplay.StartRecording");
    }

    public static void StopRecording()
    {
        s_recording = false;
        Debug.Log("Everyplay.StopRecording");
    }

    public static void SetMetadata(string key, object value)
    {
        Debug.Log("Everyplay.SetMetadata " + key + "=" + value);
    }

    public static void ShowSharingModal()
    {
        Debug.Log("Everyplay.ShowSharingModal");
    }
}
