/*
 * On start, logs the application data path and the full path of its parent folder.
 */
using UnityEngine;
using UniRx;
using System.IO;

public class HttpView : MonoBehaviour {
	[SerializeField]
	private RxHttp rxHttp;
	// Use this for initialization
	void Start () {
		Debug.Log (Application.dataPath);

		DirectoryInfo dir_App = Directory.GetParent (Application.dataPath);
		Debug.Log (dir_App.FullName);
	}
}
