/*
 * Loads all assets from one asset bundle file when the scene starts and shows each as a RawImage
 * child of the object named Canvas.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class ABTest : MonoBehaviour {
	public RawImage rawImage;
	public string  file = "C:\\Users\\BriviRen\\AppData\\LocalLow\\elmetor\\蓝天白云\\ABs\\200581.assetbundle";
	// Use this for initialization
	void Start () {
		StartCoroutine (LoadAB ());
	}

	IEnumerator LoadAB(){
		string url = "file:///" + file;
		WWW www = new WWW (url);
		yield return www;

		// A failed load creates no images.
		if (www.isDone && string.IsNullOrEmpty (www.error)) {
			AssetBundle ab = www.assetBundle;
			Object[] objs = ab.LoadAllAssets ();
			Debug.LogWarning(objs.Length);
			for (int i=0;i<objs.Length;i++) {
				GameObject go = new GameObject ();
				go.transform.SetParent (GameObject.Find("Canvas").transform);
				go.transform.localPosition = Vector3.zero;
				// Non-texture assets leave the texture null.
				go.AddComponent<RawImage> ().texture = objs[i] as Texture;
				Debug.LogWarning(objs[i].name);
			}
		}
	}


}
