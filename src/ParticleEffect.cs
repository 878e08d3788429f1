/*
 * Shows particle effects built from asset bundles and keeps one instantiated GameObject for each
 * effect id. The first request for an id finds the bundle in the local effect directory, or
 * downloads it there first. It then loads the bundle in an MEC coroutine and adds the instance
 * under this object. Later requests and closes only switch that instance's active state.
 */
using BELREDOR.Courseware;
using BELREDOR.Misc;
using System;
using System.Collections.Generic;
using UniRx;
using UnityEngine;
using BELREDOR.Net.Json;
using System.IO;
using MEC;
using BELREDOR.Service;

public class ParticleEffect:Singleton<ParticleEffect>
{
    /// <summary>
    /// Created by the first SetParticleEffect; an id is added only after its bundle has loaded.
    /// </summary>
    private Dictionary<int, GameObject> effectGos;

    public void SetParticleEffect(EffectModel model)
    {
        if (effectGos == null)
        {
            effectGos = new Dictionary<int, GameObject>();
        }
        if (effectGos.ContainsKey(model.effect_id))
        {
            effectGos[model.effect_id].SetActive(true);
        }
        else
        {
            DownloadParticle(model);
        }
    }

    public void CloseParticleEffect(EffectModel model)
    {
        if (effectGos != null && effectGos.ContainsKey(model.effect_id))
        {
            effectGos[model.effect_id].SetActive(false);
        }
    }

    void DownloadParticle(EffectModel model)
    {
        // The saved file is named after model.name, so one download serves every later run.
        string savePath = Config.EffectDirectory + "/" + model.name + ".assetbundle";
        if (File.Exists(savePath))
        {
            Timing.RunCoroutine(LoadAB(savePath, model));
        }
        else
        {
            OssServices.RxDownloadInThread(model.Url(), savePath)
                .Subscribe(_ => { Timing.RunCoroutine(LoadAB(savePath, model)); },
            error =>
            {
                Debug.LogError("Download Particle AB :" + error.Message);
            });
        }
    }

    IEnumerator<float> LoadAB(string localPath, EffectModel model)
    {
        if (File.Exists(localPath))
        {
            string url = OMUtil.ABUrl(localPath);
            WWW www = new WWW(url);
            yield return Timing.WaitUntilDone(www);
            // A load error is only logged and nothing is cached, so the next request for the id
            // tries again.
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                AssetBundle ab = www.assetBundle;
                if (ab != null)
                {
                    // The bundle must hold an asset named exactly model.name.
                    GameObject go = GameObject.Instantiate(ab.LoadAsset(model.name), this.transform) as GameObject;
                    effectGos.Add(model.effect_id, go);
                    // After one second, Unload(false) frees the bundle but keeps the instantiated
                    // object.
                    yield return Timing.WaitForSeconds(1f);
                    ab.Unload(false);
                }
            }
            else Debug.LogError(www.error);
        }
    }
}
