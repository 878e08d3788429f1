/*
 * Represents one recorded video in a grid. Initilize either takes a cover texture already in
 * memory or loads the cover from the local file, falling back to the remote cover URL. A single
 * click opens the video dialogue with the model serialized to JSON. A long press shows this item's
 * delete button and records it on the YRecordMenu, which keeps at most one delete button visible.
 * DeleteItem removes the element from the courseware and destroys the item.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using MEC;
using BELREDOR.Net.Http;
using BELREDOR.Net;
using BELREDOR.Net.Json;
using BELREDOR.Dialogue;
using BELREDOR.Courseware;
using BELREDOR.Misc;

namespace BELREDOR.PictureBooks.UI
{
    public class RVideoGridItem : MonoBehaviour, ISingleClickHander, ILongPressHandler
    {
        public FilletImage rawImg;
        [SerializeField]
        public ERecordVideoModel model;
        [SerializeField]
        private RectTransform deleteRect;
        private YRecordMenu recordMenu;
        /// <summary>
        /// Used when the cover texture already exists, as right after a recording; nothing is
        /// loaded.
        /// </summary>
        public void Initilize(Texture2D texture, ERecordVideoModel model)
        {
            rawImg.texture = texture;
            this.model = model;
        }
        public void Initilize(ERecordVideoModel model)
        {
            this.model = model;
            // The local cover file wins; only when it is missing is the cover fetched from the
            // network.
            if (File.Exists(model.local_cover_path))
            {
                Timing.RunCoroutine(GetTexture(model.local_cover_path));
            }
            else
            {
                string url = model.cover_url;
                // An invalid cover URL is replaced by a fixed default image address before
                // loading.
                if (!NetUtil.CheckURLValid(url))
                {
                    url = "http://assets.example/init/courseware_default_log.jpg";
                }
                HttpHelper.LoadTexture(url, tex =>
                   {
                       rawImg.texture = tex;
                       rawImg.color = Color.white;
                   },
                   (err) =>
                   {
                       Debug.LogWarning("图片加载失败！");
                       rawImg.texture = ConstValues.DefaultTexture;
                       rawImg.color = Color.white;
                   });
            }
        }

        private IEnumerator<float> GetTexture(string path)
        {
            if(!path.StartsWith("file"))
            {
                path = "file:///" + path;
            }
            WWW www = new WWW(path);
            yield return Timing.WaitUntilDone(www);
            if (www.isDone && string.IsNullOrEmpty(www.error))
            {
                rawImg.texture = www.texture;
                
            }
        }

        public void DeleteItem()
        {
            // The element is removed by id before the GameObject is destroyed, so the courseware
            // no longer lists it.
            CoursewareManager.DeleteElement(ElementType.RecordVideo, model.element_id);
            Destroy(gameObject);
        }

        public void OnLongPress(UnityEngine.EventSystems.PointerEventData eventData)
        {
            deleteRect.gameObject.SetActive(true);
            if (recordMenu == null)
            {
                // Looked up on first use and cached in the field for later presses and clicks.
                recordMenu = GameObject.FindObjectOfType<YRecordMenu>();
            }
            // Hides another item's delete button before this one takes its place, so at most one
            // stays visible across the grid.
            if (recordMenu.deleteGamgbject != null && recordMenu.deleteGamgbject != deleteRect.gameObject)
            {
                recordMenu.deleteGamgbject.SetActive(false);
            }
            recordMenu.deleteGamgbject = deleteRect.gameObject;
        }

        public void OnSingleClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            DialogueManager.Instance.OpenDialogue(EnumDialogue.ShowVideoDialogue);
            DialogueManager.Instance.ShowDetail(EnumDialogue.ShowVideoDialogue, 0, JsonUtil.ObjectToString(this.model));
            if (recordMenu == null)
            {
                recordMenu = GameObject.FindObjectOfType<YRecordMenu>();
            }
            // A click also dismisses whichever delete button is currently showing.
            if (recordMenu.deleteGamgbject != null)
            {
                recordMenu.deleteGamgbject.SetActive(false);
            }
        }
    }
}
