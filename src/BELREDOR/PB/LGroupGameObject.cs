/*
 * Groups several page elements under one Unity UI object that acts as their parent. Creat and
 * Recover build the group from an EGroupMpdel: they sort its Childs by element_layer, name each
 * child's GameObject after its index and reparent it under the group, and Refresh turns the
 * children back into a model. Those index names are state shared by several members: Refresh uses
 * them to choose how each child's matrix is computed, SetLayerOrder uses them to offset each
 * child's layer, and CopyElement uses them to pair copied children with their sources. UnGroup and
 * DeleteElement both return the group's GameObject to LGameobjectPool; UnGroup keeps the children
 * on the page, while DeleteElement deletes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BELREDOR.Misc;
using BELREDOR.Net.Json;
using BELREDOR.Courseware;
using UnityEngine.Events;

namespace BELREDOR.PB
{
	public class LGroupGameObject : LElementGamObject
	{
		/// <summary>
		/// Creat and Recover fill this list in element_layer order, after sorting.
		/// </summary>
		public List<LElementGamObject> child_element_list = new List<LElementGamObject>();
		public AinterGroup ainter_group;
		/// <summary>
		/// The constructor only stores the parent, so CreatGameObject or CreatElement must run
		/// before anything that touches element_gameObect or element_rectTransform.
		/// </summary>
		public LGroupGameObject(Transform parent)
        {
			parent_transform = parent;

		}
		/// <summary>
		/// Builds a new model on each call. Childs receives every child, but only a child whose
		/// GameObject name parses as an integer gets its stored model updated and added to
		/// ChildModels.
		/// </summary>
		public override ElementModel Refresh()
		{
			EGroupMpdel groupmodel = new EGroupMpdel(element_id);
            groupmodel.Childs.AddRange(child_element_list);
            foreach (LElementGamObject groupchild in child_element_list)
			{
				groupchild.Refresh();
				int childindex;
				// A child that UnGroup renamed to "element", or one with any other non-numeric
				// name, is skipped here.
				if (int.TryParse(groupchild.element_gameObect.name, out childindex))
				{
					    var childmodel = CoursewareManager.GetElement(groupchild.element_id) as ElementModel;
						childmodel.group_id = element_id;
					if (childindex == 0)    //如果是本元素矩阵
					{

						// The child named 0 is measured against the group's own rect transform.
						childmodel.matrix = LUtil.Maxter((Transform)groupchild, element_rectTransform);
                       
                    }
					else if (childindex == 1)     //如果是选择框矩阵
                    {
						// The child named 1 is measured against the group size divided by the
						// canvas size, with element_layer as z; for example, a width of 960 on a
						// 1920-wide canvas gives 0.5.
						childmodel.matrix = LUtil.Maxter((Transform)groupchild, new Vector3(element_rectTransform.sizeDelta.x / ConstValues.CanvasWidth,
							element_rectTransform.sizeDelta.y / ConstValues.CanvasHeight, element_layer));
                        
					}
					else
					{
						// Any other index stores the child's own transform, without reference to
						// the group.
						childmodel.matrix = DataConversion.GetInstance().ToMatrixStr((Transform)groupchild);
                      
                    }
					groupmodel.ChildModels.Add(childmodel);

				}

			}
			// The group's matrix holds only its world position, with zero rotation and unit scale,
			// and layer is written as 0 whatever element_layer is.
			groupmodel.matrix=DataConversion.GetInstance().ToMatrixStr(element_rectTransform.position, Vector3.zero, Vector3.one);
			groupmodel.WorldPos = element_rectTransform.position;
			groupmodel.Width = element_rectTransform.sizeDelta.x;
			groupmodel.Height= element_rectTransform.sizeDelta.y;
			groupmodel.layer = 0;
			return groupmodel;
		}
		/// <summary>
		/// Only textbox, image and dynamic children are mirrored; any other child type is passed
		/// over, and the group's own transform is not changed.
		/// </summary>
		public override void MirrorElement()
		{
			foreach (var item in child_element_list)
			{
				if (item is LTextboxGameObject)
				{
					LTextboxGameObject text = item as LTextboxGameObject;
					text.MirrorElement();
				}
				else if (item is LImageGameObject)
				{
					LImageGameObject image = item as LImageGameObject;
					image.MirrorElement();
				}
				else if (item is LEDynamicGameObject)
				{
					LEDynamicGameObject dynamic = item as LEDynamicGameObject;
					dynamic.MirrorElement();
				}
			}
		}
		/// <summary>
		/// Setting element_gameObect to null after release makes a second call do nothing.
		/// </summary>
		private void Destory()
		{
			if (element_gameObect != null)
			{
				LGameobjectPool.Instance.Release(ObjectType.Group, element_gameObect);
				element_gameObect = null;
			}
		}
		public override void DeleteElement()
		{

			// The group is removed from the page first; then each child is marked as outside the
			// group before its own DeleteElement runs.
			SingletonNotMono<LPageManage>.Instance.current_pageObject.DeleteElement(ElementType.Group, this);
			foreach (var item in child_element_list)
			{
				item.SetInGroupItem(false);
				if (item != null)
				{
					item.DeleteElement();
				}
			}
			child_element_list.Clear();
			Destory();
		}
		/// <summary>
		/// Unlike DeleteElement, this leaves the group registered on the page and keeps both
		/// child_element_list and the group's GameObject.
		/// </summary>
		public void Delete()
		{
			
			foreach (var item in child_element_list)
			{
				item.SetInGroupItem(false);
				if (item != null)
				{
					item.DeleteElement();
				}
			}
		}
		//==================复制=========================
		public override LElementGamObject CopyElement(Vector3 copyPostion, ElementModel copyModel, LElementGamObject gamObject)
		{
			LGroupGameObject element = gamObject as LGroupGameObject;
			if (element == null)
			{
				element = new LGroupGameObject(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
			}

			// The clone copies the whole hierarchy, so the copied children keep the index names
			// that the loop below uses to find each child's source.
			GameObject copyGameObject = GameObject.Instantiate(element_gameObect, parent_transform);
			copyGameObject.transform.localPosition += copyPostion;
			element.CreatGameObject(copyGameObject);
			element.page_id = page_id;
			element.element_id = ConstValues.GetID();
			SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Group, element);
            for (int i = 0; i < element.element_rectTransform.childCount; i++)
            {
				Transform copiedChild = element.element_rectTransform.GetChild(i);
				LElementGamObject sourceChild = child_element_list.Find(x => x.element_gameObect.name.Equals(copiedChild.gameObject.name));
				if (sourceChild != null)
				{
					element.child_element_list.Add(sourceChild.CopyElementInGroup(copiedChild.gameObject));
				}
			}
			// With TopLayer at 10 and three children, TopLayer becomes 13, the copy and its
			// children are layered starting at 13, and TopLayer ends at 14.
			SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer += child_element_list.Count;
			element.SetLayerOrder(SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer);
			SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer++;
			foreach (LElementGamObject child in element.child_element_list)	//设置组的子物体
			{
				child.SetInGroupItem(true);
			}
			return element;
		}



		//============创建UI对象========================
		public override void CreatGameObject(GameObject target = null)
		{
			// A supplied target is used as it is and keeps its current parent; otherwise a pooled
			// object is taken and parented to parent_transform.
			if (target != null)
			{
				element_gameObect = target;
				element_rectTransform = element_gameObect.GetComponent<RectTransform>();
			}
			else
			{
				element_gameObect = LGameobjectPool.Instance.Get(ObjectType.Group);
				element_rectTransform = element_gameObect.GetComponent<RectTransform>();
				element_rectTransform.SetParent(parent_transform);
			}
			// Both paths look up these components; Lock relies on ainter_group.
			element_rawImage = element_gameObect.GetComponent<RawImage>();
			ainter_group = element_gameObect.GetComponent<AinterGroup>();
		}
		//============初始化UI对象========================
		protected override void CreatElement(ElementModel emodel, UnityAction callback, UnityAction<string> error)
		{
			// A model that is not a group goes to error, and callback is not run.
			if (emodel is EGroupMpdel)
			{
				if (element_gameObect == null)
				{
					CreatGameObject();
				}
				EGroupMpdel groupModel = emodel as EGroupMpdel;
				this.element_id = groupModel.element_id;
				page_id = groupModel.page_id;
				// The transform is restored from the matrix string before the size is applied.
				DataConversion.GetInstance().ToUnityTrans(element_rectTransform, groupModel.matrix);
				element_rectTransform.sizeDelta = new Vector2(groupModel.Width, groupModel.Height);
                if (callback != null)
                {
					callback();

				}
			}
            else
            {
                if (error != null)
                {
					error("传入模型错误");
                }
            }
		}
		//==================恢复==========
		public override void Recover(ElementModel emodel, UnityAction callback, UnityAction<string> error)
		{
			if (emodel is EGroupMpdel)
			{
				EGroupMpdel model = emodel as EGroupMpdel;
				// Child setup runs in the success callback, so the group exists and is on the page
				// before its children attach; on error, its pooled object is released.
				CreatElement(model, () =>
				{
					SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Group, this);
					int index = 0;
					element_rectTransform.sizeDelta = new Vector2(model.Width, model.Height);
					model.Childs.Sort(delegate (LElementGamObject a, LElementGamObject b)
					{
						return a.element_layer.CompareTo(b.element_layer);
					});
					foreach (LElementGamObject child in model.Childs)
					{
						// The Contains check keeps a repeated Recover from listing the same child
						// twice.
						if (!child_element_list.Contains(child))
						{
							child_element_list.Add(child);
						}

						child.element_gameObect.name = index.ToString();
                        #region 数据转换
						// Local position, world rotation and local scale are read before
						// reparenting with worldPositionStays false and written back afterwards,
						// so each keeps its stored numbers under the new parent.
						Vector3 localPosition = child.element_rectTransform.localPosition;
						Vector3 eularAngles = child.element_rectTransform.eulerAngles;
						Vector3 localScale = child.element_rectTransform.localScale;

						child.element_rectTransform.SetParent(element_rectTransform, false);
						child.element_rectTransform.localPosition = localPosition;
						child.element_rectTransform.eulerAngles = eularAngles;
						child.element_rectTransform.localScale = localScale;
						#endregion

						child.SetInGroupItem(true);
						index++;

						// Textbox and image children get ReversalText after they are attached.
						if (child is LTextboxGameObject)
						{
							LTextboxGameObject text = child as LTextboxGameObject;
							text.ReversalText(text);
						}else if(child is LImageGameObject)
                        {
							LImageGameObject image = child as LImageGameObject;
							image.ReversalText(image);
						}
					}
					if (callback != null)
					{
						callback();
					}

				}, err =>
				{
					Destory();
					if (error != null)
					{
						error(err);
					}
				});
			}
		}
		//==================初始创建==========
		public override void Creat(ElementModel emodel, UnityAction callback, UnityAction<string> error)
		{
			if (emodel is EGroupMpdel)
			{
				EGroupMpdel model = emodel as EGroupMpdel;
				CreatElement(model, () =>
				{
					SingletonNotMono<LPageManage>.Instance.current_pageObject.AddElement(ElementType.Group, this);
					// Unlike Recover, Creat places the group at model.WorldPos, and the SetParent
					// below keeps each child's world position.
					element_rectTransform.position = model.WorldPos;
					model.Childs.Sort(delegate (LElementGamObject a, LElementGamObject b)
					{
						return a.element_layer.CompareTo(b.element_layer);
					});

					int index = 0;
					foreach (var child in model.Childs)
                    {
						child.element_gameObect.name = index.ToString();
						index++;
						child_element_list.Add(child);
						child.element_rectTransform.SetParent(element_rectTransform);
						child.SetInGroupItem(true);
						child.LockIngroup(false);
					}
					// Only the group's own layer is set here; the children are not re-layered, and
					// TopLayer is not incremented.
					SetGroupLayerOrder(SingletonNotMono<LPageManage>.Instance.current_pageObject.TopLayer);
					if (callback != null)
					{
						callback();
					}

				}, err =>
				{
					Destory();
					if (error != null)
					{
						error(err);
					}
				});
			}
		}
		//============解组============================
		public void UnGroup()
		{
			// Children go back to the page element transform and are renamed "element", so Refresh
			// and SetLayerOrder no longer read an index from them.
			foreach (LElementGamObject child in child_element_list)
			{
				child.element_rectTransform.SetParent(SingletonNotMono<LPageManage>.Instance.current_pageObject.page_element_transform);
				if (child.element_gameObect != null)
				{
					child.element_gameObect.name = "element";
				}

				child.SetInGroupItem(false);
			}
			child_element_list.Clear();
			SingletonNotMono<LPageManage>.Instance.current_pageObject.DeleteElement(ElementType.Group, this);
			Destory();
		}

		//============设置层级================
		public override void SetLayerOrder(int order)
		{
			SetGroupLayerOrder(order);
			int childorder = 0;
			foreach (LElementGamObject child in child_element_list)
			{
				// TryParse sets the offset from the child's name, and a name that does not parse
				// gives 0; for example, order 20 with children named 0, 1 and 2 gives layers 20,
				// 21 and 22.
				int.TryParse(child.element_gameObect.name, out childorder);
				child.SetLayerOrder(order + childorder);
				childorder++;
			}
		}
		public void SetGroupLayerOrder(int order)
		{
			base.SetLayerOrder(order);
		}
		public override void Lock()
		{
			EGroupMpdel model = Refresh() as EGroupMpdel;

			// The lock state is read from the second numbered child model, so at least two
			// children with numeric names are needed. An is_lock of 0 gives true and 1 gives
			// false, which toggles the lock for every child and for ainter_group.
			ElementModel selectmodel = model.ChildModels[1];
			int lock_int = 1 - selectmodel.is_lock;
			bool lock_Bool= lock_int != 0;
			foreach (LElementGamObject child in child_element_list)
			{
				child.LockIngroup(lock_Bool);
			}
			ainter_group.Properties().isLocked = lock_Bool;
		}
	}
}
