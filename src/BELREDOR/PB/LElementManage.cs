/*
 * Builds elements on the current page from assets and from saved page data, and runs user edits on
 * those elements as commands. To create an element, it converts the asset into a new courseware
 * element model, picks a position and hands both to an add command. To edit one, it looks up the
 * page object for an AInterBase and executes a command through CommandManager. Page recovery
 * splits a PageModel into image, text box, line and dynamic lists and recovers them in parallel.
 * Only after all four report back does it build groups, set the page's layer range and restore
 * education guides.
 */
namespace BELREDOR.PB
{
    using DG.Tweening;
    using MEC;
    using Net.Json;
    using PictureBooks;
    using PictureBooks.UI;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.Events;
    using UnityEngine.UI;

    /// <summary>
    /// A singleton without a MonoBehaviour. Nearly every method reads the page that LPageManage
    /// reports as current, so a page must be open before they are called.
    /// </summary>
    public class LElementManage : SingletonNotMono<LElementManage>
    {
        /// <summary>
        /// Elements picked for grouping, in pick order. AddGroupItem toggles entries, Group() uses
        /// and clears the list, and ClearGroupItem empties it. CancelGroup only removes the frames
        /// and keeps the entries.
        /// </summary>
        private List<LElementGamObject> _groupList = new List<LElementGamObject>();
        /// <summary>
        /// Transform commands opened by TransformStartElement and finished by TransformEndElement,
        /// keyed by the element's ResourceId. It holds one pending command per id, and a new start
        /// for the same id overwrites the old one.
        /// </summary>
        private Dictionary<int, SetTransformCommand> commandDic = new Dictionary<int, SetTransformCommand>();

        /// <summary>
        /// A null list counts as nothing to recover and calls back at once. An empty list reaches
        /// the same callback through the count check in RecoverSameOssid.
        /// </summary>
        public void RecoverImage(List<EImageModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                if (callback != null)
                    callback();
                return;
            }
            RecoverSameOssid(modelList, callback);
        }
        /// <summary>
        /// Recovers images one OssId group at a time. The first model of a group is recovered
        /// alone, and the rest of that group start only after it ends. The method then calls
        /// itself on what is left. modelList is consumed, so callers must pass a copy they can
        /// lose.
        /// </summary>
        private void RecoverSameOssid(List<EImageModel> modelList, UnityAction callback)
        {
            if (modelList.Count == 0)
            {
                if (callback != null)
                    callback();
                return;
            }
            // Worked example: for [A(oss1), B(oss2), C(oss1), D(oss2)], one is A and sameOssid is
            // [C], which leaves [B, D]. After A and C, the recursion takes B with [D]. Then the
            // empty list fires callback.
            List<EImageModel> sameOssid = new List<EImageModel>();
            EImageModel one = modelList[0];
            modelList.Remove(one);
            foreach (var item in modelList)
            {
                if (one.OssId.Equals(item.OssId))
                {
                    sameOssid.Add(item);
                }
            }
            // Matches are removed in a second loop because removing from modelList while the
            // foreach above enumerates it would throw InvalidOperationException.
            foreach (var item in sameOssid)
            {
                modelList.Remove(item);
            }

            // This check runs after the group has already been taken out of modelList. With no
            // current page, the callback fires and every model still in the list stays
            // unrecovered.
            if (SingletonNotMono<LPageManage>.Instance == null || SingletonNotMono<LPageManage>.Instance.current_pageObject == null)
            {
                if (callback != null)
                    callback();
                return;
            }

            // Each model gets a new image object under the page's element transform. The recursion
            // continues from inside the recover callbacks, so the oss groups run strictly one
            // after another.
            LImageGameObject recoverImage = new LImageGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            recoverImage.Recover(one, () =>
            {
                RecoverTask(sameOssid, () => { RecoverSameOssid(modelList, callback); });
            }, s =>
            {
                // A failed first model leaves out only itself: the rest of its group and the
                // later groups still follow.
                Debug.LogError(one.OssId + "恢复出错" + s);
                RecoverTask(sameOssid, () => { RecoverSameOssid(modelList, callback); });
            });
        }
        /// <summary>
        /// Wraps each model's recovery in an LTask and hands the stack, with the callback, to
        /// LRunTake.RunTakes on an MEC coroutine. Both success and error end in task.Stop(), so a
        /// failed image still ends its task.
        /// </summary>
        private void RecoverTask(List<EImageModel> modelList, UnityAction callback)
        {
            Stack<LTask> stack = new Stack<LTask>();
            foreach (var item in modelList)
            {
                // The image object is created outside the action, so each task owns its own. The
                // foreach variable item is fresh for each pass in C# 5 and later, so every lambda
                // sees its own model.
                LImageGameObject recoverImage = new LImageGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
                LTask task = new LTask();
                task.action += () =>
                {
                    recoverImage.Recover(item, () => { task.Stop(); }, s =>
                     {
                         Debug.LogError(item.element_id + "恢复出错" + s);
                         task.Stop();
                     });
                };
                stack.Push(task);
            }
            Timing.RunCoroutine(LRunTake.RunTakes(stack, callback));
        }
        /// <summary>
        /// Converts the asset, places it and runs an AddImageCommand. If the conversion returns
        /// null, nothing happens and neither callBack nor error is called.
        /// </summary>
        public void CeatImage(AssetModel molde, Vector3 pos, Texture texture, UnityAction callBack, UnityAction<string> error)
        {
            bool isEdmodel;
            ElementModel imageMolde = AssetToElementModel(molde, out isEdmodel);
            if (imageMolde != null)
            {
                // A position within 0.1 of the origin is treated as no position given.
                // Random.Range with int bounds excludes the upper bound, so on a 1920 by 1080
                // screen x falls in 860..1059 and y in 440..639.
                if (Vector3.Distance(pos, Vector3.zero) < 0.1f)
                {
                    float posX;
                    float posy;
                    posX = UnityEngine.Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
                    posy = UnityEngine.Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
                    pos = new Vector3(posX, posy, 0);
                }
                // On failure, the element that the conversion registered in the courseware is
                // deleted again, but only when an error handler was passed.
                AddImageCommand addImageCommand = new AddImageCommand(imageMolde, pos, texture, callBack, (err) =>
                {
                    if (error != null)
                    {
                        error(err);
                        BELREDOR.Courseware.CoursewareManager.DeleteElement(imageMolde.element_id);
                        Debug.Log("删除");
                    }
                }, isEdmodel);
                CommandManager.Instance.ExecuteCommand(addImageCommand);
            }
        }
        /// <summary>
        /// Only a CategoryAssetModel with asset_type 2 becomes a dynamic element and sets
        /// isEdmodel. Every other asset, including other category types, goes to the image
        /// conversion, which returns null for types it does not handle.
        /// </summary>
        private ElementModel AssetToElementModel(AssetModel molde, out bool isEdmodel)
        {
            if (molde is CategoryAssetModel)
            {
                CategoryAssetModel category = molde as CategoryAssetModel;
                if (category.asset_type == 2)
                {
                    isEdmodel = true;
                    return AssetModelToEDynamicModel(molde);
                }
            }
            isEdmodel = false;
            return AssetModelToEImageModel(molde);
        }
        /// <summary>
        /// Registers a new Image element with CoursewareManager, then fills in its scales, oss
        /// data, sound and category from the asset.
        /// </summary>
        private EImageModel AssetModelToEImageModel(AssetModel molde)
        {
            ElementModel basemolde = BELREDOR.Courseware.CoursewareManager.AddElement(ElementType.Image) as ElementModel;
            float scale = BELREDOR.Misc.ConstValues.DEFAULT_SCALE, maxscale = BELREDOR.Misc.ConstValues.MAX_SCALE, minscale = BELREDOR.Misc.ConstValues.MIN_SCALE;
            string oss_id = string.Empty;
            string oss_url = string.Empty;
            int sound_id = 0;
            string sound_url = null;
            int category_id = 0;
            if (molde is CategoryAssetModel)
            {
                CategoryAssetModel assetModel = molde as CategoryAssetModel;
                // float.TryParse writes 0 on failure, and 0 is then replaced by the default. So
                // null, unparsable and "0" strings all give DEFAULT_SCALE, while "1.5" stays 1.5.
                // The max and min lines below follow the same rule.
                float.TryParse(assetModel.scale, out scale);
                scale = scale == 0 ? BELREDOR.Misc.ConstValues.DEFAULT_SCALE : scale;
                float.TryParse(assetModel.max_scale, out maxscale);
                maxscale = maxscale == 0 ? BELREDOR.Misc.ConstValues.MAX_SCALE : maxscale;
                float.TryParse(assetModel.min_scale, out minscale);
                minscale = minscale == 0 ? BELREDOR.Misc.ConstValues.MIN_SCALE : minscale;
                oss_id = assetModel.oss_id;
                sound_id = assetModel.sound_id;
                sound_url = assetModel.sound_url;
                category_id = assetModel.category_id;
            }
            else if (molde is UserUploadModel)
            {
                // User uploads carry only a url, with no oss id, sound or category. Their default
                // scale, max and min are each tripled, so a default of 1 would become 3.
                UserUploadModel userAssetModel = molde as UserUploadModel;
                oss_url = userAssetModel.url;
                scale *= 3;
                maxscale *= 3;
                minscale *= 3;
            }
            else
            {
                // Asset types other than the two above give null, and CeatImage then does nothing
                // with them.
                return null;
            }
            EImageModel model = basemolde as EImageModel;
            // Scale values are stored on the model as strings made by float.ToString.
            basemolde.scale = scale.ToString();
            basemolde.min_scale = minscale.ToString();
            basemolde.max_scale = maxscale.ToString();
            basemolde.group_id = BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID;
            model.oss_id = oss_id;
            model.oss_url = oss_url;
            model.sound_id = sound_id;
            model.sound_url = sound_url;
            model.category_id = category_id;
            return model;
        }
        /// <summary>
        /// Accepts only CategoryAssetModel and uses the same scale rules as the image conversion.
        /// It copies the asset's task_id, sound, category and name onto a newly registered Dynamic
        /// element.
        /// </summary>
        private EDynamicModel AssetModelToEDynamicModel(AssetModel molde)
        {
            EDynamicModel dynamicBase = BELREDOR.Courseware.CoursewareManager.AddElement(ElementType.Dynamic) as EDynamicModel;
            float scale = BELREDOR.Misc.ConstValues.DEFAULT_SCALE, maxscale = BELREDOR.Misc.ConstValues.MAX_SCALE, minscale = BELREDOR.Misc.ConstValues.MIN_SCALE;
            int sound_Id = 0;
            string sound_url = null;
            int aigc_id = 0;
            int category_id = 0;
            if (molde is CategoryAssetModel)
            {
                CategoryAssetModel assetModel = molde as CategoryAssetModel;
                float.TryParse(assetModel.scale, out scale);
                scale = scale == 0 ? BELREDOR.Misc.ConstValues.DEFAULT_SCALE : scale;
                float.TryParse(assetModel.max_scale, out maxscale);
                maxscale = maxscale == 0 ? BELREDOR.Misc.ConstValues.MAX_SCALE : maxscale;
                float.TryParse(assetModel.min_scale, out minscale);
                minscale = minscale == 0 ? BELREDOR.Misc.ConstValues.MIN_SCALE : minscale;
                sound_Id = assetModel.sound_id;
                sound_url = assetModel.sound_url;
                aigc_id = assetModel.task_id;
                category_id = assetModel.category_id;
            }
            else
            {
                return null;
            }
            EDynamicModel model = dynamicBase;
            dynamicBase.scale = scale.ToString();
            dynamicBase.min_scale = minscale.ToString();
            dynamicBase.max_scale = maxscale.ToString();
            dynamicBase.group_id = BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID;
            model.task_id = aigc_id;
            model.sound_id = sound_Id;
            model.sound_url = sound_url;
            model.task_id = aigc_id;
            model.category_id = category_id;
            model.name = molde.name;
            return model;
        }
        /// <summary>
        /// MEC coroutine that rebuilds one group from existing element objects paired with their
        /// models. It sorts the models by type, recovers the three lists in parallel and counts
        /// their callbacks in i. The group is built only after all three have reported.
        /// </summary>
        public IEnumerator<float> RecoverOneGroupElement(Dictionary<ElementModel, LElementGamObject> modeldic, LGroupGameObject lGroupGameObject, UnityAction<EGroupMpdel> callback)
        {
            int i = 0;
            List<LElementToModel> image_list = new List<LElementToModel>();
            List<LElementToModel> textbox_list = new List<LElementToModel>();
            List<LElementToModel> ed_list = new List<LElementToModel>();
            ResoveGroup group = null;
            foreach (var item in modeldic)
            {
                if (group == null)
                {
                    // The group id is taken from whichever model the dictionary yields first.
                    group = new ResoveGroup(item.Key.group_id);
                }
                // Models of any type other than these three are neither recovered nor added to the
                // group.
                if (item.Key is EImageModel)
                {
                    LElementToModel lemodel = new LElementToModel() { elementModel = item.Key as EImageModel, lElementGamObject = item.Value };
                    image_list.Add(lemodel);
                    group.AddChild(item.Key, ElementType.Image);
                }
                else if (item.Key is ETextBoxModel)
                {
                    LElementToModel lemodel = new LElementToModel() { elementModel = item.Key as ETextBoxModel, lElementGamObject = item.Value };
                    textbox_list.Add(lemodel);
                    group.AddChild(item.Key, ElementType.TextBox);
                }
                else if (item.Key is EDynamicModel)
                {
                    LElementToModel lemodel = new LElementToModel() { elementModel = item.Key as EDynamicModel, lElementGamObject = item.Value };
                    ed_list.Add(lemodel);
                    group.AddChild(item.Key, ElementType.Dynamic);
                }

            }
            // RecoverOneImage and RecoverOneEDynamicImage call back at once for empty lists. The
            // text box call hands its callback to RunTakes.
            RecoverOneImage(image_list, () => { i++; });
            RecoverOneTextbox(textbox_list, () => { i++; });
            RecoverOneEDynamicImage(ed_list, () => { i++; });
            // The coroutine yields 0 on each pass and resumes later, until all three callbacks
            // have raised i to 3.
            while (i < 3)
            {
                yield return 0;
            }
            group.CreatGroup(callback, lGroupGameObject);
        }
        /// <summary>
        /// Recovers each image into the LImageGameObject already paired with its model, instead of
        /// creating new objects as RecoverImage does. The list is used up in the process.
        /// </summary>
        public void RecoverOneImage(List<LElementToModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                if (callback != null)
                    callback();
                return;
            }

            RecoverOneSameOssid(modelList, callback);
        }
        /// <summary>
        /// Uses the same order as RecoverSameOssid, one oss_id group at a time, but works on paired
        /// objects and logs nothing on failure.
        /// </summary>
        private void RecoverOneSameOssid(List<LElementToModel> modelList, UnityAction callback)
        {
            if (modelList.Count == 0)
            {
                if (callback != null)
                    callback();
                return;
            }
            List<LElementToModel> sameOssid = new List<LElementToModel>();
            LElementToModel lemodelone = modelList[0];
            modelList.Remove(lemodelone);
            EImageModel one = lemodelone.elementModel as EImageModel;
            // The `as` cast gives null when the paired object is not an LImageGameObject.
            LImageGameObject recoverImage = lemodelone.lElementGamObject as LImageGameObject;
            foreach (var item in modelList)
            {
                if (one.oss_id.Equals((item.elementModel as EImageModel).oss_id))
                {
                    sameOssid.Add(item);
                }
            }
            foreach (var item in sameOssid)
            {
                modelList.Remove(item);
            }
            // Failure of the first model leaves out only that model, as in RecoverSameOssid.
            recoverImage.Recover(one, () =>
            {
                RecoverOneTask(sameOssid, () => { RecoverOneSameOssid(modelList, callback); });
            }, s =>
            {
                RecoverOneTask(sameOssid, () => { RecoverOneSameOssid(modelList, callback); });
            });
        }
        /// <summary>
        /// Each task recovers into its paired object and calls Stop on both success and failure.
        /// </summary>
        private void RecoverOneTask(List<LElementToModel> modelList, UnityAction callback)
        {
            Stack<LTask> stack = new Stack<LTask>();
            foreach (var model in modelList)
            {
                LImageGameObject recoverImage = model.lElementGamObject as LImageGameObject;
                LTask task = new LTask();
                task.action += () =>
                {
                    recoverImage.Recover(model.elementModel, () => { task.Stop(); }, s =>
                    {
                        task.Stop();
                    });
                };
                stack.Push(task);
            }
            Timing.RunCoroutine(LRunTake.RunTakes(stack, callback));
        }
        /// <summary>
        /// Text boxes are not grouped by any shared source, so every one is queued as a task in a
        /// single stack. Even an empty list is still handed to RunTakes with the callback.
        /// </summary>
        public void RecoverOneTextbox(List<LElementToModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                if (callback != null)
                    callback();
                return;
            }

            Stack<LTask> stack = new Stack<LTask>();
            foreach (var model in modelList)
            {
                LTextboxGameObject textbox = model.lElementGamObject as LTextboxGameObject;
                LTask task = new LTask();
                task.action += () =>
                {
                    textbox.Recover(model.elementModel, () => { task.Stop(); }, s =>
                    {
                        task.Stop();
                    });
                };
                stack.Push(task);
            }
            Timing.RunCoroutine(LRunTake.RunTakes(stack, callback));
        }
        /// <summary>
        /// Dynamic counterpart for saved group data. Models are grouped by task_id instead of by an
        /// oss id.
        /// </summary>
        public void RecoverOneEDynamicImage(List<LElementToModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                if (callback != null)
                    callback();
                return;
            }
            RecoverOneEDynamicSameOssid(modelList, callback);
        }
        /// <summary>
        /// Takes the first model and every other model with the same task_id out of the list. It
        /// recovers the first, then the matches, then recurses on the rest. An empty list ends the
        /// chain with callback.
        /// </summary>
        private void RecoverOneEDynamicSameOssid(List<LElementToModel> modelList, UnityAction callback)
        {
            if (modelList.Count == 0)
            {
                if (callback != null)
                    callback();
                return;
            }
            List<LElementToModel> sameOssid = new List<LElementToModel>();
            LElementToModel lemodelone = modelList[0];
            modelList.Remove(lemodelone);
            EDynamicModel one = lemodelone.elementModel as EDynamicModel;
            LEDynamicGameObject figure = lemodelone.lElementGamObject as LEDynamicGameObject;
            foreach (var item in modelList)
            {
                if (one.task_id.Equals((item.elementModel as EDynamicModel).task_id))
                {
                    sameOssid.Add(item);
                }
            }
            foreach (var item in sameOssid)
            {
                modelList.Remove(item);
            }
            figure.Recover(lemodelone.elementModel, () =>
            {
                RecoverOneEDynamicTask(sameOssid, () => { RecoverOneEDynamicSameOssid(modelList, callback); });
            }, s =>
            {
                RecoverOneEDynamicTask(sameOssid, () => { RecoverOneEDynamicSameOssid(modelList, callback); });
            });
        }
        /// <summary>
        /// Same task pattern as RecoverOneTask, aimed at LEDynamicGameObject objects.
        /// </summary>
        private void RecoverOneEDynamicTask(List<LElementToModel> modelList, UnityAction callback)
        {
            Stack<LTask> stack = new Stack<LTask>();
            foreach (var item in modelList)
            {
                LEDynamicGameObject figure = item.lElementGamObject as LEDynamicGameObject;
                LTask task = new LTask();
                task.action += () =>
                {
                    figure.Recover(item.elementModel, () => { task.Stop(); }, s =>
                    {
                        task.Stop();
                    });
                };
                stack.Push(task);
            }
            Timing.RunCoroutine(LRunTake.RunTakes(stack, callback));
        }
        /// <summary>
        /// Builds a text box from a TextBoxModel asset and runs AddTextboxCommand. A position near
        /// the origin gets the same random placement near the centre as in CeatImage. Assets that
        /// are not text boxes do nothing.
        /// </summary>
        public void CeatTextbox(AssetModel molde, Vector3 pos, Texture texture, UnityAction callBack, UnityAction<string> error)
        {
            ETextBoxModel model = AssetModelToETextBoxModel(molde);
            if (model != null)
            {
                if (Vector3.Distance(pos, Vector3.zero) < 0.1f)
                {
                    float posX;
                    float posy;
                    posX = UnityEngine.Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
                    posy = UnityEngine.Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
                    pos = new Vector3(posX, posy, 0);
                }
                LTextboxGameObject lTextboxGameObject = new LTextboxGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
                AddTextboxCommand textboxCommand = new AddTextboxCommand(lTextboxGameObject, model, pos, texture, callBack, error);
                CommandManager.Instance.ExecuteCommand(textboxCommand);
            }
        }
        /// <summary>
        /// Registers a TextBox element and fills it with the constant colours, font and size, empty
        /// text, scale "1", and the asset's two image urls and direction.
        /// </summary>
        private ETextBoxModel AssetModelToETextBoxModel(AssetModel molde)
        {
            if (molde is TextBoxModel)
            {
                ElementBaseModel basemolde = BELREDOR.Courseware.CoursewareManager.AddElement(ElementType.TextBox);
                ETextBoxModel model = basemolde as ETextBoxModel;
                model.side_color = BELREDOR.Misc.ConstValues.SIDE_COLOR;
                model.fill_color = BELREDOR.Misc.ConstValues.FILL_COLOR;
                model.text_color = BELREDOR.Misc.ConstValues.TEXT_COLOR;
                TextBoxModel textBoxModel = molde as TextBoxModel;
                model.side_url = textBoxModel.original_image_url;
                model.fill_url = textBoxModel.bg_image_url;
                model.text = string.Empty;
                model.text_size = BELREDOR.Misc.ConstValues.TEXT_SIZE;
                model.text_style = 0;
                model.text_name = BELREDOR.Misc.ConstValues.TEXT_NAME;
                // A null shape from the asset becomes "0|0|0|0".
                model.shape = textBoxModel.shape ?? "0|0|0|0";
                model.group_id = BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID;
                model.scale = 1.ToString();
                model.min_scale = BELREDOR.Misc.ConstValues.MIN_SCALE.ToString();
                model.max_scale = BELREDOR.Misc.ConstValues.MAX_SCALE.ToString();
                model.direction = textBoxModel.direction;
                return model;
            }
            return null;
        }
        /// <summary>
        /// Each saved text box gets a new LTextboxGameObject on the current page. Failures are
        /// logged by element id, and the task still stops so the run continues.
        /// </summary>
        public void RecoverTextbox(List<ETextBoxModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                if (callback != null)
                    callback();
                return;
            }
            Stack<LTask> stack = new Stack<LTask>();
            foreach (var item in modelList)
            {
                LTextboxGameObject textbox = new LTextboxGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
                LTask task = new LTask();
                task.action += () =>
                {
                    textbox.Recover(item, () => { task.Stop(); }, s =>
                    {
                        Debug.LogError(item.element_id + "恢复出错");
                        task.Stop();
                    });
                };
                stack.Push(task);
            }
            Timing.RunCoroutine(LRunTake.RunTakes(stack, callback));
        }
        /// <summary>
        /// Dynamic counterpart of RecoverImage, grouping on task_id. RecoverElement passes in a
        /// copy because this list is emptied.
        /// </summary>
        public void RecoverEDynamicImage(List<EDynamicModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                if (callback != null)
                    callback();
                return;
            }
            RecoverEDynamicSameOssid(modelList, callback);
        }
        /// <summary>
        /// Takes the first model and all others with its task_id out of the list. It recovers the
        /// first, then its matches through RecoverEDynamicTask, then calls itself on what is left.
        /// </summary>
        private void RecoverEDynamicSameOssid(List<EDynamicModel> modelList, UnityAction callback)
        {
            if (modelList.Count == 0)
            {
                if (callback != null)
                    callback();
                return;
            }
            List<EDynamicModel> sameOssid = new List<EDynamicModel>();
            EDynamicModel one = modelList[0];
            modelList.Remove(one);
            foreach (var item in modelList)
            {
                if (one.task_id.Equals(item.task_id))
                {
                    sameOssid.Add(item);
                }
            }
            foreach (var item in sameOssid)
            {
                modelList.Remove(item);
            }
            // As in RecoverSameOssid, a missing page ends the chain with callback and leaves the
            // remaining models unrecovered.
            if (SingletonNotMono<LPageManage>.Instance == null || SingletonNotMono<LPageManage>.Instance.current_pageObject == null)
            {
                if (callback != null)
                    callback();
                return;
            }

            LEDynamicGameObject figure = new LEDynamicGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            figure.Recover(one, () =>
            {
                RecoverEDynamicTask(sameOssid, () => { RecoverEDynamicSameOssid(modelList, callback); });
            }, s =>
            {
                RecoverEDynamicTask(sameOssid, () => { RecoverEDynamicSameOssid(modelList, callback); });
            });
        }
        /// <summary>
        /// Creates one LEDynamicGameObject per model and queues its recovery. Errors are logged
        /// with the element id and still stop the task.
        /// </summary>
        private void RecoverEDynamicTask(List<EDynamicModel> modelList, UnityAction callback)
        {
            Stack<LTask> stack = new Stack<LTask>();
            foreach (var item in modelList)
            {
                LEDynamicGameObject figure = new LEDynamicGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
                LTask task = new LTask();
                task.action += () =>
                {
                    figure.Recover(item, () => { task.Stop(); }, s =>
                    {
                        Debug.LogError(item.element_id + "恢复出错" + s);
                        task.Stop();
                    });
                };
                stack.Push(task);
            }
            Timing.RunCoroutine(LRunTake.RunTakes(stack, callback));
        }

        /// <summary>
        /// Only the first line model is recovered, into the "Draw" child of the page's rect
        /// transform. A null or empty list calls back at once.
        /// </summary>
        public void RecoverLine(List<ELineModel> modelList, UnityAction callback)
        {
            if (modelList == null || modelList.Count == 0)
            {
                if (callback != null)
                    callback();
                return;
            }
            ELineModel lineMolde = modelList[0];
            LDrawGameObject drawObject = new LDrawGameObject(BELREDOR.Misc.Singleton<LpageCtrl>.Instance.CurrentPageGameObject.page_rectTransform.Find("Draw"));
            // The error handler also calls back, so RecoverElement's counter still advances when
            // the line fails.
            drawObject.Recover(lineMolde, callback, err =>
            {
                if (callback != null)
                    callback();
            });
            // The draw object is attached to the page right after Recover starts, not inside its
            // callback.
            SingletonNotMono<LPageManage>.Instance.current_pageObject.LDrawGameObject = drawObject;
        }
        /// <summary>
        /// MEC coroutine that rebuilds a whole page. It gathers groups and the layer range,
        /// recovers the four element kinds in parallel and waits for their four callbacks. Then it
        /// builds groups, calls back, sets the page's layer range and restores education guides.
        /// </summary>
        public IEnumerator<float> RecoverElement(PageModel pm, UnityAction callback)
        {
            int i = 0;
            List<ResoveGroup> groupList = new List<ResoveGroup>();
            int toplayer = 0;
            int buttomlayer = 0;
            #region 关联组
            // Null lists are replaced by empty ones on pm itself, so the page model is changed for
            // later readers too.
            if (pm.image_list == null)
            {
                pm.image_list = new List<EImageModel>();
            }
            if (pm.textbox_list == null)
            {
                pm.textbox_list = new List<ETextBoxModel>();
            }
            if (pm.line_list == null)
            {
                pm.line_list = new List<ELineModel>();
            }
            if (pm.dynamic_list == null)
            {
                pm.dynamic_list = new List<EDynamicModel>();
            }
            // toplayer and buttomlayer start at 0, so the range always includes 0. Layers 3, -2
            // and 5 give top 5 and bottom -2, while all-positive layers 2 and 4 give bottom 0.
            foreach (var item in pm.image_list)
            {
                if (item.layer > toplayer)
                {
                    toplayer = item.layer;
                }
                if (item.layer < buttomlayer)
                {
                    buttomlayer = item.layer;
                }
                // Elements outside the default group are collected into one ResoveGroup per
                // group_id, found by linear search. They are still recovered below like any other
                // element.
                if (item.group_id != BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID)
                {
                    ResoveGroup resove = groupList.Find(x => x.Id.Equals(item.group_id));
                    if (resove == null)
                    {
                        resove = new ResoveGroup(item.group_id);
                        groupList.Add(resove);
                    }
                    resove.AddChild(item, ElementType.Image);
                }
            }
            foreach (var item in pm.dynamic_list)
            {
                if (item.layer > toplayer)
                {
                    toplayer = item.layer;
                }
                if (item.layer < buttomlayer)
                {
                    buttomlayer = item.layer;
                }
                if (item.group_id != BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID)
                {
                    ResoveGroup resove = groupList.Find(x => x.Id.Equals(item.group_id));
                    if (resove == null)
                    {
                        resove = new ResoveGroup(item.group_id);
                        groupList.Add(resove);
                    }
                    resove.AddChild(item, ElementType.Dynamic);
                }
            }
            foreach (var item in pm.textbox_list)
            {
                if (item.layer > toplayer)
                {
                    toplayer = item.layer;
                }
                if (item.layer < buttomlayer)
                {
                    buttomlayer = item.layer;
                }
                if (item.group_id != BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID)
                {
                    ResoveGroup resove = groupList.Find(x => x.Id.Equals(item.group_id));
                    if (resove == null)
                    {
                        resove = new ResoveGroup(item.group_id);
                        groupList.Add(resove);
                    }
                    resove.AddChild(item, ElementType.TextBox);
                }
            }
            #endregion
            // Images and dynamic elements are copied because their recovery removes models from
            // the list it gets. Text boxes and lines are only read, so pm's own lists go in
            // directly.
            List<EImageModel> tmpImage = new List<EImageModel>();
            tmpImage.AddRange(pm.image_list);
            RecoverImage(tmpImage, () => { i++; });
            RecoverTextbox(pm.textbox_list, () => { i++; });
            RecoverLine(pm.line_list, () => { i++; });
            List<EDynamicModel> tmpEDynamic = new List<EDynamicModel>();
            tmpEDynamic.AddRange(pm.dynamic_list);
            RecoverEDynamicImage(tmpEDynamic, () => { i++; });
            // i reaches 4 only after each of the four recovery methods has invoked its callback.
            while (i < 4)
            {
                yield return 0;
            }
            // Groups may widen the layer range. Their Layer is cast to int here.
            foreach (var item in groupList)
            {
                if (item.Layer > toplayer)
                {
                    toplayer = (int)item.Layer;
                }

                if (item.Layer < buttomlayer)
                {
                    buttomlayer = (int)item.Layer;
                }
                // Groups are built only after all four recoveries have reported.
                item.CreatGroup();
            }
            // The callback runs before TopLayer, BottomLayer and the edu guides are set, so code
            // inside it still sees the page's earlier values.
            if (callback != null)
                callback();
            SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer = toplayer;
            SingletonNotMono<LPageManage>.Instance.current_pageObject.BottomLayer = buttomlayer;
            RecoverEduGuidGameObject(pm.edu_guides);

        }
        #region 编组
        /// <summary>
        /// Toggles an element in the grouping selection. Adding it draws a frame, and picking it
        /// again removes both frame and entry. Returns the new count, or -1 when no element
        /// matches, so picking A, B, then A again returns 1, 2, 1.
        /// </summary>
        public int AddGroupItem(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                if (!_groupList.Contains(lElement))
                {
                    _groupList.Add(lElement);
                    // The explicit cast to Transform relies on a conversion that the element class
                    // defines.
                    SingletonNotMono<LFram>.Instance.CreatFrame((Transform)lElement);
                }
                else
                {
                    SingletonNotMono<LFram>.Instance.DelteFrame((Transform)lElement);
                    _groupList.Remove(lElement);
                }
                return _groupList.Count;
            }
            else
            {
                Debug.Log("选择的元素为空");
                return -1;
            }
        }
        /// <summary>
        /// Removes the frame of every non-null entry, then empties the whole selection, null
        /// entries included.
        /// </summary>
        public void ClearGroupItem()
        {
            foreach (var item in _groupList)
            {
                if (item != null)
                {
                    SingletonNotMono<LFram>.Instance.DelteFrame((Transform)item);
                }
            }
            _groupList.Clear();
        }
        /// <summary>
        /// Builds a temporary group model from the elements, at layer 0 on the current page, and
        /// runs it as a GroupCommand. It returns the new group object through that object's
        /// conversion to GameObject.
        /// </summary>
        private GameObject CreatGroup(List<LElementGamObject> lElementGameObjects)
        {
            LGroupGameObject groupObject = new LGroupGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
            EGroupMpdel groupMolde = LUtil.CreatTempGroup(lElementGameObjects);
            groupMolde.layer = 0;
            groupMolde.page_id = SingletonNotMono<LPageManage>.Instance.current_pageObject.page_id;
            GroupCommand command = new GroupCommand(groupObject, groupMolde);
            CommandManager.Instance.ExecuteCommand(command);
            return groupObject;
        }

        /// <summary>
        /// Groups the elements, then opens the item menu on the group's first child. When that
        /// child has no AssetItemTrigger, the first one among its descendants is used and the menu
        /// is told it is a sub item.
        /// </summary>
        public void Group(List<LElementGamObject> lElementGameObjects)
        {
            GameObject groupGamObject = CreatGroup(lElementGameObjects);
            bool isSub = false;
            AssetItemTrigger trigger = groupGamObject.transform.GetChild(0).GetComponent<AssetItemTrigger>();
            if (trigger == null)
            {
                trigger = groupGamObject.transform.GetChild(0).GetComponentInChildren<AssetItemTrigger>();
                isSub = true;
            }
            ActiveItemMenu.Instance.ActiveItem(trigger, true, isSub);
            BELREDOR.Courseware.CoursewareManager.IsAlter = true;
        }
        /// <summary>
        /// Groups the current selection, flattening groups in it by one level: their children join
        /// the list and the group is ungrouped first. So picking group G of A and B, plus C, gives
        /// one group of A, B and C.
        /// </summary>
        public void Group()
        {
            List<LElementGamObject> elementGamObjects = new List<LElementGamObject>();
            foreach (var item in _groupList)
            {
                Transform tranfrom = (Transform)item;
                if (item is LGroupGameObject)
                {
                    LGroupGameObject g = item as LGroupGameObject;
                    elementGamObjects.AddRange(g.child_element_list);
                    UnGroupMath(g);
                }
                else
                {
                    elementGamObjects.Add(item);
                }
                // Every picked item loses its frame. The selection is cleared only after grouping.
                SingletonNotMono<LFram>.Instance.DelteFrame(tranfrom);
            }
            Group(elementGamObjects);
            elementGamObjects.Clear();
            _groupList.Clear();
            BELREDOR.Courseware.CoursewareManager.IsAlter = true;
        }
        /// <summary>
        /// Works like Group() but on transforms the caller gives. Each transform is mapped to the
        /// AInterBase on itself or on a parent, and _groupList is left unchanged.
        /// </summary>
        public void GroupManay(List<Transform> list)
        {
            List<LElementGamObject> elementGamObjects = new List<LElementGamObject>();
            foreach (var item in list)
            {
                AInterBase iBase = item.GetComponent<AInterBase>();
                if (iBase == null)
                    iBase = item.GetComponentInParent<AInterBase>();
                LElementGamObject ele = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(iBase.MInterType, iBase);
                if (ele is LGroupGameObject)
                {
                    LGroupGameObject g = ele as LGroupGameObject;
                    elementGamObjects.AddRange(g.child_element_list);
                    UnGroupMath(g);
                }
                else
                {
                    elementGamObjects.Add(ele);
                }
                SingletonNotMono<LFram>.Instance.DelteFrame(item);
            }
            Group(elementGamObjects);
            elementGamObjects.Clear();
            BELREDOR.Courseware.CoursewareManager.IsAlter = true;
        }

        /// <summary>
        /// Reads the menu target from the group's first child before ungrouping, then runs
        /// UnGroupMath. It reopens the menu on that child, using the trigger's own isGroupItem and
        /// whether its type is Dynamic.
        /// </summary>
        public void UnGroup(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                LGroupGameObject lGroupGameObject = lElement as LGroupGameObject;
                AssetItemTrigger trigger = lGroupGameObject.child_element_list[0].element_gameObect.GetComponent<AssetItemTrigger>();
                if (trigger == null)
                {
                    trigger = lGroupGameObject.child_element_list[0].element_gameObect.transform.GetComponentInChildren<AssetItemTrigger>();
                }
                UnGroupMath(lElement);
                ActiveItemMenu.Instance.ActiveItem(trigger, trigger.isGroupItem, trigger.InterType == AssetType.Dynamic);
            }
            else
            {
                Debug.Log("选择的元素为空");
            }
        }

        /// <summary>
        /// Elements that are not groups are ignored. Refresh returns the group's current model,
        /// which the UnGroupCommand receives.
        /// </summary>
        private void UnGroupMath(LElementGamObject lElementGameObject)
        {
            if (lElementGameObject is LGroupGameObject)
            {
                ElementModel model = lElementGameObject.Refresh();
                UnGroupCommand command = new UnGroupCommand(lElementGameObject as LGroupGameObject, model as EGroupMpdel);
                CommandManager.Instance.ExecuteCommand(command);
            }
        }

        /// <summary>
        /// Unlike ClearGroupItem, this keeps the selection, so the frames can be gone while
        /// _groupList still holds the items.
        /// </summary>
        public void CancelGroup()
        {
            foreach (var item in _groupList)
            {
                if (item != null)
                {
                    SingletonNotMono<LFram>.Instance.DelteFrame((Transform)item);
                }
            }
        }



        #endregion
        /// <summary>
        /// Adds a text box built from the first entry of AssetsManager.TextBoxList and returns its
        /// input field. Returns null when no model was built.
        /// </summary>
        public LInputField CreatVoiceInput()
        {
            LInputField text = null;
            TextBoxModel textbox = AssetsManager.TextBoxList[0];
            ETextBoxModel model = AssetModelToETextBoxModel(textbox);
            if (model != null)
            {
                // pos starts at the origin, so the check below always picks a random point near
                // the screen centre.
                Vector3 pos = new Vector3();
                if (Vector3.Distance(pos, Vector3.zero) < 0.1f)
                {
                    float posX;
                    float posy;
                    posX = UnityEngine.Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
                    posy = UnityEngine.Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
                    pos = new Vector3(posX, posy, 0);
                }
                LTextboxGameObject lTextboxGameObject = new LTextboxGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
                AddTextboxCommand textboxCommand = new AddTextboxCommand(lTextboxGameObject, model, pos, null, () =>
                {
                    Debug.Log("语音素材创建成功");
                }, (err) =>
                {
                    Debug.Log("语音素材创建失败" + err);
                });
                CommandManager.Instance.ExecuteCommand(textboxCommand);
                // The input field is read right after ExecuteCommand returns.
                text = lTextboxGameObject.inputField;
            }
            return text;
        }
        /// <summary>
        /// Opens the shared error dialogue and fills it with err, passing -1 as the second argument
        /// of ShowDetail.
        /// </summary>
        public void MessBoxError(string err)
        {
            BELREDOR.Dialogue.DialogueManager.Instance.OpenDialogue(Dialogue.EnumDialogue.ShowError);
            BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(Dialogue.EnumDialogue.ShowError, -1, err);
        }
        /// <summary>
        /// Fetches the two-button dialogue, gives it both actions and the strings, and then shows
        /// it.
        /// </summary>
        public void MessBoxErrorTwo(UnityAction okAction, UnityAction quitAction, params string[] strings)
        {
            var dialouge = BELREDOR.Dialogue.DialogueManager.Instance.GetDialogue(Dialogue.EnumDialogue.ShowErrorDialogueTwo) as BELREDOR.Dialogue.ShowErrorDialogueTwo;
            dialouge.SetDetail(okAction, quitAction, strings);
            dialouge.Show();
        }
        /// <summary>
        /// Entry point for placing an asset. It refuses when the page already holds ElementCount
        /// elements or more. With a texture, it also checks through InEnter that the texture's size
        /// fits at pos; without a texture, the position is not checked.
        /// </summary>
        public void AddElement(AssetModel Model, Vector3 pos, Texture t2d, UnityAction<string> Error = null)
        {
            if (SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementCount() >= BELREDOR.Misc.ConstValues.ElementCount)
            {
                MessBoxError("当前页创建元素超过最大限制");
                return;
            }
            bool inpage = true;
            if (t2d)
                inpage = BELREDOR.Misc.Singleton<LpageCtrl>.Instance.InEnter(pos, new Vector2(t2d.width, t2d.height));
            if (inpage)
            {
                // UserAssetModel takes the image route and TextBoxModel the text route, and any
                // other asset type is dropped silently. Image errors go to Error if one was given,
                // otherwise to the error dialogue, while text box errors always go to the
                // dialogue.
                if (Model is UserAssetModel)
                {
                    CeatImage(Model, pos, t2d, () => { }, x =>
                     {
                         if (Error != null)
                         {
                             Error(x);
                         }
                         else
                         {
                             MessBoxError(x);
                         }
                     });
                }
                else if (Model is TextBoxModel)
                {
                    CeatTextbox(Model, pos, t2d, () =>
                    {
                    }, x =>
                    {
                        MessBoxError(x);
                    });
                }
            }
            
        }
        /// <summary>
        /// Applies the same element limit as AddElement, opening the dialogue directly. Refresh is
        /// called on the element before the copy command is built from it.
        /// </summary>
        public void CopyElement(AInterBase aInterBase)
        {
            if (SingletonNotMono<LPageManage>.Instance.current_pageObject.GetElementCount() >= BELREDOR.Misc.ConstValues.ElementCount)
            {
                BELREDOR.Dialogue.DialogueManager.Instance.OpenDialogue(Dialogue.EnumDialogue.ShowError);
                BELREDOR.Dialogue.DialogueManager.Instance.ShowDetail(Dialogue.EnumDialogue.ShowError, -1, "当前页创建元素超过最大限制");
                return;
            }
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                lElement.Refresh();
                CopyCommand command = new CopyCommand(lElement);
                CommandManager.Instance.ExecuteCommand(command);
            }
        }
        /// <summary>
        /// The model that Refresh returns is handed to DeleteCommand along with the element.
        /// </summary>
        public void DeleteElemet(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                var molde = lElement.Refresh();
                DeleteCommand deleteCommand = new DeleteCommand(lElement, molde);
                CommandManager.Instance.ExecuteCommand(deleteCommand);
            }
        }
        /// <summary>
        /// Mirrors the element without calling Refresh first.
        /// </summary>
        public void MirrorElement(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                MirrorCommand mirrorCommand = new MirrorCommand(lElement);
                CommandManager.Instance.ExecuteCommand(mirrorCommand);
            }
        }
        #region 图片移动修改
        /// <summary>
        /// Pools the new texture for the image's page under the key image oss_id + "+" + texture
        /// name, so an oss id a and a texture named b give "a+b". The command gets both the new and
        /// the current texture names.
        /// </summary>
        public void SetPos(Texture t2d, AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                lElement.Refresh();
                // Elements that are not images are refreshed but otherwise left alone.
                if (lElement is LImageGameObject)
                {
                    LImageGameObject image = lElement as LImageGameObject;
                    SingletonNotMono<LtextureResourePool>.Instance.AddPoolResoure(image.oss_id + "+" + t2d.name, image.page_id, t2d as Texture2D);
                    SetImagePosCommand command = new SetImagePosCommand(t2d.name, image.TextureName(), image);
                    CommandManager.Instance.ExecuteCommand(command);
                }
            }
        }
        #endregion
        #region 设置图片层级
        /// <summary>
        /// Moves one element to the top, passing its current element_layer to the command.
        /// </summary>
        public void SetTopLayer(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                SetLayerCommand setLayerCommand = new SetLayerCommand(lElement.element_layer, lElement, LayerStyle.Top);
                CommandManager.Instance.ExecuteCommand(setLayerCommand);
            }
        }
        /// <summary>
        /// Moves the picked elements up one step together. Every AInterBase is looked up and its
        /// result added, whatever the lookup returns.
        /// </summary>
        public void SetOneTopLayer(List<AInterBase> aInterBases)
        {
            List<LElementGamObject> elements = new List<LElementGamObject>();
            foreach (var item in aInterBases)
            {
                LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(item.MInterType, item);
                elements.Add(lElement);
            }
            if (elements.Count > 0)
            {
                SetMangyOneLayerCommand setLayerCommand = new SetMangyOneLayerCommand(elements, LayerStyle.TopOne);
                CommandManager.Instance.ExecuteCommand(setLayerCommand);
            }
        }
        /// <summary>
        /// Counterpart of SetOneTopLayer that moves the picked elements down one step.
        /// </summary>
        public void SetOneButtomLayer(List<AInterBase> aInterBases)
        {
            List<LElementGamObject> elements = new List<LElementGamObject>();
            foreach (var item in aInterBases)
            {
                LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(item.MInterType, item);
                elements.Add(lElement);
            }
            if (elements.Count > 0)
            {
                SetMangyOneLayerCommand setLayerCommand = new SetMangyOneLayerCommand(elements, LayerStyle.BuuttomOne);
                CommandManager.Instance.ExecuteCommand(setLayerCommand);
            }
        }
        /// <summary>
        /// Moves all picked elements to the top in one SetMangyLayerCommand.
        /// </summary>
        public void SetMangeTopLayer(List<AInterBase> aInterBases)
        {
            Debug.Log(aInterBases.Count);
            List<LElementGamObject> elements = new List<LElementGamObject>();
            foreach (var item in aInterBases)
            {
                LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(item.MInterType, item);
                elements.Add(lElement);
            }
            if (elements.Count > 0)
            {
                SetMangyLayerCommand setLayerCommand = new SetMangyLayerCommand(elements, LayerStyle.Top);
                CommandManager.Instance.ExecuteCommand(setLayerCommand);
            }
        }
        /// <summary>
        /// Bottom counterpart of SetMangeTopLayer, also as a single command.
        /// </summary>
        public void SetMangeButtomLayer(List<AInterBase> aInterBases)
        {
            Debug.Log(aInterBases.Count);
            List<LElementGamObject> elements = new List<LElementGamObject>();
            foreach (var item in aInterBases)
            {
                LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(item.MInterType, item);
                elements.Add(lElement);
            }
            if (elements.Count > 0)
            {
                SetMangyLayerCommand setLayerCommand = new SetMangyLayerCommand(elements, LayerStyle.Buttom);
                CommandManager.Instance.ExecuteCommand(setLayerCommand);
            }
        }
        /// <summary>
        /// Moves a single element to the bottom, passing its current element_layer.
        /// </summary>
        public void SetButtomLayer(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                SetLayerCommand setLayerCommand = new SetLayerCommand(lElement.element_layer, lElement, LayerStyle.Buttom);
                CommandManager.Instance.ExecuteCommand(setLayerCommand);
            }
        }
        #endregion

        #region 设置文字样式
        /// <summary>
        /// Only text boxes change. The command gets the new index together with the box's current
        /// style_index.
        /// </summary>
        public void SetFontStyle(int index, AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                lElement.Refresh();
                if (lElement is LTextboxGameObject)
                {
                    LTextboxGameObject textbox = lElement as LTextboxGameObject;
                    SetFontStyleCommand fontStyle = new SetFontStyleCommand(index, textbox.style_index, textbox);
                    CommandManager.Instance.ExecuteCommand(fontStyle);
                }
            }
        }
        #endregion

        #region 画笔属性修改
        /// <summary>
        /// type is cast straight to LDrawModeEnum, with no range check.
        /// </summary>
        public void SetStyle(int type)
        {
            BELREDOR.Draw.LDrawParameter.DrawType = (BELREDOR.Draw.LDrawModeEnum)type;
        }
        /// <summary>
        /// Only Brush, Pencil and FloodFill have a colour here. Any other mode leaves every colour
        /// as it is.
        /// </summary>
        public void SetColor(int type, Color color)
        {
            switch ((BELREDOR.Draw.LDrawModeEnum)type)
            {
                case BELREDOR.Draw.LDrawModeEnum.Brush:
                    BELREDOR.Draw.LDrawParameter.LBrushColor = color;
                    break;
                case BELREDOR.Draw.LDrawModeEnum.Pencil:
                    BELREDOR.Draw.LDrawParameter.LPeiclColor = color;
                    break;
                case BELREDOR.Draw.LDrawModeEnum.FloodFill:
                    BELREDOR.Draw.LDrawParameter.LFillColor = color;
                    break;
            }
        }

        /// <summary>
        /// Only Brush, Pencil and Rubber have a size here. Other modes change nothing.
        /// </summary>
        public void SetSize(int type, int size)
        {
            switch ((BELREDOR.Draw.LDrawModeEnum)type)
            {
                case BELREDOR.Draw.LDrawModeEnum.Brush:
                    BELREDOR.Draw.LDrawParameter.LBrushSize = size;
                    break;
                case BELREDOR.Draw.LDrawModeEnum.Pencil:
                    BELREDOR.Draw.LDrawParameter.LPeiclSize = size;
                    break;
                case BELREDOR.Draw.LDrawModeEnum.Rubber:
                    BELREDOR.Draw.LDrawParameter.LRubberSize = size;
                    break;
            }
        }
        /// <summary>
        /// The page's draw object and a new Line element are created only when the page has no draw
        /// object yet. The draw camera starts either way.
        /// </summary>
        public void StartDraw()
        {
            if (BELREDOR.Misc.Singleton<LpageCtrl>.Instance.CurrentPageGameObject.LDrawGameObject == null)
            {
                BELREDOR.Misc.Singleton<LpageCtrl>.Instance.CurrentPageGameObject.LDrawGameObject = new LDrawGameObject(BELREDOR.Misc.Singleton<LpageCtrl>.Instance.CurrentPageGameObject.page_rectTransform.Find("Draw"));
                ElementModel model = BELREDOR.Courseware.CoursewareManager.AddElement(ElementType.Line) as ElementModel;
                BELREDOR.Misc.Singleton<LpageCtrl>.Instance.CurrentPageGameObject.LDrawGameObject.Creat(model, null);
            }
            BELREDOR.Misc.Singleton<BELREDOR.Draw.DrawCamverCtrl>.Instance.StartDraw();
        }
        /// <summary>
        /// Stops the draw camera. The draw object stays on the page.
        /// </summary>
        public void StopDraw()
        {
            BELREDOR.Misc.Singleton<BELREDOR.Draw.DrawCamverCtrl>.Instance.StopDraw();
        }
        #endregion

        /// <summary>
        /// Refreshes the element and opens a transform command holding its state at the start of
        /// the change. The command is stored, not executed.
        /// </summary>
        public void TransformStartElement(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                lElement.Refresh();
                SetTransformCommand transformCommand = new SetTransformCommand(lElement);
                commandDic[aInterBase.ResourceId] = transformCommand;
            }
        }
        /// <summary>
        /// Completes the command opened for this ResourceId with the end state and executes it.
        /// Without an earlier start, nothing runs. The entry stays in commandDic after it executes.
        /// </summary>
        public void TransformEndElement(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                lElement.Refresh();
                commandDic.TryGetValue(aInterBase.ResourceId, out SetTransformCommand transformCommand);
                if (transformCommand != null)
                {
                    transformCommand.SetTransform(lElement);
                    CommandManager.Instance.ExecuteCommand(transformCommand);
                }

            }
        }
        #region 教育引导
        /// <summary>
        /// A new guide gets its number from the page when it is registered. It is placed within
        /// 100 px of the screen centre.
        /// </summary>
        public void AddEduGuidGameObject(UnityAction<EduGuideModel> callback)
        {
            float posX;
            float posy;
            posX = UnityEngine.Random.Range(Screen.width / 2 - 100, Screen.width / 2 + 100);
            posy = UnityEngine.Random.Range(Screen.height / 2 - 100, Screen.height / 2 + 100);
            Vector3 pos = new Vector3(posX, posy, 0);
            // Guides are placed under the page's edu guide transform, not under the element
            // transform.
            LEduGuideGameObject eduGuide = new LEduGuideGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_eduGuide_transform);
            int number = SingletonNotMono<LPageManage>.Instance.current_pageObject.AddEduGuideGameObject(eduGuide);
            eduGuide.Creat(pos, number, callback);
        }
        /// <summary>
        /// Recreates saved guides in list order, each numbered by the page as it is registered. A
        /// null list does nothing.
        /// </summary>
        public void RecoverEduGuidGameObject(List<EduGuideModel> modelList)
        {
            if (modelList == null)
            {
                return;
            }
            foreach (var item in modelList)
            {
                LEduGuideGameObject eduGuide = new LEduGuideGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_eduGuide_transform);
                int number = SingletonNotMono<LPageManage>.Instance.current_pageObject.AddEduGuideGameObject(eduGuide);
                eduGuide.Recover(item, number);
            }
        }
        /// <summary>
        /// Forwards to the current page object, as do the other guide methods in this region.
        /// </summary>
        public void EduGuidGameObjectSetActive(int id, bool asctive)
        {
            SingletonNotMono<LPageManage>.Instance.current_pageObject.ActiveGuideGameObject(id, asctive);
        }

        public void OnShowEudGuid(UnityAction<List<EduGuideModel>> allEduGuideCallback)
        {
            SingletonNotMono<LPageManage>.Instance.current_pageObject.onShowEudGuid(allEduGuideCallback);
        }
        public void AddEudGuidListern(int id, UnityAction<EduGuideModel> callback)
        {
            SingletonNotMono<LPageManage>.Instance.current_pageObject.addEudGuidListern(id, callback);
        }
        public void RemoveEudGuidListern(int id)
        {
            SingletonNotMono<LPageManage>.Instance.current_pageObject.removeEudGuidListern(id);
        }
        /// <summary>
        /// Returns whatever the page reports for the deleted guide's listener.
        /// </summary>
        public int DeleteEudGuidListern(int id)
        {
            return SingletonNotMono<LPageManage>.Instance.current_pageObject.DeleteEudGuidListern(id);
        }
        #endregion
        #region 锁定脚本
        /// <summary>
        /// Refreshes the element and then runs a LockCommand on it.
        /// </summary>
        public void Islock(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                lElement.Refresh();
                LockCommand lockCommand = new LockCommand(lElement);
                CommandManager.Instance.ExecuteCommand(lockCommand);
            }
        }
        #endregion
        #region 声音
        /// <summary>
        /// Returns an empty string when no element matches.
        /// </summary>
        public string GetSoundUrl(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                return lElement.GetSoundUrl();
            }
            return string.Empty;
        }
        /// <summary>
        /// Returns 0 when no element matches.
        /// </summary>
        public int GetSoundId(AInterBase aInterBase)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                return lElement.GetSoundId();
            }
            return 0;
        }
        /// <summary>
        /// Does nothing when no element matches.
        /// </summary>
        public void SetSoundUrl(AInterBase aInterBase, string url)
        {
            LElementGamObject lElement = SingletonNotMono<LPageManage>.Instance.current_pageObject.GetLElementGamObjectByAinterBase(aInterBase.MInterType, aInterBase);
            if (lElement != null)
            {
                lElement.SetSoundUrl(url);
            }
        }
        #endregion
    }
}
