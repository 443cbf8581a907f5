// Stand-in for the root detection plugin: looks for an su binary at Android's usual places under
// the device's root folder.
using System.IO;

public static class RootChecker
{
    private static readonly string[] _suPaths =
    {
        "/system/bin/su",
        "/system/xbin/su",
        "/sbin/su",
        "/system/su",
        "/system/bin/.ext/.su",
        "/system/usr/we-need-root/su-backup",
        "/system/xbin/mu",
        "/data/local/su",
        "/data/local/bin/su",
        "/data/local/xbin/su"
    };

    /// <summary>
    /// The folder the device's paths are taken under; a test can point it at a folder of its own.
    /// </summary>
    public static string DeviceRoot = "/";

    public static bool IsRootedDevice()
    {
        var root = string.IsNullOrEmpty(DeviceRoot) ? "/" : DeviceRoot;
        foreach (var path in _suPaths)
        {
            if (File.Exists(Path.Combine(root, path.TrimStart('/'))))
            {
                return true;
            }
        }
        return false;
    }
}
