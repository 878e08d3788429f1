/*
 * Restores every element of a saved page into the current page object of LReviewPageManage.
 * RecoverElement starts four restorers for images, text boxes, lines and dynamic figures, each of
 * which reports once through its callback. It yields each frame until all four have reported, then
 * builds the groups, calls back and restores the education guides. Images and dynamic figures are
 * restored in batches that share an OssId or a task_id: the first of a batch is restored alone,
 * its copies are then run as a stack of LTasks through LRunTake.RunTakes, and the rest of the list
 * follows by recursion.
 */
namespace BELREDOR.PB
{
    using BELREDOR.Net.Json;
    using System.Collections;
    using System.Collections.Generic;
    using UniRx;
    using UnityEngine.Events;

    /// <summary>
    /// Singleton with no state of its own; every call reads the current page from
    /// LReviewPageManage.
    /// </summary>
    public class LReviewElementManage : SingletonNotMono<LReviewElementManage>
    {
        public LReviewElementManage() { }

        #region image
        /// <summary>
        /// A null list reports at once. Any other list is consumed batch by batch, so callers pass
        /// a copy.
        /// </summary>
        public void RecoverImage(List<EImageModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                callback?.Invoke();
                return;
            }

            this.RecoverSameOssid(modelList, callback);
        }
        /// <summary>
        /// Takes the first model and every later one with an equal OssId out of the list, restores
        /// the first, then its copies, then recurses on what is left. For [A1, B1, A2] keyed by
        /// OssId, A1 is restored, then A2, and the call repeats with [B1]. An empty list ends the
        /// chain by calling back. The first model's OssId must not be null, because Equals is
        /// called on it.
        /// </summary>
        private void RecoverSameOssid(List<EImageModel> modelList, UnityAction callback)
        {
            if (modelList.Count == 0)
            {
                callback?.Invoke();
                return;
            }

            List<EImageModel> sameOssid = new List<EImageModel>();
            EImageModel one = modelList[0];
            modelList.Remove(one);
            foreach (EImageModel model in modelList)
            {
                if (one.OssId.Equals(model.OssId))
                {
                    sameOssid.Add(model);
                }
            }
            foreach (EImageModel model in sameOssid)
            {
                modelList.Remove(model);
            }
            // With no page to restore into, this batch and the rest of the list are dropped, and
            // the callback still fires so the caller's count completes.
            if (SingletonNotMono<LReviewPageManage>.Instance == null || SingletonNotMono<LReviewPageManage>.Instance.current_pageObject == null)
            {
                callback?.Invoke();
                return;
            }

            LReviewImageGameObject image = new LReviewImageGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_element_transform);
            image.Recover(one, () =>
             {
                 this.RecoverTask(sameOssid, () =>
                  {
                      RecoverSameOssid(modelList, callback);
                  });
             }, (s) =>
               {
                   // A failed first item leaves out only itself: its copies and the rest still follow.
                   UnityEngine.Debug.LogError(one.OssId + "恢复出错" + s);
                   this.RecoverTask(sameOssid, () =>
                   {
                       RecoverSameOssid(modelList, callback);
                   });
               });
        }

        /// <summary>
        /// Wraps each model in an LTask whose action restores it and calls Stop on both success and
        /// failure, so both outcomes end the task the same way. The callback is handed to the
        /// runner together with the stack.
        /// </summary>
        private void RecoverTask(List<EImageModel> modelList, UnityAction callback)
        {
            Stack<LTask> taskStack = new Stack<LTask>();
            foreach (EImageModel model in modelList)
            {
                // The element objects are made now, but each restore starts only when its task's
                // action is invoked.
                LReviewImageGameObject image = new LReviewImageGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_element_transform);
                LTask task = new LTask();
                task.action += () =>
                {
                    image.Recover(model, () =>
                    {
                        task.Stop();
                    }, (s) =>
                    {
                        UnityEngine.Debug.LogError(model.element_id + "恢复出错" + s);
                        task.Stop();
                    });
                };
                taskStack.Push(task);
            }

            MEC.Timing.RunCoroutine(LRunTake.RunTakes(taskStack, callback));
        }
        #endregion

        #region textbox
        /// <summary>
        /// Text boxes are not batched: each becomes its own task. The list is only read, so the
        /// page's own list is passed in.
        /// </summary>
        public void RecoverTextbox(List<ETextBoxModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                callback?.Invoke();
                return;
            }
            Stack<LTask> taskStack = new Stack<LTask>();
            foreach (ETextBoxModel model in modelList)
            {
                LReviewTextboxGameObject textbox = new LReviewTextboxGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_element_transform);
                LTask task = new LTask();
                task.action += () =>
                {
                    textbox.Recover(model, () =>
                    {
                        task.Stop();
                    }, (s) =>
                    {
                        // Only the element id is logged here, not the error text.
                        UnityEngine.Debug.LogError(model.element_id + "恢复出错");
                        task.Stop();
                    });
                };
                taskStack.Push(task);
            }
            MEC.Timing.RunCoroutine(LRunTake.RunTakes(taskStack, callback));
        }
        #endregion

        #region dynamic
        /// <summary>
        /// Same as RecoverImage, but for dynamic figures, batched by task_id.
        /// </summary>
        public void RecoverEDynamicImage(List<EDynamicModel> modelList, UnityAction callback)
        {
            if (modelList == null)
            {
                callback?.Invoke();
                return;
            }

            this.RecoverEDynamicSameOssid(modelList, callback);
        }
        /// <summary>
        /// Mirrors RecoverSameOssid with task_id as the key. The first figure of each task_id
        /// finishes its restore, including its bundle load, before its copies start.
        /// </summary>
        private void RecoverEDynamicSameOssid(List<EDynamicModel> modelList, UnityAction callback)
        {
            if (modelList.Count == 0)
            {
                callback?.Invoke();
                return;
            }

            List<EDynamicModel> sameOssid = new List<EDynamicModel>();
            EDynamicModel one = modelList[0];
            modelList.Remove(one);
            foreach (EDynamicModel model in modelList)
            {
                if (one.task_id.Equals(model.task_id))
                {
                    sameOssid.Add(model);
                }
            }
            foreach (EDynamicModel model in sameOssid)
            {
                modelList.Remove(model);
            }
            if (SingletonNotMono<LReviewPageManage>.Instance == null || SingletonNotMono<LReviewPageManage>.Instance.current_pageObject == null)
            {
                callback?.Invoke();
                return;
            }

            LReviewEDynamicGameObject figure = new LReviewEDynamicGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_element_transform);
            figure.Recover(one, () =>
            {
                this.RecoverEDynamicTask(sameOssid, () =>
                {
                    RecoverEDynamicSameOssid(modelList, callback);
                });
            }, (s) =>
            {
                // A failed first figure is logged, and its copies are still tried.
                UnityEngine.Debug.LogError(one.task_id + "恢复出错" + s);
                this.RecoverEDynamicTask(sameOssid, () =>
                {
                    RecoverEDynamicSameOssid(modelList, callback);
                });
            });
        }

        private void RecoverEDynamicTask(List<EDynamicModel> modelList, UnityAction callback)
        {
            Stack<LTask> taskStack = new Stack<LTask>();
            foreach (EDynamicModel model in modelList)
            {
                LReviewEDynamicGameObject figure = new LReviewEDynamicGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_element_transform);
                LTask task = new LTask();
                task.action += () =>
                {
                    figure.Recover(model, () =>
                    {
                        task.Stop();
                    }, (s) =>
                   {
                       UnityEngine.Debug.LogError(model.element_id + "恢复出错" + s);
                       task.Stop();
                   });
                };
                taskStack.Push(task);
            }

            MEC.Timing.RunCoroutine(LRunTake.RunTakes(taskStack, callback));
        }
        #endregion

        /// <summary>
        /// Only the first line model is restored, into the page child named Draw; the rest of the
        /// list is never read. Failure also calls back, so RecoverElement's count still reaches
        /// four.
        /// </summary>
        public void RecoverLine(List<ELineModel> modelList, UnityAction callback)
        {
            if (modelList == null || modelList.Count == 0)
            {
                callback?.Invoke();
                return;
            }
            ELineModel one = modelList[0];
            LDrawGameObject lLineObj = new LDrawGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_rectTransform.Find("Draw"));
            lLineObj.Recover(one, callback, (err) =>
             {
                 callback?.Invoke();
             });
            // The page holds the line object as soon as its restore has been started.
            SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.LDrawGameObject = lLineObj;
        }

        /// <summary>
        /// Coroutine for MEC, yielding floats. Null lists on the page model are first replaced with
        /// empty ones so that the loops below and the restorers can read them.
        /// </summary>
        public IEnumerator<float> RecoverElement(PageModel pm, UnityAction callback)
        {
            int finished = 0;
            List<ReviewResoveGroup> groupList = new List<ReviewResoveGroup>();
            int toplayer = 0;
            int buttomlayer = 0;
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

            // Each image with a non-default group_id is added to the ReviewResoveGroup for that
            // id, which is created the first time the id is seen. The layer range is tracked
            // across images, figures, text boxes and, later, groups.
            foreach (EImageModel image in pm.image_list)
            {
                if (image.layer > toplayer)
                {
                    toplayer = image.layer;
                }
                if (image.layer < buttomlayer)
                {
                    buttomlayer = image.layer;
                }
                if (image.group_id != BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID)
                {
                    ReviewResoveGroup group = groupList.Find(x => x.Id.Equals(image.group_id));
                    if (group == null)
                    {
                        group = new ReviewResoveGroup(image.group_id);
                        groupList.Add(group);
                    }
                    group.AddChild(image, ElementType.Image);
                }
            }
            // Figures and text boxes join groups the same way; line models never do.
            foreach (EDynamicModel figure in pm.dynamic_list)
            {
                if (figure.layer > toplayer)
                {
                    toplayer = figure.layer;
                }

                if (figure.layer < buttomlayer)
                {
                    buttomlayer = figure.layer;
                }

                if (figure.group_id != BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID)
                {
                    ReviewResoveGroup group = groupList.Find(x => x.Id.Equals(figure.group_id));
                    if (group == null)
                    {
                        group = new ReviewResoveGroup(figure.group_id);
                        groupList.Add(group);
                    }
                    group.AddChild(figure, ElementType.Dynamic);
                }
            }

            foreach (ETextBoxModel textbox in pm.textbox_list)
            {
                if (textbox.layer > toplayer)
                {
                    toplayer = textbox.layer;
                }

                if (textbox.layer < buttomlayer)
                {
                    buttomlayer = textbox.layer;
                }

                if (textbox.group_id != BELREDOR.Misc.ConstValues.DEFAULT_GROUP_ID)
                {
                    ReviewResoveGroup group = groupList.Find(x => x.Id.Equals(textbox.group_id));
                    if (group == null)
                    {
                        group = new ReviewResoveGroup(textbox.group_id);
                        groupList.Add(group);
                    }
                    group.AddChild(textbox, ElementType.TextBox);
                }
            }

            // RecoverImage gets a copy because the batch code removes items, and pm.image_list has
            // to stay whole.
            List<EImageModel> tmpImage = new List<EImageModel>();
            tmpImage.AddRange(pm.image_list);

            this.RecoverImage(tmpImage, () =>
             {
                 finished++;
             });

            this.RecoverTextbox(pm.textbox_list, () =>
             {
                 finished++;
             });

            this.RecoverLine(pm.line_list, () =>
             {
                 finished++;
             });

            List<EDynamicModel> tmpEDynamic = new List<EDynamicModel>();
            tmpEDynamic.AddRange(pm.dynamic_list);

            this.RecoverEDynamicImage(tmpEDynamic, () =>
             {
                 finished++;
             });

            // The count must reach four. A restorer that never calls back keeps this loop yielding
            // every frame.
            while (finished < 4)
            {
                yield return 0f;
            }
            // Groups are built only after every restorer has reported, and the caller's callback
            // fires after that.
            foreach (ReviewResoveGroup group in groupList)
            {
                if (group.Layer > toplayer)
                {
                    toplayer = (int)group.Layer;
                }

                if (group.Layer < buttomlayer)
                {
                    buttomlayer = (int)group.Layer;
                }
                group.CreatGroup();
            }
            callback?.Invoke();

            // Education guides come last, after the callback, and nothing waits for them.
            this.RecoverEduGuidGameObject(pm.edu_guides);
        }
        /// <summary>
        /// 创建教育指南类型
        /// </summary>
        public void RecoverEduGuidGameObject(List<EduGuideModel> modelList)
        {
            if (modelList == null)
            {
                return;
            }

            // Guides are numbered from 1 in list order, and each is placed under the page's
            // education-guide transform.
            int index = 1;
            foreach (EduGuideModel model in modelList)
            {
                LReviewEduGuideGameObject lEduObj = new LReviewEduGuideGameObject(SingletonNotMono<LReviewPageManage>.Instance.current_pageObject.page_eduGuide_transform);
                lEduObj.Recover(model, index++);
            }
        }
    }
}
