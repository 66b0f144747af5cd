// Stand-in for Stan's Assets Ultimate Mobile local notifications and sharing (stubs/Plugins): each call prints, nothing is
// scheduled or shared.
using SA.Common.Pattern;
using UnityEngine;

public class UM_NotificationController : Singleton<UM_NotificationController>
{
    int m_lastId;

    public int ScheduleLocalNotification(string title, string message, int seconds)
    {
        int id = ++m_lastId;
        Debug.Log("UM_NotificationController.ScheduleLocalNotification #" + id + " in " + seconds + " s: " + title + " / " + message);
        return id;
    }

    public void CancelLocalNotification(int id)
    {
        Debug.Log("UM_NotificationController.CancelLocalNotification #" + id);
    }
}

public static class UM_ShareUtility
{
    public static void ShareMedia(string caption, string message, Texture2D texture)
    {
        Debug.Log("UM_ShareUtility.ShareMedia " + caption + " / " + message + " (" + (texture == null ? "no image" : texture.width + "x" + texture.height) + ")");
    }
}
