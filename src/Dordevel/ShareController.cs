/*
 * Shares text, and optionally a file or a texture, by starting an Android ACTION_SEND intent from
 * Unity's current activity. The public entry points log and return early in the editor. Otherwise
 * they start a coroutine that waits for the end of the frame before building the intent. The
 * texture route first encodes the texture to PNG under persistentDataPath and then shares that
 * file. A file is attached as EXTRA_STREAM only when it exists on disk.
 */
using System.Collections;
using System.IO;
using UnityEngine;

namespace Dordevel
{
	public class ShareController : MonoBehaviour
	{
		private IEnumerator ShareCoroutine(string text, string path = null, string type = "image/*")
		{
			// Defers the Java calls until rendering of the current frame has finished.
			yield return new WaitForEndOfFrame();
			ShareNative(text, path, type);
		}

		private IEnumerator ShareTextureCoroutine(string text, Texture2D texture)
		{
			// Waiting here also means EncodeToPNG in SaveTexture runs after the frame is rendered.
			yield return new WaitForEndOfFrame();
			var path = SaveTexture(texture);
			ShareNative(text, path, "image/*");
		}

		private void ShareNative(string text, string path, string type = "image/*")
		{
			AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
			AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
			intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));
			intentObject.Call<AndroidJavaObject>("setType", type);
			intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), text);

			// A null or empty path sends only the text, still with the given MIME type.
			if (!string.IsNullOrEmpty(path))
			{
				AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
				AndroidJavaObject fileObject = new AndroidJavaObject("java.io.File", path);
				AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("fromFile", fileObject);
				var fileExists = fileObject.Call<bool>("exists");
				Debug.Log(string.Format("File {0} exists: {1}", path, fileExists));

				// If the file is missing, the intent is still started, with text only; the log
				// line records which case happened.
				if (fileExists)
				{
					intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
				}
			}

			AndroidJavaClass unity = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
			currentActivity.Call("startActivity", intentObject);
		}


		private string SaveTexture(Texture2D texture)
		{
			var bytes = texture.EncodeToPNG();
			// The timestamp from DateTime.Now.ToString() follows the current culture's format, and
			// spaces, slashes and colons become underscores so it can be a file name. Two saves in
			// the same second get the same name, and the later write replaces the earlier file.
			var path = Application.persistentDataPath + "/s_" + System.DateTime.Now.ToString().Replace(" ", "_").Replace("/", "_").Replace(":", "_") + ".png";
			File.WriteAllBytes(path, bytes);
			return path;
		}

		public void Share(string text)
		{
			ShareWithPath(text, null);
		}

		public void ShareWithPath(string text, string path, string type = "image/*")
		{
			// there is no sharing in unity editor
			if (Application.isEditor)
			{
				Debug.Log(string.Format("ShareWithPath: {0}:{2}, {1}", text, path, type));
				return;
			}

			// Outside the editor only the type and path are logged, not the text.
			Debug.Log(string.Format("ShareWithPath: {1}, {0}", path, type));

			// use coroutine and wait for frame end

			StartCoroutine(ShareCoroutine(text, path, type));
		}

		public void ShareWithTexture(string text, Texture2D texture)
		{
			// there is no sharing in unity editor
			if (Application.isEditor)
			{
				Debug.Log(string.Format("ShareWithTexture: {0}", text));
				return;
			}

			Debug.Log(string.Format("ShareWithTexture"));

			// use coroutine and wait for frame end
			StartCoroutine(ShareTextureCoroutine(text, texture));
		}
	}
}
