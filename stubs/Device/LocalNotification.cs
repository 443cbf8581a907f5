// Stand-in for the local notifications plugin: the device has no scheduled notifications, so a
// cancel only logs.
using UnityEngine;

public static class LocalNotification
{
    public static void CancelAllNotifications()
    {
        Debug.Log("LocalNotification: cancel all notifications");
    }

    public static void CancelNotification(int id)
    {
        Debug.Log("LocalNotification: cancel notification " + id);
    }
}
