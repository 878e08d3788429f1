/*
 * An empty component that imports BestHTTP but defines no behavior.
 */
using UnityEngine;
using BestHTTP;
public class DownloadCM : MonoBehaviour {

}
